/*
 * Holds one receive result: numeric code, error text, status and the received J1939 message.
 */
namespace MIVOTO.RP1210.API
{
    public class RP1210NetReturnRx
    {
        public short ReturnCode { get; set; }
        public string ErrorString { get; set; }
        public RPStatus Status { get; set; }
        public MIVOTO.Core.Data.J1939.J1939RxMsgType RxMessage { get; set; }

        /// <summary>
        /// Unlike RP1210NetReturn, Status is left at the enum default, value 0, which is
        /// RPStatus.Ok.
        /// </summary>
        public RP1210NetReturnRx()
        {
        }
    }
}
