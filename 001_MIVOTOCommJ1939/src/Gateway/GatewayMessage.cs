/*
 * Converts gateway messages to and from bytes. Every frame starts with four header bytes
 * (sequence, data link, address, command), followed by a four-byte field whose first two bytes
 * hold a 16-bit value, low byte first. Data commands add their payload from offset 8. ToByteArray
 * builds this layout from the properties, and Parse reads it back into a new message, using the
 * command to decide which property the field fills.
 */
using System.Collections.Generic;
using System.Linq;
using MIVOTO.Core.Data;
using MIVOTO.J1939;

namespace MIVOTO.Comm.J1939.Gateway
{
    public class GatewayMessage
    {
        public byte Address { get; set; } = 0xFF;
        public GatewayCommand Command { get; set; }
        public GatewayDataLink DataLink { get; set; }
        private byte[] _data;
        public ushort NumberOfBytes { get; private set; }
        public byte Sequence { get; set; }

        public byte[] Data
        {
            get => _data;
            set
            {
                _data = value;
                // Keeps NumberOfBytes equal to the array length, because ToByteArray writes that
                // count for Request and Send.
                NumberOfBytes = (ushort) _data.Length;
            }
        }

        public GatewayReason Reason { get; set; }
        public ushort SeedKey { get; set; }
        public ushort NumberOfDevices { get; set; }

        public byte[] ToByteArray()
        {
            var retVal = new List<byte>
            {
                Sequence, 
                (byte) DataLink, 
                Address,
                (byte) Command
            };

            switch (Command)
            {
                case GatewayCommand.Key:
                    // Low byte first: a SeedKey of 0x1234 gives 0x34 then 0x12, and two 0xFF bytes
                    // pad the field to four.
                    retVal.Add((byte) (SeedKey & 0xFF));
                    retVal.Add((byte) ((SeedKey & 0xFF00) >> 8));
                    retVal.AddRange(new byte[]{0xFF, 0xFF});
                    break;
                case GatewayCommand.Request:
                case GatewayCommand.Send:
                    retVal.Add((byte) (NumberOfBytes & 0xFF));
                    retVal.Add((byte) ((NumberOfBytes & 0xFF00) >> 8));
                    retVal.AddRange(new byte[]{0xFF, 0xFF});
                    retVal.AddRange(Data);
                    break;
                default:
                    // Commands without a value still send the four-byte field, all 0xFF, so every
                    // frame is at least eight bytes.
                    retVal.AddRange(new byte[] {0xFF, 0xFF, 0xFF, 0xFF});
                    break;
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Needs at least four bytes, and six for the commands whose field is read below;
        /// properties the command does not use keep their defaults.
        /// </summary>
        public static GatewayMessage Parse(byte[] dataBytes)
        {
            var retVal = new GatewayMessage
            {
                Sequence = dataBytes[0], 
                DataLink = (GatewayDataLink) dataBytes[1],
                Address = dataBytes[2], 
                Command = (GatewayCommand) dataBytes[3]
            };             
            switch (retVal.Command)
            {
                case GatewayCommand.Request:
                case GatewayCommand.Response:
                case GatewayCommand.Send:
                    retVal.NumberOfBytes = (ushort) ((dataBytes[5] << 8) | (dataBytes[4]));                
                    // Payload is kept only when the frame is exactly eight bytes plus the count,
                    // so a count of 16 needs 24 bytes; otherwise Data stays null.
                    if (dataBytes.Length == retVal.NumberOfBytes + 8)
                    {
                        retVal.Data = dataBytes.Skip(8).Take(retVal.NumberOfBytes).ToArray();
                    }
                    break;
                case GatewayCommand.InvalidCommand:
                    retVal.Reason = (GatewayReason) ((dataBytes[5] << 8) | (dataBytes[4]));
                    break;
                case GatewayCommand.TopologyResponse:
                    retVal.NumberOfDevices = (ushort) ((dataBytes[5] << 8) | (dataBytes[4]));
                    // One payload byte per device.
                    if (dataBytes.Length == retVal.NumberOfDevices + 8)
                    {
                        retVal.Data = dataBytes.Skip(8).Take(retVal.NumberOfDevices).ToArray();
                    }
                    break;
                case GatewayCommand.Seed:
                case GatewayCommand.Key:
                    retVal.SeedKey = (ushort) ((dataBytes[5] << 8) | (dataBytes[4]));
                    break;
            }

            return retVal;
        }

    }

}
