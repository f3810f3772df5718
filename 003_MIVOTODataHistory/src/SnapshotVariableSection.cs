using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MIVOTO.Data.History
{
	/// <summary>
	/// Serializable variable collection (with section letter) 
	/// </summary>
	[Serializable, XmlRootAttribute]
	public class SnapshotVariableSection
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SnapshotVariableSection()
		{
			// Variables start empty so a section can be filled with Add right after construction;
			// an unread section serializes with an empty Parameters element.
			Variables = new List<SnapshotVariable>();
		}

		/// <summary>
		/// Section Letter
		/// </summary>
		[XmlElementAttribute]
		public string SectionLetter { get; set; }

		/// <summary>
		/// Variable Collection
		/// </summary>
		[XmlArray(ElementName = "Parameters")]
		public List<SnapshotVariable> Variables { get; set; }
	}
}
