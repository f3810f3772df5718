namespace MIVOTO.Data.History
{
	/// <summary>
	/// The Various Categories of Core Data
	/// </summary>
	public enum CoreItemCategory
	{
		/// <summary>
		/// Capture Information Category
		/// </summary>
		CaptureInfo = 0,

		/// <summary>
		/// Vehicle Information Category
		/// </summary>
		VehicleInfo = 1,

		/// <summary>
		/// Controller Information Category
		/// </summary>
		ControllerInfo = 2,

		/// <summary>
		/// Operational Details Category
		/// </summary>
		OperationalInfo = 3,

		/// <summary>
		/// Other Category (generally not shown)
		/// </summary>
		Other = 10
	}
}
