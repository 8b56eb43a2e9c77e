namespace calnera.analysisoperations.store
{
	/// <summary>
	/// The <c>ObjectExportMode</c> statement defines how the result of an object export should be written.
	/// </summary>
	public enum ObjectExportMode
	{
		/// <summary>
		/// Every object gets his own row in the export table with all features.
		/// </summary>
		SingleTable = 0,

		/// <summary>
		/// Only tracks will be exported.
		/// </summary>
		Tracks = 1,

		/// <summary>
		/// Tracks will be exported including the track time in seconds.
		/// </summary>
		TracksInSeconds = 2,

		/// <summary>
		/// Exports master rows with detail rows.
		/// </summary>
		MasterDetails = 3,

		/// <summary>
		/// Like the other detailed export mode, but one detail row for each object will be added.
		/// </summary>
		MasterSingleDetails = 4,

		/// <summary>
		/// Every object gets his own row in the export table with all features.
		/// As last row a summary of all objects will be added.
		/// </summary>
		SingleTableWidthSummary = 5,

		/// <summary>
		/// Just the summary will be exported.
		/// </summary>
		SummaryOnly = 6
	}
}
