namespace Zenlelio.Micro.Imaging.Primitives
{
    /// <summary>
    /// Width and Height exclude borders, while TotalWidth and TotalHeight include them, so each
    /// total is at least its inner size.
    /// </summary>
    public interface IImage2d
    {
        /// <summary>
        /// Stride is kept apart from Width and TotalWidth, so row offsets use Stride rather than a
        /// width.
        /// </summary>
        int Stride { get; }

        /// <summary>
        /// Image width, always equal to Column1, always greater than zero
        /// </summary>
        /// <value>
        ///  <para>Width of image.</para>
        /// </value>
        int Width { get; }

        /// <summary>
        /// Image height, always equal to Row1, always greater than zero
        /// </summary>
        /// <value>
        ///  <para>Height of image.</para>
        /// </value>
        int Height { get; }

        /// <summary>
        /// Total image width including borders, always equal or greater than Width
        /// </summary>
        int TotalWidth { get; }

        /// <summary>
        /// Total image height including borders, always equal or greater than Height
        /// </summary>
        int TotalHeight { get; }

        /// <summary>
        /// Width of left and right borders
        /// </summary>
        Image2dBorder Border { get; }

        /// <summary>
        /// Pixel types of an Image2d component
        /// </summary>
        PixelType PixelType { get; }
    }
}
