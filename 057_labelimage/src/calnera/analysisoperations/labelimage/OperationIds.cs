namespace calnera.analysisoperations.labelimage
{
	/// <summary>
	/// Contains all well known operation ids.
	/// </summary>
	static public class OperationIds
	{
		/// <summary>
		/// the id of the the ExportLabelImages operation
		/// </summary>
		public const string EXPORT_LABEL_IMAGES_ID = "calnera.analysis.store.ExportLabelImages";
	}
}
