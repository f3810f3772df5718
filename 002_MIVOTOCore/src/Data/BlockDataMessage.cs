/*
 * Describes a block transfer by address, length and command, with settable offset, current length
 * and data for the part in progress. It also offers helpers for paging and for unwrapping ELink
 * frames.
 */
using MIVOTO.Core.Extensions;

namespace MIVOTO.Core.Data
{
    using System.Linq;

    public class BlockDataMessage
    {
        private uint _address;
        private uint _length;
        private BlockDataMessageCommand _command;
        private uint _startOffset;
        private uint _currentLength;
        /// <summary>
        /// Starts empty rather than null, so readers can take Length without a check.
        /// </summary>
        private byte[] _data = new byte[0];

        public uint AddressOffset
        {
            get => _startOffset;
            set => _startOffset = value;
        }

        public uint CurrentLength
        {
            get => _currentLength;
            set => _currentLength = value;
        }

        public byte[] Data
        {
            get => _data;
            set => _data = value;
        }

        public BlockDataMessageCommand Command
        {
            get => _command;
            set => _command = value;
        }

        public uint Address
        {
            get => _address;
            set => _address = value;
        }

        public uint Length
        {
            get => _length;
            set => _length = value;
        }

        public BlockDataMessage(uint address, uint length, BlockDataMessageCommand command)
        {
            _address = address;
            _command = command;
            _length = length;
        }

        public int GetNumberOfPages(int pageSize)
        {
            // Rounds up: Length 1000 with pageSize 256 gives 3 full pages plus 1, so 4; pageSize 0
            // throws.
            int emptySpace = (Length % pageSize) > 0 ? 1 : 0;
            return (int)(Length / pageSize) + emptySpace;
        }

        public static byte[] UnbundleELinkData(byte[] data)
        {
            // Bytes 2 and 3 hold the payload length big-endian, and the payload starts at byte 4,
            // e.g. 0x01 0x04 means 260 bytes. Take returns fewer bytes if the array is shorter,
            // and an array under 4 bytes throws.
            var totalLength = (ushort) (data[2] << 8 | data[3]);

            return data.Skip(4).Take(totalLength).ToArray();
        }
    }
}
