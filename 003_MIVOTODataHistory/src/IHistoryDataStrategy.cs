using System;
using System.Collections.Generic;
using System.Linq;
using MIVOTO.Core.Data;

namespace MIVOTO.Data.History
{
	/// <summary>
	/// Interface for Strategy Pattern to get data from various target classes
	/// </summary>
	public interface IHistoryDataStrategy
	{
		/// <summary>
		/// Sets the primary snapshot into the strategy
		/// </summary>
		/// <param name="shot">Snapshot</param>
		/// <returns>Strategy for method chaining (fluent interface - this)</returns>
		IHistoryDataStrategy SetSnapshot(ISnapshot shot);

		/// <summary>
		/// Set the communications to use during snapshot
		/// </summary>
		/// <param name="comm">The Communication Interface</param>
		/// <returns>Strategy for method chaining (fluent interface - this)</returns>
		IHistoryDataStrategy SetComm(IEMPCommunication comm);

		/// <summary>
		/// The Type of Snapshot
		/// </summary>
		SnapshotSystemCntrlType Type { get; }

		/// <summary>
		/// Execute Snapshot
		/// </summary>
		/// <param name="data">Pre-populated Snapshot Data</param>
		/// <param name="compatibilitySections">The Compatibility Sections Required to Read</param>
		/// <returns>Snapshot Data</returns>
		SnapshotData ExecuteSnapshot(SnapshotData data, IEnumerable<CompatibilitySection> compatibilitySections);
	}
}
