/*
 * Holds the outcome of an access check; a new instance means no error, User level and reason None.
 */
namespace MIVOTO.Core.Data
{
    public class AccessInfo
    {
        public string Error { get; set; }

        public UserLevel AccessLevel { get; set; }

        public MIVOTOSecurityReason ErrorReason { get; set; }

        public AccessInfo()
        {
            Error = string.Empty;
            AccessLevel = UserLevel.User;
            ErrorReason = MIVOTOSecurityReason.None;
        }
    }
}
