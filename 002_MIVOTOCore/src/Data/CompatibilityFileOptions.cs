/*
 * Holds one flag, written as the supportsDualLinProgramming element; it is false unless set.
 */
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
	public class CompatibilityFileOptions
	{
		#region Public Properties

		[XmlElement("supportsDualLinProgramming")]
		public bool SupportsDualLinProgramming { get; set; }

		#endregion
	}
}
