namespace MIVOTO.J1939.DM
{
    public enum DMLampStatus
    {
        Off = 0x00,
        On = 0x01,
        SlowFlash = 0x02,
        FastFlash = 0x03,
    }

    public class LampStatus
    {
        public DMLampStatus StatusMalfuntionLamp { get; set; }
        public DMLampStatus StatusRedStopLamp { get; set; }
        public DMLampStatus StatusProtectLamp { get; set; }
        public DMLampStatus StatusAmberLamp { get; set; }

        public static LampStatus Parse(byte[] data)
        {
            var retVal = new LampStatus();

            var lampByte = data[0];
            var flashByte = data[1];

            // Byte 0 holds 2-bit lamp states and byte 1 the matching flash codes, each ordered
            // malfunction, red stop, amber, protect from the high bits down.
            var malfunction = (lampByte & 0xC0) >> 6;
            var redStop = (lampByte & 0x30) >> 4;
            var amber = (lampByte & 0x0C) >> 2;
            var protect = (lampByte & 0x03);

            var malfunctionFlash = (flashByte & 0xC0) >> 6;
            var redStopFlash = (flashByte & 0x30) >> 4;
            var amberFlash = (flashByte & 0x0C) >> 2;
            var protectFlash = (flashByte & 0x03);

            retVal.StatusMalfuntionLamp = GetStatus(malfunction, malfunctionFlash);
            retVal.StatusProtectLamp = GetStatus(protect, protectFlash);
            retVal.StatusAmberLamp = GetStatus(amber, amberFlash);
            retVal.StatusRedStopLamp = GetStatus(redStop, redStopFlash);

            return retVal;
        }

        private static DMLampStatus GetStatus(int lamp, int flash)
        {
            // A lamp field of 2 or 3 also falls through to Off at the end of this method.
            if (lamp == 0)
            {
                return DMLampStatus.Off;
            }

            /* indicator is on */
            if (lamp == 1 && flash == 0)
            {
                return DMLampStatus.SlowFlash; /* lamp is on - flashing slow*/
            }

            if (lamp == 1 && flash == 1)
            {
                return DMLampStatus.FastFlash; /* lamp is on - flashing fast */
            }

            if (lamp == 1 && flash == 2)
            {
                return DMLampStatus.Off; /* lamp is off - flash value undefined */
            }

            if (lamp == 1 && flash == 3)
            {
                return DMLampStatus.On;  /* lamp on - flash state not available */
            }

            return DMLampStatus.Off;
        }
    }
}
