/*
 * Abstract optimizers that turn per-tile corrections into final tile positions.
 * AlignmentOptimizerBase.Align walks the problem's tile array and asks the subclass's
 * GetCorrection for one correction per tile. It shifts a floating copy of the tile's original
 * Bounds by that correction and rounds the result into AlignedBounds. MaxWeightAlignmentOptimizer
 * chooses, for each tile, the heaviest correction among its relations and their inverses.
 */
using System;
using System.Drawing;

using calnera.ImageAbstraction;
using calnera.alignment.core;

namespace calnera.alignment
{
  public abstract class AlignmentOptimizer : AlignmentProblemItem
  {
    private OptimizerDescriptor m_descriptor;
    /// <summary>
    /// When true, AlignmentProblem.Solve runs the algorithm on every tile before calling Align;
    /// only subclasses can set it.
    /// </summary>
    private Boolean m_processTiles;

    protected AlignmentOptimizer(OptimizerDescriptor descriptor)
    {
      this.m_descriptor = descriptor;
    }
    
    public OptimizerDescriptor Descriptor
    {
      get { return this.m_descriptor; }
    }

    public Boolean ProcessAllTileRelations
    {
      get { return this.m_processTiles; }
      protected set { this.m_processTiles = value; }
    }

    public abstract void Align(IProgressMonitor monitor);
  }

  public abstract class AlignmentOptimizerBase : AlignmentOptimizer
  {
    protected abstract AlignmentCorrection GetCorrection(Tile tile, int index, Tile[] allTiles);

    public AlignmentOptimizerBase(OptimizerDescriptor descriptor) : base(descriptor) { }

    /// <summary>
    /// Does nothing when no problem is attached or its tile array is null, and skips null entries,
    /// so indexes passed to GetCorrection stay those of the full array.
    /// </summary>
    public override void Align(IProgressMonitor monitor)
    {
      if (this.AlignmentProblem != null)
      {
        Tile[] tiles = this.AlignmentProblem.Tiles;

        if (tiles == null)
          return;

        for (int i = 0; i < tiles.Length; i++)
        {
          Tile tile = tiles[i];

          if (tile == null)
            continue;

          // The offset is applied to the original Bounds, not to an earlier AlignedBounds, so
          // repeated calls do not accumulate corrections.
          RectangleF bounds = tile.Bounds;

          AlignmentCorrection correction = this.GetCorrection(tile, i, tiles);          

          bounds.X = bounds.X + correction.DeltaX;
          bounds.Y = bounds.Y + correction.DeltaY;

          RectangleF roundedBounds = bounds;

          // Rectangle.Round rounds every coordinate, e.g. X 10 plus DeltaX 2.6 gives 12.6, stored
          // as 13.
          tile.AlignedBounds = Rectangle.Round(roundedBounds);
        }
      }
    }
  }

  public abstract class MaxWeightAlignmentOptimizer : AlignmentOptimizerBase
  {
    protected MaxWeightAlignmentOptimizer(OptimizerDescriptor descriptor) : base(descriptor) { }

    protected override AlignmentCorrection GetCorrection(Tile tile, int index, Tile[] allTiles)
    {
      if (tile == null)
        return AlignmentCorrection.Empty;

      if (tile.Relations == null)
        return AlignmentCorrection.Empty;

      // A relation's correction replaces this only when its weight is strictly greater, so ties
      // keep the earlier one and, if none is heavier, this fresh default is returned.
      AlignmentCorrection correction = new AlignmentCorrection();

      foreach (TileRelation item in tile.Relations)
      {
        if (item.Correction.Weight > correction.Weight)
          correction = item.Correction;

        // The inverse relation's correction competes as well, so a correction seen from either
        // side of the pair can win.
        TileRelation inverse = item.GetInverse();

        if (inverse.Correction.Weight > correction.Weight)
          correction = inverse.Correction;
      }

      return correction;
    }
  }     
}
