/*
 * Holds a lamp code byte, either set directly or taken from a raw integer.
 */
namespace MIVOTO.Core.Data.Diagnostics
{
    public class LampCode
    {
        public LampCode()
        {
        }

        public LampCode(int rawData)
        {
            _rawData = rawData;
            Parse();
        }

        public byte Value
        {
            get
            {
                return this._lampCode;
            }

            set
            {
                this._lampCode = value;
            }
        }

        private void Parse()
        {
            // Keeps only the low 8 bits, so raw 0x1F3 gives 0xF3.
            this._lampCode = (byte)_rawData;
        }

        private int _rawData;
        private byte _lampCode;
    }
}
