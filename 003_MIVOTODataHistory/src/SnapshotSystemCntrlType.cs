using System;

namespace MIVOTO.Data.History
{
	/// <summary>
	/// Snapshot System Type
	/// </summary>
	public enum SnapshotSystemCntrlType
	{
		/// <summary>
		/// CS20 Type
		/// </summary>
		CS20 = 0,

		/// <summary>
		/// TMC Type
		/// </summary>
		TMC = 1,

		/// <summary>
		/// uTMC Type
		/// </summary>
		uTMC = 2,

		/// <summary>
		/// LIN Block Data
		/// </summary>
		LIN_BlockData = 3,

		/// <summary>
		/// Component Diagnostics
		/// </summary>
		COMP = 4
	}
}
