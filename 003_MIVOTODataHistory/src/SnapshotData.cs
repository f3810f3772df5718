using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using MIVOTO.Core.Data.Diagnostics;

using Newtonsoft.Json;

namespace MIVOTO.Data.History
{
	/// <summary>
	/// Serializable version of a snapshot
	/// </summary>
	[Serializable, XmlRootAttribute]
	public class SnapshotData
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SnapshotData()
		{
			// Core data starts empty so callers and XML deserialization can fill entries without
			// null checks.
			CoreData = new SnapshotCore();
			// All data starts as an empty list; component diagnostics, diagnostics, log data and
			// children stay null until set, and the null-marked ones serialize as nil elements.
			AllData = new List<SnapshotVariableSection>();
		}

		/// <summary>
		/// Core Data (Capture Device, Site, Vehicle, etc
		/// </summary>
		[XmlElementAttribute]
		public SnapshotCore CoreData { get; set; }

		/// <summary>
		/// Component Diagnostics
		/// </summary>
		[XmlArrayAttribute(ElementName = "ComponentDiagnostics", IsNullable = true)]
		public List<Core.Data.Diagnostics.ComponentDiagnostic> CompDiagnostics { get; set; }

		/// <summary>
		/// Controller Diagnostic Data
		/// </summary>
		[JsonIgnore, XmlElementAttribute(ElementName = "Diagnostics", IsNullable = true)]
		public DiagnosticList Diagnostics { get; set; }

		/// <summary>
		/// NVM Log Data
		/// </summary>
		[XmlArrayAttribute(ElementName = "NVMLog", IsNullable = true)]
		public List<NVMLogData> LogData { get; set; }

		/// <summary>
		/// All Variable Data
		/// </summary>
		[XmlArrayAttribute(ElementName = "AllData")]
		public List<SnapshotVariableSection> AllData { get; set; }

		/// <summary>
		/// GUID Associated with the Snapshot
		/// </summary>
		[XmlElementAttribute]
		public string Id { get; set; }

		/// <summary>
		/// Potential Linked Snapshots
		/// </summary>
		[XmlArray(ElementName = "Children")]
		public List<SnapshotData> ChildSnapshots { get; set; }
	}
}
