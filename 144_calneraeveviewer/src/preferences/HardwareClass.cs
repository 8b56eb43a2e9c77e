/*
 * Describes one rendering and data-loading profile: data quality, sampling rate and resolution,
 * level-of-detail bias, object and translucency limits, accumulation level, and whether loading
 * pauses during movement. Every setter is private, so the values come only from the constructors.
 */
namespace calnera.eveviewer.preferences
{
  using calnera.eviewer.commands.visualization3d;
  using eve;
  using eveviewer.commands;
  using eveviewer.comparer;
  

  internal class HardwareClass
  {
    public LodBias LodBias { get; private set; }

    public SamplingQuality OnlineSamplingQuality { get; private set; }

    public int SamplingRate { get; private set; }

    public int SamplingResolution { get; private set; }

    public DataQualitySetting DataQuality { get; private set; }

    public bool SuspendLoadWhileMoving { get; private set; }

    public int MaxObjectCount { get; private set; }

    public int MaxLevelsOfTranslucency { get; private set; }

    public AccumulationProfile MaxAccumulationCount { get; private set; }

    /// <summary>
    /// Takes only data quality and the two sampling numbers and gives the other six settings fixed
    /// defaults. These defaults match the Fast tier in HardwareClasses except for the object cap,
    /// which is 10000 here against 50000 there.
    /// </summary>
    public HardwareClass(DataQualitySetting dataQuality, int samplingRate, int samplingResolution)
    {
      DataQuality = dataQuality;
      SamplingRate = samplingRate;
      SamplingResolution = samplingResolution;

      LodBias = LodBias.Quality;
      OnlineSamplingQuality = SamplingQuality.Medium;
      SuspendLoadWhileMoving = false;
      MaxObjectCount = 10000;
      MaxLevelsOfTranslucency = 5;
      MaxAccumulationCount = AccumulationProfile.Medium;
    }

    /// <summary>
    /// Copies each argument into its property without any range check, so a negative count or rate
    /// is stored as given.
    /// </summary>
    public HardwareClass(
      DataQualitySetting dataQuality,
      int samplingRate,
      int samplingResolution,
      LodBias lodBias,
      SamplingQuality onlineSamplingQuality, 
      bool suspendLoadWhileMoving,
      int maxObjectCount,
      int maxLevelsOfTranslucency,
      AccumulationProfile maxAccumulationCount)
    {
      DataQuality = dataQuality;
      SamplingRate = samplingRate;
      SamplingResolution = samplingResolution;

      LodBias = lodBias;
      OnlineSamplingQuality = onlineSamplingQuality;
      SuspendLoadWhileMoving = suspendLoadWhileMoving;
      MaxObjectCount = maxObjectCount;
      MaxLevelsOfTranslucency = maxLevelsOfTranslucency;
      MaxAccumulationCount = maxAccumulationCount;
    }

    /// <summary>
    /// Holds five factors in descending order, from 2 down to 0.4. The array is shared by the whole
    /// type rather than held per instance, and neither constructor reads it.
    /// </summary>
    public static readonly float[] SampleQualityOptions = { 2, 1.3f, 0.8f, 0.6f, 0.4f };
  }
}
