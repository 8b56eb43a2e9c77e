namespace calnera.data.transformation.control
{
	/// <summary>The texts of the transformation result dialog.</summary>
	internal static class DataTransformationMain
	{
		public const string _DataTransformationResultCaption = "Transformation Result";
		public const string _DataTransformationResultMessage = "Where to put the transformed data";
		public const string _DataTransformationResultNote = "Choose a new file, a new image set or an existing image set of the document.";
	}

	/// <summary>The texts of common buttons.</summary>
	internal static class StringTable
	{
		public const string _Ok = "OK";
	}
}
