/*
 * Holds the parameters of one training run: source images, channels and classes, optimiser
 * settings, stopping rules and output locations. Tile and region sizes can only be set together
 * through SetTileSize, and the average pixel size is computed on demand from the source images.
 */
using calnera.ImageAbstraction;
using System;
using System.Drawing;
using System.Linq;

namespace DeepLearningTrainer.data;

internal class TrainingSettings
{
  #region Public properties

  public calnera.browser.Document Document { get; set; }

  public IImage5D[] SourceImagesets { get; set; }

  public int[] Channels { get; set; }

  public bool UseAllPlanesWithObject { get; set; }

  public string[] ClassNames { get; set; }

  public int[] ClassColors { get; set; }

  public Size RegionSize { get; private set; }

  public int TileSize { get; private set; }

  /// <summary>
  /// Caps the tile at the preferred size and at the smallest image side, then makes the region 1.5
  /// times the tile, clipped per axis. For example, preferred 512 with images of 600 by 400 gives
  /// TileSize 400 and a region of 600 by 400.
  /// </summary>
  public void SetTileSize(int preferredTileSize, int minImageWidth, int minImageHeight)
  {
    TileSize = System.Math.Min(preferredTileSize, System.Math.Min(minImageWidth, minImageHeight));
    var regionSize = TileSize + (TileSize / 2);
    RegionSize = new Size(System.Math.Min(regionSize, minImageWidth), System.Math.Min(regionSize, minImageHeight));
  }

  public int BatchSize { get; set; }

  public double LearningRate { get; set; }

  public double CoverageThreshold { get; set; }

  public bool UseSimpleSampling { get; set; }

  public string TrainingDocumentPath { get; set; }

  public string TrainingOperation { get; set; }

  public string TrainingName { get; set; }

  public string TrainingGuid { get; set; }

  public string TrainingBaseFolder { get; set; }

  public bool TrainingEarlyStopping { get; set; }

  public int NumberOfSteps { get; set; }

  public int MaxNumOfEpochs { get; set; }

  public int? GPUIndex { get; set; }

  public string CheckpointPath { get; set; }

  #endregion

  #region Public methods

  public PixelSize GetPixelSize()
  {
    return ComputeAveragePixelSize(SourceImagesets);
  }

  #endregion

  #region Internal methods

  /// <summary>
  /// Averages each axis separately over all imagesets; a null or empty array gives
  /// PixelSize.Default.
  /// </summary>
  internal static PixelSize ComputeAveragePixelSize(IImage5D[] imagesets)
  {
    if (imagesets is { Length: > 0 })
    {
      var x = imagesets.Average(x => x.PixelSize.X);
      var y = imagesets.Average(x => x.PixelSize.Y);
      var z = imagesets.Average(x => x.PixelSize.Z);

      return new PixelSize(x, y, z);
    }

    return PixelSize.Default;
  }
  #endregion
}
