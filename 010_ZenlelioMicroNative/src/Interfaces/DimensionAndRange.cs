namespace Zenlelio.Micro.Native.Interfaces
{
  /// <summary>Structure to hold a range and value to describe a single dimension's extent along an multidimensional array.</summary>
  /// <seealso cref="ExtentAndDimensionBounds"/>
  public struct DimensionAndRange
  {
    /// <summary>Initializes a new instance of the <see cref="DimensionAndRange"/> struct.</summary>
    /// <param name="dimensionIndex">The dimension index.</param>
    /// <param name="start">The start.</param>
    /// <param name="size">The size.</param>
    public DimensionAndRange(DimensionIndex dimensionIndex, int start, int size)
    {
      // All three values are fixed here, since the properties have no setters.
      this.DimensionIndex = dimensionIndex;
      this.Start = start;
      this.Size = size;
    }

    /// <summary>Gets the index of the dimension.</summary>
    /// <value>The index of the dimension.</value>
    public DimensionIndex DimensionIndex { get; }

    /// <summary>Gets the start.</summary>
    /// <value>The start.</value>
    public int Start { get; }

    /// <summary>Gets the size.</summary>
    /// <value>The size.</value>
    public int Size { get; }
  }
}
