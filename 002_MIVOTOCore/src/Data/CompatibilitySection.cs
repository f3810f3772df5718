using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
	/// <summary>
	/// One memory section of a compatibility file, written as a "variableSection" element. The
	/// block starts at the variable with the lowest offset and ends after the last byte of any
	/// variable.
	/// </summary>
	public class CompatibilitySection
	{
		#region Constructors

		public CompatibilitySection()
		{
		}

		public CompatibilitySection(string sectionName, string sectionNumber, List<CompatibilityVariable> variables, int index)
		{
			SectionName = sectionName;
			SectionNumber = sectionNumber;
			Variables = variables;
			Index = index;
		}

		#endregion

		#region Public Properties

		[XmlAttribute("name")]
		public string SectionName { get; set; }

		[XmlAttribute("number")]
		public string SectionNumber { get; set; }

		[XmlAttribute("index")]
		public int Index { get; set; }

		[XmlElement("variable")]
		public List<CompatibilityVariable> Variables { get; set; } = new List<CompatibilityVariable>();

		[XmlIgnore]
		public uint FirstAddress => Variables.OrderBy(x => x.AddressOffset).First().Address;

		[XmlIgnore]
		public ushort LengthOfData => (ushort)Variables.Max(x => x.AddressOffset + x.Size);

		#endregion
	}
}
