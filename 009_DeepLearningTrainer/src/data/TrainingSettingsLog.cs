/*
 * Snapshots the loggable part of TrainingSettings into an immutable record, turning image
 * references into id strings and splitting the region Size into width and height.
 */
using System;
using System.Linq;

namespace DeepLearningTrainer.data;

/// <summary>
/// Provides a record for logging training settings
/// </summary>
internal sealed record TrainingSettingsLog
{
  public string TrainingName { get; init; }
  public string TrainingGuid { get; init; }
  public string[] SourceImagesetIds { get; init; }
  public int[] Channels { get; init; }
  public string[] ClassNames { get; init; }
  public int RegionWidth { get; init; }
  public int RegionHeight { get; init; }
  public int TileSize { get; init; }
  public int BatchSize { get; init; }
  public int NumberOfSteps { get; init; }
  public int? GPUIndex { get; init; }
  public bool TrainingEarlyStopping { get; init; }
  public bool UseAllPlanesWithObject { get; init; }
  public double LearningRate { get; init; }
  public double CoverageThreshold { get; init; }
  public bool UseSimpleSampling { get; init; }
  public int MaxNumOfEpochs { get; init; }

  /// <param name="settings">An instance of <see cref="TrainingSettings"/></param>
  public TrainingSettingsLog(TrainingSettings settings)
  {
    // A null settings leaves every property at its default, so the string and array members stay
    // null.
    if (settings == null)
      return;

    TrainingName = settings.TrainingName;
    TrainingGuid = settings.TrainingGuid;
    // A null imageset array becomes empty, and a null entry is logged as the text "null", so
    // positions still match the settings array.
    SourceImagesetIds = (settings.SourceImagesets ?? Array.Empty<calnera.ImageAbstraction.IImage5D>()).Select(img => img?.Id.ToString() ?? "null").ToArray();
    // Null channel and class arrays become empty arrays; non-null arrays are the same instances
    // held by settings, not copies.
    Channels = settings.Channels ?? Array.Empty<int>();
    ClassNames = settings.ClassNames ?? Array.Empty<string>();
    RegionWidth = settings.RegionSize.Width;
    RegionHeight = settings.RegionSize.Height;
    TileSize = settings.TileSize;
    BatchSize = settings.BatchSize;
    NumberOfSteps = settings.NumberOfSteps;
    GPUIndex = settings.GPUIndex;
    TrainingEarlyStopping = settings.TrainingEarlyStopping;
    UseAllPlanesWithObject = settings.UseAllPlanesWithObject;
    LearningRate = settings.LearningRate;
    CoverageThreshold = settings.CoverageThreshold;
    UseSimpleSampling = settings.UseSimpleSampling;
    MaxNumOfEpochs = settings.MaxNumOfEpochs;
  }
}
