using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MIVOTO.Data.History
{
	/// <summary>
	/// One record of the controller's NVM log.
	/// </summary>
	[Serializable, XmlRootAttribute]
	public class NVMLogData
	{
		/// <summary>
		/// Controller time of the record, in seconds
		/// </summary>
		[XmlElementAttribute]
		public uint Time { get; set; }

		/// <summary>
		/// Event code
		/// </summary>
		[XmlElementAttribute]
		public ushort Code { get; set; }

		/// <summary>
		/// Value logged with the event
		/// </summary>
		[XmlElementAttribute]
		public ushort Value { get; set; }
	}

	/// <summary>
	/// The NVM log block. Nothing fixes its layout, so the plainest one is used: 8-byte records,
	/// little-endian, of time (4 bytes), event code (2 bytes) and value (2 bytes). A record that
	/// is all 0x00 or all 0xFF is unused and skipped; a short last record is ignored.
	/// </summary>
	public class NVMLogCollection
	{
		private const int RecordSize = 8;

		public List<NVMLogData> LogData { get; } = new List<NVMLogData>();

		public static NVMLogCollection Parse(byte[] block)
		{
			var collection = new NVMLogCollection();
			for (var i = 0; i + RecordSize <= block.Length; i += RecordSize)
			{
				var isUnused = true;
				for (var j = 1; j < RecordSize; j++)
				{
					isUnused &= block[i + j] == block[i];
				}
				if (isUnused && (block[i] == 0x00 || block[i] == 0xFF))
				{
					continue;
				}
				collection.LogData.Add(new NVMLogData
				{
					Time = BitConverter.ToUInt32(block, i),
					Code = BitConverter.ToUInt16(block, i + 4),
					Value = BitConverter.ToUInt16(block, i + 6)
				});
			}
			return collection;
		}
	}
}
