using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
	/// <summary>
	/// One variable of a compatibility section, written as a "variable" element. VariableName
	/// starts with its section letter and '_'; VariableNameRaw is the name the controller knows it
	/// by. Size counts the bytes of the whole variable, TypeSize those of one element.
	/// </summary>
	public class CompatibilityVariable
	{
		#region Constructors

		public CompatibilityVariable()
		{
		}

		public CompatibilityVariable(bool isByte, uint address, uint addressOffset, string dataType, uint vectorLength, uint size, string variableName, string description, double scale, double offset, double low, double high, double order, string access)
		{
			IsByte = isByte;
			Address = address;
			AddressOffset = addressOffset;
			DataType = dataType;
			VectorLength = vectorLength;
			Size = size;
			VariableName = variableName;
			Description = description;
			Scale = scale;
			Offset = offset;
			Low = low;
			High = high;
			Order = order;
			Access = access;
		}

		#endregion

		#region Public Properties

		[XmlAttribute("name")]
		public string VariableName { get; set; }

		[XmlAttribute("rawName")]
		public string VariableNameRaw { get; set; }

		[XmlAttribute("prettyName")]
		public string PrettyName { get; set; }

		[XmlAttribute("description")]
		public string Description { get; set; }

		[XmlAttribute("dataType")]
		public string DataType { get; set; }

		[XmlAttribute("unit")]
		public string Unit { get; set; } = string.Empty;

		[XmlAttribute("isByte")]
		public bool IsByte { get; set; }

		[XmlAttribute("address")]
		public uint Address { get; set; }

		[XmlAttribute("addressOffset")]
		public uint AddressOffset { get; set; }

		[XmlAttribute("size")]
		public uint Size { get; set; }

		[XmlAttribute("vectorLength")]
		public uint VectorLength { get; set; } = 1;

		[XmlIgnore]
		public uint TypeSize => VectorLength > 1 ? Size / VectorLength : Size;

		[XmlAttribute("scale")]
		public double Scale { get; set; } = 1;

		[XmlAttribute("offset")]
		public double Offset { get; set; }

		[XmlAttribute("low")]
		public double Low { get; set; }

		[XmlAttribute("high")]
		public double High { get; set; }

		[XmlAttribute("order")]
		public double Order { get; set; }

		[XmlAttribute("access")]
		public string Access { get; set; }

		[XmlAttribute("labVIEWType")]
		public int LabVIEWType { get; set; }

		#endregion
	}
}
