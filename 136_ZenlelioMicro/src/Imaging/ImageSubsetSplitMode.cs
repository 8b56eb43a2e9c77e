namespace Zenlelio.Micro.Imaging
{
	/// <summary>
	/// ByDimensionality is zero and therefore the default.
	/// </summary>
	public enum ImageSubsetSplitMode
	{
		ByDimensionality = 0,
		BySubBlocks = 1,
		/// <summary>Split into 2D planes (another name of <see cref="ByDimensionality"/>).</summary>
		Split2d = ByDimensionality
	}
}
