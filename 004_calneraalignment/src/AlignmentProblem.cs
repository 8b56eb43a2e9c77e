/*
 * Holds everything one alignment run needs: the tiles, the container that links neighbors, the
 * algorithm, the optimizer and a maximum correction size. Solve drives the run in a fixed order:
 * the container initializes the tiles, the algorithm optionally processes each tile, and finally
 * the optimizer computes aligned bounds. The Algorithm and Optimizer setters keep each item's
 * back-reference to this problem in step, detaching the item being replaced. Progress is split
 * into one unit for initialization, one unit per tile for tile analysis and one unit per tile for
 * final placement.
 */
using System;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;

using calnera.ImageAbstraction;

namespace calnera.alignment
{
  /// <summary>
  /// This is the basic class that holds alle neccessary information
  /// for alignment.
  /// </summary>
  public class AlignmentProblem
  {
    private TileContainer tileContainer;
    private Tile[] m_tiles;
    /// <summary>
    /// Set to 30 by 30 in the constructor; the Width and Height properties below change this struct
    /// field's parts in place.
    /// </summary>
    private SizeF maxCorrection;
    private AlignmentOptimizer optimizer;
    private AlignmentAlgorithm algorithm;
    /// <summary>
    /// Kept in a field so the parallel callback can report progress and check for cancellation.
    /// </summary>
    private ImageAbstraction.SubProgressMonitor tileProcessingMonitor;

    public TileContainer TileContainer
    {
      get { return tileContainer; }
      set { tileContainer = value; }
    }

    public AlignmentAlgorithm Algorithm
    {
      get { return algorithm; }
      set 
      {
        // Detaches the previous algorithm so it no longer points at this problem.
        if (algorithm != null)
          algorithm.AlignmentProblem = null;          

        algorithm = value;

        if (value != null)
          value.AlignmentProblem = this;
      }
    }

    public SizeF MaxCorrection
    {
      get { return maxCorrection; }
      set { maxCorrection = value; }
    }

    public float MaxCorrectionWidth
    {
      get { return this.maxCorrection.Width; }
      set { this.maxCorrection.Width = value; }
    }

    public float MaxCorrectionHeight
    {
      get { return this.maxCorrection.Height; }
      set { this.maxCorrection.Height = value; }
    }

    public AlignmentOptimizer Optimizer
    {
      get { return optimizer; }
      set 
      {
        if (optimizer != null)
          optimizer.AlignmentProblem = null;

        optimizer = value;

        if (value != null)
          value.AlignmentProblem = this;
      }
    }

    public Tile[] Tiles
    {
      get { return m_tiles; }
      set { m_tiles = value; }
    }    

    public AlignmentProblem()
    {
      SizeF maxCorrection = new SizeF(30, 30);      
      this.maxCorrection = maxCorrection;
    }

    /// <summary>
    /// Expects TileContainer and Optimizer to be set, and Algorithm as well when the optimizer
    /// processes all tile relations; null or empty tiles return before the monitor is started.
    /// </summary>
    public virtual void Solve(IProgressMonitor monitor)
    {
      if (m_tiles == null)
        return;

      int tileNum = m_tiles.Length;

      if (tileNum == 0)
        return;

      int amountWork = tileNum;
      int alignmentWork = tileNum;

      // With 10 tiles this is 11 units, or 21 when relations are processed: 1 for initialization,
      // 10 for analysis, 10 for final placement.
      int totalAmountWork = amountWork + 1;
      if (this.optimizer.ProcessAllTileRelations)
        totalAmountWork = totalAmountWork + alignmentWork;

      monitor.BeginTask("Initializing tile locations", totalAmountWork);
      
      // Must run first: in DefaultTileContainer it fills each tile's Relations, which the
      // optimizer reads later.
      this.tileContainer.Initialize(m_tiles, new SubProgressMonitor(monitor, 1));

      if (this.optimizer.ProcessAllTileRelations)
      {
        monitor.Task = "Analyzing adjacent tiles";
        SubProgressMonitor processTilesMonitor = new SubProgressMonitor(monitor, alignmentWork);
        tileProcessingMonitor = processTilesMonitor;
        tileProcessingMonitor.BeginTask(m_tiles.Length);

        if (this.algorithm.IsMultiThreaded == false)
        {
          // Cancellation is checked before each tile, so a cancel stops the loop but still lets
          // the optimizer run afterwards.
          foreach (Tile tile in m_tiles)
          {
            if (tileProcessingMonitor.IsCanceled == true)
              break;

            this.algorithm.AlignTile(tile);
            tileProcessingMonitor.Worked();
          }
        }
        else
        {        
          // Iterates the container rather than m_tiles; DefaultTileContainer yields the array it
          // was initialized with, which is m_tiles here.
          Parallel.ForEach(tileContainer, alignTilesParallel);          
        }

        tileProcessingMonitor.Done();
      }      
      
      monitor.Task = "Calculating final tile locations";
      this.optimizer.Align(new SubProgressMonitor(monitor, amountWork));

      monitor.Done();
     
    }

    /// <summary>
    /// On cancellation Stop keeps new iterations from starting; otherwise the tile is aligned and
    /// its loop index is passed as the work done so far.
    /// </summary>
    private void alignTilesParallel(Tile tile, ParallelLoopState loopState, long index)
    {
      if (tileProcessingMonitor.IsCanceled)
        loopState.Stop();
      else
      {        
        algorithm.AlignTile(tile);
        tileProcessingMonitor.SetWorkDone((double)index);
      }
    }

    /// <summary>
    /// Produces one line per tile with its index, original and aligned locations, then an indented
    /// line per relation with its correction and neighbor location; a null array yields "no tiles".
    /// </summary>
    internal string PrintTiles()
    {
      if (m_tiles == null)
      {        
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("no tiles");
        return sb.ToString();
      }

      StringBuilder builder = new StringBuilder();

      for (int i = 0; i < m_tiles.Length; i++)
      {
        Tile tile = m_tiles[i];
        builder.AppendFormat("[tile id={0} bounds={1} aligned={2}]{3}", i, tile.Bounds.Location, 
          tile.AlignedBounds.Location, System.Environment.NewLine);
        if (tile.Relations != null)
        {
          for (int j = 0; j < tile.Relations.Length; j++)
          {
            TileRelation relation = tile.Relations[j];
            Point point = relation.Neighbor.Bounds.Location;
            AlignmentCorrection correction = relation.Correction;
            builder.AppendFormat("\t[neighbor corrrection={0} bounds={1}{2}", correction, point, System.Environment.NewLine);
          }
        }
      }

      return builder.ToString();
    }

  }
}
