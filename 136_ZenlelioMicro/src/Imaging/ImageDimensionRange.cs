using System;

namespace Zenlelio.Micro.Imaging
{
  /// <summary>
  /// Range for an image dimension. 
  /// </summary>
  public class ImageDimensionRange
  {
    private ImageDimension dimension;
    private int start;
    private int size;

    /// <summary>
    /// Initializes a new instance of the <see cref="ImageDimensionRange"/> class.
    /// </summary>
    /// <param name="dimension">The dimension.</param>
    public ImageDimensionRange(ImageDimension dimension)
    {
      this.dimension = dimension;
      // A range without an explicit start begins at 0 and covers one index.
      this.size = 1;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImageDimensionRange"/> class.
    /// </summary>
    /// <param name="dimension">The dimension.</param>
    /// <param name="start">The start.</param>
    public ImageDimensionRange(ImageDimension dimension, int start)
    {
      this.dimension = dimension;
      this.start = start;
      this.size = 1;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ImageDimensionRange"/> class.
    /// </summary>
    /// <param name="dimension">The dimension.</param>
    /// <param name="start">The start.</param>
    /// <param name="size">The size.</param>
    public ImageDimensionRange(ImageDimension dimension, int start, int size)
    {
      this.dimension = dimension;
      this.start = start;
      // Size is stored as given; zero or negative sizes give a range that contains no index.
      this.size = size;
    }

    /// <summary>
    /// Gets the dimension.
    /// </summary>
    public ImageDimension Dimension { get { return this.dimension; } }

    /// <summary>
    /// Gets and sets the start of the range.
    /// </summary>
    public int Start { get { return this.start; } set { this.start = value; } }

    /// <summary>
    /// Gets and sets the size of the range.
    /// </summary>
    public int Size { get { return this.size; } set { this.size = value; } }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns></returns>
    public ImageDimensionRange Clone()
    {
      return new ImageDimensionRange(this.dimension, this.start, this.size);
    }

    /// <summary>
    /// Returns if the specified index is inside the start/size range.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public bool Contains(int index)
    {
      // The end is exclusive: start 2, size 3 contains 2, 3 and 4 but not 5.
      return index >= this.start && index < this.start + this.size;
    }

    /// <summary>
    /// Returs if other range has overlapping region.
    /// </summary>
    /// <param name="otherRange">The other range.</param>
    /// <returns></returns>
    public bool IntersectsWith(ImageDimensionRange otherRange)
    {
      // Both ends are exclusive, so ranges that only touch do not intersect: 0 with size 2 and 2
      // with size 1 give false.
      return otherRange.start < this.start + this.size && otherRange.start + otherRange.size > this.start;
    }

    /// <summary>
    /// Returns the name and range within brackets.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      // Shows the inclusive last index: start 2, size 3 prints "(2-4)"; size 0 prints an end below
      // the start.
      return string.Format("{0}({1}-{2}) ", this.dimension, this.start, (this.start + this.size - 1));
    }

    /// <summary>
    /// Equalses the specified obj.
    /// </summary>
    /// <param name="obj">The obj.</param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
      ImageDimensionRange range = obj as ImageDimensionRange;
      if (range == null)
      {
        return false;
      }

      // Start and Size are settable, so an instance used as a dictionary key must not change
      // afterwards.
      return (range.Dimension == this.Dimension && range.Start == this.Start && range.Size == this.Size);
    }

    /// <summary>
    /// Gets the hash code.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
      // Combines the same three fields that Equals compares, so equal ranges hash alike.
      int hash = 17;
      hash = 31 * hash + (int)Dimension;
      hash = 31 * hash + Start;
      hash = 31 * hash + Size;
      return hash;
    }
  }
}
