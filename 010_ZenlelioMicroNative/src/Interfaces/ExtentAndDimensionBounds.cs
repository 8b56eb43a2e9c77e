namespace Zenlelio.Micro.Native.Interfaces
{
  /// <summary>
  /// Context of the enumeration (subwindow, slice, extent, etc.).
  /// </summary>
  public class ExtentAndDimensionBounds
  {
    /// <summary> Initializes a new instance of the <see cref="ExtentAndDimensionBounds" /> class. </summary>
    /// <param name="width">  The extent width. </param>
    /// <param name="height"> The extent height. </param>
    /// <param name="dimensionBounds"> The dimension bounds. </param>
    public ExtentAndDimensionBounds(int width, int height, IDimensionBounds dimensionBounds)
    {
      // The values are stored as given; width, height and the bounds object are not checked, and
      // null bounds are accepted.
      this.Width = width;
      this.Height = height;
      this.DimensionBounds = dimensionBounds;
    }

    /// <summary>Gets the extent width.</summary>
    /// <returns>The extent width. </returns>
    public int Width { get; }

    /// <summary>Gets the extent height.</summary>
    /// <returns> The extent height. </returns>
    public int Height { get; }
    /// <summary>Gets the dimension bounds object.</summary>
    /// <value>The dimension bounds object. </value>
    public IDimensionBounds DimensionBounds { get; }
  }
}
