using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MIVOTO.Data.History
{
	/// <summary>
	/// The core items of a snapshot (capture, vehicle, controller and operational values), looked
	/// up by name. The indexer throws for a name that is not there.
	/// </summary>
	[Serializable, XmlRootAttribute]
	public class SnapshotCore
	{
		/// <summary>
		/// Core Item Collection
		/// </summary>
		[XmlElementAttribute("CoreItem")]
		public List<CoreItem> Items { get; set; } = new List<CoreItem>();

		/// <summary>
		/// The item of that name
		/// </summary>
		public CoreItem this[string name] => Items.First(x => x.Name == name);
	}
}
