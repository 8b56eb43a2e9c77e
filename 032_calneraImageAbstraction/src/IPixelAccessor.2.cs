namespace calnera.ImageAbstraction
{
	/// <summary>
	/// Shared description of the image that readers and writers access.
	/// </summary>
	public interface IPixelAccessor
	{
		/// <summary>
		/// Gets dimensions of the image.
		/// </summary>
		PixelBounds Bounds { get; }

		/// <summary>
		/// Gets type of the pixels in image.
		/// </summary>
		PixelType PixelType { get; }
	}
}
