using System;
using System.Collections.Generic;
using System.Linq;

namespace MIVOTO.Core.Data
{
	/// <summary>
	/// Packs and unpacks one command block: bytes 0-1 carry the custom data length, 2-3 the
	/// command, 4 the status, 5-8 the address and 9-10 the read/write length, all big-endian.
	/// </summary>
	public class ComponentElinkBlockData
	{
		#region Private Constants

		private const int CommandMsb = 2;
		private const int CommandLsb = 3;
		private const int StatusIndex = 4;

		private const int LengthMsb = 9;
		private const int LengthLsb = 10;

		/// <summary>
		/// The address takes four bytes, most significant first, and sits between the status byte
		/// and the length field.
		/// </summary>
		private const int AddressMsbH = 5;
		private const int AddressMsbL = 6;
		private const int AddressLsbH = 7;
		private const int AddressLsbL = 8;

		private const int CustDataLengthMsb = 0;
		private const int CustDataLengthLsb = 1;

		#endregion Private Constants

		#region Enums

		/*
		 *  Valid values for the Command field
		 */

		public enum ComponentCommand : ushort
		{
			Read = 0x8000,
			Write = 0x8001,
			HeaderRead = 0x8002,
			SeedKey = 0x8003,
			KeepAlivePing = 0x8004,
			GoToBoot = 0x8005,
			NoPriorRequest = 0x8006,
			DiagnosticStatus = 0x8007,
			ClearDiag = 0x8008,
            Reset = 0x8009
		}

		/*
		 *  Valid Command Status values
		 */

		public enum ComponentCommandStatus : byte
		{
			FAILED = 0,							// Request response code
			SUCCESS = 1,						// Request response code
			BUSY = 2,							// Request response code
			HIGH = 3,							// Memory response code
			LOW = 4,							// Memory response code
			NEXT = 5,							// Request response code
			NEXT_REC = 6,						// Memory response code
			INVALID = 7,						// Request response code
			FLASH_ERROR = 8,					// Memory response code
			ACCESS_ERROR = 9,					// Memory response code
			NOT_EMPTY = 10,						// Memory response code
			PROGRAM_VERIFY_ERROR = 11,			// Memory response code
			BOOT_VERIFY_ERROR = 12,				// Memory response code
			DATA_VERIFY_ERROR = 13,				// Memory response code
			INCOMPATABLE_HARDWARE_ERROR = 14,	// Memory response code
			SHORT = 15,							// Communication response code
			OPEN = 16,							// Communication response code
			INTERMITTENT = 17,					// Communication response code
			REQUEST_NOT_SUPPORTED = 18,			// Request response code
			INVALID_ADDRESS = 19,				// Request response code
			INVALID_SIZE = 20,					// Request response code
			RAM_VERIFY_ERROR = 21,				// Memory response code
			PROGRAM_PROTECTED_ERROR = 22,		// Memory response code
			BOOT_PROTECTED_ERROR = 23,			// Memory response code
			DATA_PROTECTED_ERROR = 24,			// Memory response code
			RAM_PROTECTED_ERROR = 25,			// Memory response code
			PERMISSION_ERROR = 26,				// Request response code
			INVALID_MESSAGE_FORMAT = 27,		// Request response code
			LockedL1 = 28,
			LockedL2 = 29
		}

		/*
		 *  DTC Statuses
		 */

		public enum DiagnosticStatus : byte
		{
			None = 0,
			PrevActive = 1,
			Active = 2,
			Pending = 3
		}

		#endregion Enums

		#region Constructors

		/// <summary>
		/// New blocks expect a reply unless the caller clears WaitForResponse.
		/// </summary>
		public ComponentElinkBlockData()
		{
			WaitForResponse = true;
		}

		#endregion Constructors

		#region Public Properties

		public ComponentCommand Command { get; set; }

		public ComponentCommandStatus Status { get; set; }

		public ushort ReadWriteLength { get; set; }

		public uint Address { get; set; }

		public ushort CustDataLength { get; set; }

		public byte[] Data
		{
			get => _data;
			set => _data = value;
		}

		public int ExpectedMessageLength { get; set; }

		public bool WaitForResponse { get; set; }

		#endregion Public Properties

		#region Public Methods

		/*
		 *  Parse list of blockData to see if data needs to be combined
		 *  into one entry with all data combined.
		 */

		public static ComponentElinkBlockData Parse(List<byte[]> data)
		{
			/*
			 *  Parse through list of blocks, make sure ordering is correct, then
			 *  combine into single block data object
			 */

			var allBlockData = data.Select(Parse).ToList();
			// If the blocks disagree on command or status, or one is not a component block, this
			// empty object is returned with only WaitForResponse set.
			var result = new ComponentElinkBlockData();

			// A single block is returned as parsed, which may be null when its command is below
			// 0x8000.
			if (data.Count == 1)
			{
				return allBlockData.First();
			}

			// Lengths are summed into a ushort, so totals above 65535 wrap. Data is joined in list
			// order, so the caller must supply the blocks in sequence.
			if (data.Count > 1 && allBlockData.All(x => x != null && x.Command == allBlockData.First().Command) && allBlockData.All(x => x.Status == allBlockData.First().Status))
			{
				result.Command = allBlockData.First().Command;
				result.Status = allBlockData.First().Status;
				// The summed lengths assume each block carries its own part of the data, for
				// example two blocks of 512 give 1024.
				result.CustDataLength = (ushort) allBlockData.Sum(x => x.CustDataLength);
				result.ReadWriteLength = (ushort) allBlockData.Sum(x => x.ReadWriteLength);
				result.Data = allBlockData.SelectMany(x => x.Data).ToArray();
			}

			return result;
		}

		/*
		 *  Parse a single block of data.  May need more blocks to get entire message.
		 */

		public static ComponentElinkBlockData Parse(byte[] data)
		{
			// Global command check first.  If available in global list, don't parse

			var command = ((uint)data[CommandMsb] << 8) + data[CommandLsb];
			// Commands below 0x8000 are not component commands, and the caller gets null back.
			if (command < 0x8000)
			{
				return null;
			}

			// No more global commands

			var result = new ComponentElinkBlockData
			{
				Command = (ComponentCommand)command,
				Status = (ComponentCommandStatus)data[StatusIndex],
				CustDataLength = (ushort)((data[CustDataLengthMsb] << 8) + data[CustDataLengthLsb])
			};

			if (result.Command == ComponentCommand.Read || result.Command == ComponentCommand.Write || result.Command == ComponentCommand.HeaderRead)
			{
				// Only Read, Write and HeaderRead carry an address and a length field.
				result.ReadWriteLength = (ushort)((data[LengthMsb] << 8) + data[LengthLsb]);
				result.Address = ((uint)data[AddressMsbH] << 24) + ((uint)data[AddressMsbL] << 16) + ((uint)data[AddressLsbH] << 8) + data[AddressLsbL];

				// Replies to Read and HeaderRead carry their payload from byte 11, right after the
				// length field. A Write reply carries none, so Data stays empty.
				if (result.Command == ComponentCommand.Read || result.Command == ComponentCommand.HeaderRead)
				{
					result.Data = new byte[result.ReadWriteLength];
					Buffer.BlockCopy(data, 11, result.Data, 0, result.ReadWriteLength);
				}
			}
			else if (result.Command == ComponentCommand.SeedKey || result.Command == ComponentCommand.DiagnosticStatus)
			{
				// For SeedKey and DiagnosticStatus the payload starts at byte 5, and its size is
				// taken from the custom data length.
				result.Data = new byte[result.CustDataLength];
				Buffer.BlockCopy(data, 5, result.Data, 0, result.CustDataLength);
			}

			return result;
		}

		/*
		 *  Function to serialize this object into a byte[] to be transmitted
		 *  on J2534 Device or to be used in Twist.
		 */

		public List<byte[]> ToByteArray()
		{
			var result = new List<byte[]>();
			var customDataLength = StatusIndex + 1;
			// A 1048-byte scratch buffer is enough for an 11-byte header plus a 512-byte chunk.
			// The same buffer is reused for every chunk, and each result is a trimmed copy.
			var raw = new byte[1048];
			var customDataLengthValue = 0;

			if (Command == ComponentCommand.Read || Command == ComponentCommand.Write)
			{
				// Read or write request, need to possibly split into multiple messages

				var totalDataLength = ReadWriteLength;
				// One chunk per started 512 bytes, and one for a length of 0. For example, a length
				// of 1000 or 1024 gives 2 chunks.
				var loops = Math.Max(1, (totalDataLength + 511) / 512);
				const int packetMaxSize = 512;

				for (var i = 0; i < loops; i++)
				{
					var dataOffset = packetMaxSize * i;
					// The address advances by half the byte offset, so each address unit holds two
					// bytes. For example, chunk 1 starts at Address + 256.
					var offset = Address + (dataOffset / 2);

					var bytesSent = packetMaxSize * (i + 1);
					var currentLength = totalDataLength;
					if (loops > 1)
					{
						// Full chunks are 512 bytes. The last chunk is 512 minus the overshoot,
						// for example 1000 bytes gives 512 then 512 - (1024 % 1000) = 488.
						currentLength = (ushort)((totalDataLength / bytesSent) > 0 ? packetMaxSize : packetMaxSize - (bytesSent % totalDataLength));
					}

					customDataLengthValue = 6 + currentLength;
					if (Command == ComponentCommand.Read)
					{
						// A read request sends no payload, so its custom length covers only the
						// six address and length bytes.
						customDataLengthValue = 6;
					}

					raw[AddressMsbH] = (byte)((offset & 0xFF000000) >> 24);
					raw[AddressMsbL] = (byte)((offset & 0xFF0000) >> 16);
					raw[AddressLsbH] = (byte)((offset & 0xFF00) >> 8);
					raw[AddressLsbL] = (byte)(offset & 0xFF);

					raw[LengthMsb] = (byte)((currentLength & 0xFF00) >> 8);
					raw[LengthLsb] = (byte)(currentLength & 0xFF);
					// Any write payload starts after the 11-byte header.
					customDataLength = 11;

					// Fill raw array with all values
					var resultBuffer = FinishDataArray(raw, customDataLengthValue, customDataLength, Command == ComponentCommand.Write ? currentLength : 0, Command == ComponentCommand.Write ? dataOffset : 0);
					result.Add(resultBuffer);
				}
			}
			else if (Command == ComponentCommand.SeedKey)
			{
				// Seed Key request

				customDataLengthValue = 2;
				// A SeedKey request declares a custom length of 2 and appends the current Data
				// after the status byte.
				var resultBuffer = FinishDataArray(raw, customDataLengthValue, customDataLength);
				result.Add(resultBuffer);
			}
			else
			{
				var resultBuffer = FinishDataArray(raw, customDataLengthValue, customDataLength);
				result.Add(resultBuffer);
			}

			return result;
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Writes the length, command and a zero status into raw, then appends Data from
		/// rawDataOffset. When rawDataLength is 0, the whole of Data is appended. The result is
		/// trimmed to header plus payload.
		/// </summary>
		private byte[] FinishDataArray(byte[] raw, int customDataLength, int dataIndex, int rawDataLength = 0, int rawDataOffset = 0)
		{
			/*
			 *  Update custom data length in array
			 */
			raw[CustDataLengthMsb] = (byte)((customDataLength & 0xFF00) >> 8);
			raw[CustDataLengthLsb] = (byte)(customDataLength & 0xFF);

			/*
			 *  Update J1939 command portion
			 */
			raw[CommandMsb] = (byte)(((ushort)Command & 0xFF00) >> 8);
			raw[CommandLsb] = (byte)((ushort)Command & 0xFF);
			// Outgoing requests always carry a zero status.
			raw[StatusIndex] = 0;
			var rawLen = Data.Length;

			if (rawDataLength > 0)
			{
				rawLen = rawDataLength;
			}

			Buffer.BlockCopy(Data, rawDataOffset, raw, dataIndex, rawLen);
			var totalSize = dataIndex + rawLen;

			var result = new byte[totalSize];

			Buffer.BlockCopy(raw, 0, result, 0, totalSize);
			return result;
		}

		#endregion Private Methods

		#region Private Variables

		private byte[] _data = { };

		#endregion Private Variables
	}
}
