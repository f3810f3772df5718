using System;
using System.Xml.Serialization;

namespace MIVOTO.Data.History
{
	/// <summary>
	/// Serializable variable object (for snapshot)
	/// </summary>
	[Serializable, XmlRootAttribute(ElementName = "Parameter")]
	public class SnapshotVariable
	{
		/// <summary>
		/// Variable Name
		/// </summary>
		[XmlElementAttribute]
		public string Name { get; set; }

		/// <summary>
		/// Variable Value
		/// </summary>
		[XmlElementAttribute]
		public double Value { get; set; }
	}
}
