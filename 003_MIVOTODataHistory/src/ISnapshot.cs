using System;

using MIVOTO.Core.Data;

namespace MIVOTO.Data.History
{
	/// <summary>
	/// Public Interface for A Snapshot, use swappable during version control
	/// </summary>
	public interface ISnapshot
	{
		/// <summary>
		/// Primary Snapshot Data Generated
		/// </summary>
		SnapshotData SnapshotData { get; }

		/// <summary>
		/// Site Name
		/// </summary>
		string Site { get; }

		/// <summary>
		/// VIN
		/// </summary>
		string VehicleId { get; }

		/// <summary>
		/// Odometer Value
		/// </summary>
		string Odometer { get; }

		/// <summary>
		/// Service Tool Version
		/// </summary>
		string ServiceToolVerion { get; }

		/// <summary>
		/// Controller Information the Snapshot Read
		/// </summary>
		ControllerInformationObject ControllerInfo { get; set; }

		/// <summary>
		/// Executes the Snapshot
		/// </summary>
		/// <param name="progress">A Progress to Update the UI or something else</param>
		/// <returns>Snapshot generated</returns>
		SnapshotData ExecuteSnapshot(IProgress<string> progress);

		/// <summary>
		/// All Data Read Correctly
		/// </summary>
		bool AllDataReadOk { get; set; }
	}
}
