namespace calnera.ImageAbstraction
{
	/// <summary>
	/// A voxel position in an image: x, y, plane, frame and the image it belongs to.
	/// </summary>
	public struct ImageDataCoordinates
	{
		public int X { get; set; }
		public int Y { get; set; }
		public int Z { get; set; }
		public int T { get; set; }
		public IImage5D Image { get; set; }
	}
}
