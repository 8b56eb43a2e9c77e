/*
 * Names the import dimensions and generates every combination of their values as Position structs.
 * Dimension is a fixed set of shared instances compared by reference. Position reads and writes
 * its fields through those instances. PositionGenerator first checks that ranges are sane and
 * small enough, then nests one loop per dimension, recursively, to list all positions.
 */
#region Using directives

using calnera.browser.importexport;
using System;
using System.Collections.Generic;

#endregion

namespace importhandler
{


  /// <summary>
  /// The protected constructor limits instances to the static fields. ToString gives the label
  /// shown to users.
  /// </summary>
  class Dimension
  {
    public static readonly Dimension C = new Dimension("Channel");
    public static readonly Dimension Z = new Dimension("Plane");
    public static readonly Dimension T = new Dimension("Time Point");

    public static readonly Dimension Scope = new Dimension("Image Set");

    public static readonly Dimension TileX = new Dimension("X-Tile");
    public static readonly Dimension TileY = new Dimension("Y-Tile");

    protected string m_label;

    public override string ToString()
    {
      return m_label;
    }

    protected Dimension(string label)
    {
      m_label = label;
    }
  }



  struct Position
  {
    public int C;
    public int Z;
    public int T;
    public int Scope;
    public int X;
    public int Y;

    /// <summary>
    /// A Dimension other than the six known ones reads as 0, and setDimValue ignores it. TileX and
    /// TileY map to X and Y.
    /// </summary>
    public int getDimValue(Dimension dim)
    {
      if (dim == Dimension.C) return C;
      if (dim == Dimension.Z) return Z;
      if (dim == Dimension.T) return T;
      if (dim == Dimension.Scope) return Scope;
      if (dim == Dimension.TileX) return X;
      if (dim == Dimension.TileY) return Y;

      return 0;
    }

    public void setDimValue(Dimension dim, int value)
    {
      if (dim == Dimension.C) { C = value; return; }
      if (dim == Dimension.Z) { Z = value; return; }
      if (dim == Dimension.T) { T = value; return; }
      if (dim == Dimension.Scope) { Scope = value; return; }
      if (dim == Dimension.TileX) { X = value; return; }
      if (dim == Dimension.TileY) { Y = value; return; }
    }

    public ChannelArray ChannelArray => new ChannelArray(C);
  }



  static class PositionGenerator
  {
    public const long MaxRange = 1000000;

    /// <summary>
    /// Rejects null or empty arrays, negative minimums, maximums above MaxRange, and reversed
    /// ranges. The product of all spans must also stay within MaxRange. For example, [0,100) and
    /// [0,20) give 2000. Any empty span makes the product 0.
    /// </summary>
    public static bool ValidateRanges(Range[] ranges)
    {
      if (ranges == null) return false;
      if (ranges.Length == 0) return false;

      long size = 1;
      foreach (Range r in ranges)
      {
        if (r.Min < 0) return false;
        if (r.Max > MaxRange) return false;
        if (r.Max < r.Min) return false;
        size *= r.Max - r.Min;
        if (size > MaxRange) return false;
      }

      return true;
    }

    class IterateParams
    {
      public Dimension[] dimensions;
      public Range[] ranges;
      public int[] values;
      public List<Position> result;
    }

    /// <summary>
    /// Needs at least one dimension and one range per dimension. The first dimension is the
    /// outermost loop, so its value changes slowest.
    /// </summary>
    public static List<Position> Run(Dimension[] dimensions, Range[] ranges)
    {
      IterateParams iterateParams = new IterateParams();
      iterateParams.dimensions = dimensions;
      iterateParams.ranges = ranges;
      iterateParams.values = new int[dimensions.Length];
      iterateParams.result = new List<Position>();

      PositionGenerator_Iterate(0, iterateParams);

      return iterateParams.result;
    }



    private static void PositionGenerator_AddPosition(IterateParams iterateParams)
    {
      Position pos = new Position();

      int cnt = iterateParams.dimensions.Length;
      for (int i = 0; i < cnt; ++i)
      {
        Dimension dim = iterateParams.dimensions[i];
        pos.setDimValue(dim, iterateParams.values[i]);
      }

      iterateParams.result.Add(pos);
    }

    private static void PositionGenerator_Iterate(int index, IterateParams iterateParams)
    {
      if (index < iterateParams.dimensions.Length - 1)
      {
        int next = index + 1;
        _ = iterateParams.dimensions[index];
        Range range = iterateParams.ranges[index];
        // Loop bounds count steps from Min to Max, exclusive, and each step is scaled by
        // Increment. For example, Min 0, Max 3 and Increment 2 give 0, 2 and 4.
        for (int i = range.Min; i < range.Max; i++)
        {
          iterateParams.values[index] = i * range.Increment;
          PositionGenerator_Iterate(next, iterateParams);
        }
      }
      else
      {
        _ = iterateParams.dimensions[index];
        Range range = iterateParams.ranges[index];
        // At the last dimension every loop index completes a position. For example, C in [0,2) and
        // Z in [0,3) with increment 1 give 6 positions: (C0,Z0), (C0,Z1), (C0,Z2), (C1,Z0) and so
        // on.
        for (int i = range.Min; i < range.Max; i++)
        {
          iterateParams.values[index] = i * range.Increment;
          PositionGenerator_AddPosition(iterateParams);
        }
      }
    }
  }
}
