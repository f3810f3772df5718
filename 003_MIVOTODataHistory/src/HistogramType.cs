namespace MIVOTO.Data.History
{
	/// <summary>
	/// Type of Histograms
	/// </summary>
	public enum HistogramType
	{
		/// <summary>
		/// Invalid Configuration
		/// </summary>
		Invalid,

		/// <summary>
		/// Irregular Collection of Bins and Values
		/// </summary>
		Irregular,

		/// <summary>
		/// One Value for Start and then delta List Vector of Uniform Value
		/// </summary>
		StartDeltaVector,

		/// <summary>
		/// Just Bins, no Values saved
		/// </summary>
		JustBins,

		/// <summary>
		/// Scalar Value
		/// </summary>
		Scalar,

		/// <summary>
		/// Original CS20 Histogram
		/// </summary>
		OriginalCS20
	}
}
