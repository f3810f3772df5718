/*
 * Holds one RP1210 command result: numeric code, error text, status and any returned command data.
 */
namespace MIVOTO.RP1210.API
{
    public class RP1210NetReturn
    {      
        public short ReturnCode { get; set; }
        public string ErrorString { get; set; }
        public RPStatus Status { get; set; }
        public string CommandDataReturn { get; set; }

        public RP1210NetReturn()
        {
            // Status starts as Error, so a result that is never set cannot read as Ok.
            this.Status = RPStatus.Error;
        }
    }
}
