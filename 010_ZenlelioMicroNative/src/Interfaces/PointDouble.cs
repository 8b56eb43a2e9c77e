namespace Zenlelio.Micro.Native.Interfaces
{
  using System;

  /// <summary>Point (double,double).</summary>
  public struct PointDouble
  {
    /// <summary>Initializes a new instance of the <see cref="PointDouble"/> struct.</summary>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    public PointDouble(double x, double y)
    {
      this.X = x;
      this.Y = y;
    }

    /// <summary>Returns a <see cref="System.String"/> that represents this instance.</summary>
    /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
    public override string ToString()
    {
      // The output uses the current culture, so the decimal separator may be a comma.
      return $"({X}, {Y})";
    }

    /// <summary>The x coordinate.</summary>
    public double X;

    /// <summary>The y coordinate.</summary>
    public double Y;
  }
}
