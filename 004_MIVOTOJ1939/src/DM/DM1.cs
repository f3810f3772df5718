using System.Collections.Generic;
using System.Linq;

namespace MIVOTO.J1939.DM
{
    public class DM1
    {
        public LampStatus Lamp { get; set; }
        public List<DTC> TroubleCodes { get; set; }

        public bool IsActiveLamps
        {
            get { return (Lamp.StatusAmberLamp != DMLampStatus.Off || Lamp.StatusMalfuntionLamp != DMLampStatus.Off
                    || Lamp.StatusProtectLamp != DMLampStatus.Off || Lamp.StatusRedStopLamp != DMLampStatus.Off); }
        }

        public static uint Pgn
        {
            get { return 0xFECA; }
        }

        public DM1()
        {
            TroubleCodes = new List<DTC>();
        }

        public static DM1 Parse(List<byte> data)
        {
            var retVal = new DM1();
            retVal.Lamp = LampStatus.Parse(data.Take(2).ToArray());

            /* get all of the DTC's if this is a multi packet DM1 message */
            if (data.Count - 2 > 4) //The 2 is for the lamp status
            {
                // Only whole 4-byte DTCs are read, so trailing bytes beyond the last full DTC are
                // skipped.
                for (int x = 2; x + 4 <= data.Count; x += 4)
                {
                    retVal.TroubleCodes.Add(DTC.Parse(data.Skip(x).Take(4).ToArray()));
                }
            }
            else if (data.Count - 2 == 4)
            {
                retVal.TroubleCodes.Add(DTC.Parse(data.Skip(2).ToArray()));
            }

            return retVal;
        }
    }
}
