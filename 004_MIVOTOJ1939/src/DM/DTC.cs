using System;
using System.Text;

namespace MIVOTO.J1939.DM
{
    public class DTC
    {
        public uint SPN { get; set; }
        public uint FMI { get; set; }
        public bool SPNConvertionMethod { get; set; }
        public int Count { get; set; }

        public static DTC Parse(byte[] data)
        {
            if (data.Length < 4)
            {
                throw new ArgumentException("Data array not long enough.  Should be 4 bytes.");    
            }

            var retVal = new DTC();
            // The SPN is 19 bits: bytes 0 and 1 are the low 16 bits, and the top 3 bits of byte 2
            // become bits 16 to 18. Byte 2 0xE0 gives 0x70000.
            retVal.SPN = (uint)(data[0] | data[1] << 8 | (data[2] & 0xE0) << 11);
            retVal.FMI = (uint)(data[2] & 0x1F);
            retVal.SPNConvertionMethod = Convert.ToBoolean(data[3] & 0x80);
            // Bit 7 of byte 3 is the conversion method flag and the low 7 bits are the occurrence
            // count, from 0 to 127.
            retVal.Count = data[3] & 0x7F;
            return retVal;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SPN: ");
            sb.Append("0x");
            sb.Append(SPN.ToString("X"));
            sb.Append(" -- FMI: ");
            sb.Append(FMI.ToString());
            sb.Append(" -- OC: ");
            sb.Append(Count);
            return sb.ToString();
        }
    }
}
