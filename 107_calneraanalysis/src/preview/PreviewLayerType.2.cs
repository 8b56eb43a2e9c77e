namespace calnera.analysis.preview
{
	/// <summary>
	/// NewIntensity and NewThresholded replace the input view, whereas the other layer types are
	/// overlays.
	/// </summary>
	public enum PreviewLayerType
    {
	    Unknown = 0,
        Binary = 1,
        Distance = 2,
        ConvertedDistance = 3,
	    Intensity = 4,
        NewIntensity = 5, //Replacing the input image view on preview
        Label = 6,
        Thresholded = 7,
        NewThresholded = 8, //Replacing the input image view on preview
        Objects = 9,
        Segments = 10,
        Traces = 11,
        Spines = 12
    }
}
