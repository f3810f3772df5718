namespace MIVOTO.Core.Data
{
    /// <summary>
    /// Reason a license check failed; None only applies while the state is still unverified.
    /// </summary>
    public enum MIVOTOSecurityReason
    {
        /// <summary>
        /// Default.    No calls should have this state during normal operation since this indicated by the current State being Unverified.
        /// </summary>
        None = 0,

        /// <summary>
        /// IndicatesEncryption could not find the License File
        /// </summary>
        LicenseFileNotFound = 1,

        /// <summary>
        /// Indicates Encryption01 could not find the Signature
        /// </summary>
        SignatureNotFound = 2,

        /// <summary>
        /// Indicates Encryption01 could not find the Public Key
        /// </summary>
        PublicKeyNotFound = 3,

        /// <summary>
        /// Indicates Encryption01 has an expired License
        /// </summary>
        LicenseExpired = 4,

        /// <summary>
        /// Indicates a Mismatch in Serial Number, or the install's Hardware Signature
        /// </summary>
        InformationMismatch = 5,

        /// <summary>
        /// Indicates the Digital Signature is No Longer Valid for the License File.
        /// </summary>
        SignatureInvalid = 6,

        /// <summary>
        /// Indicates the File is corrupted.  This can come from using a license with a different GUID key then it was encrypted with, or by corrupting the file.
        /// </summary>
        FileCorrupt = 7,

        /// <summary>
        /// Indicates an unknown error.
        /// </summary>
        Unknown = 8
    }
}
