/*
 * Holds the inputs, outputs, expected read length and result flag of one reflash-style exchange;
 * ReadTimeout defaults to 1000 and response waiting is on by default.
 */
using System;

namespace MIVOTO.Core.Data.Legacy
{
    public class TTLStyleReflashMessage
    {
        public Byte[] DataIn { get; set; }
        public String StringIn { get; set; }
        public Byte[] DataOut { get; set; }
        public Int32 ExpectedNumberOfReadBytes { get; set; }
        public int ReadTimeout { get; set; } = 1000;

        public bool WaitForResponse { get; set; } = true;
        
        public Boolean MsgOk { get; set; }
    }
}
