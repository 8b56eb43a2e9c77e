/*
 * Picks one of five preset profiles from a GPU benchmark score, with a higher score giving richer
 * settings. The presets are shared static instances, so every caller whose score falls in the same
 * tier gets the same object back.
 */
namespace calnera.eveviewer.preferences
{
  using eve;
  using module_3d;
  using commands.visualization3d;

  internal static class HardwareClasses
  {
    /// <summary>
    /// Tests the thresholds from highest to lowest, so each tier covers a half-open range. For
    /// example, 1000 fails the 2400 and 1200 checks, passes 600 and returns Medium. A score of
    /// exactly 400 returns Slow, and anything lower, including zero or a negative score, returns
    /// VerySlow.
    /// </summary>
    public static HardwareClass GetHardwareClassFromElapsedTime(int gpuScore)
    {
      if (gpuScore >= 2400) 
        return Glorious;
      if (gpuScore >= 1200) 
        return Fast;
      if (gpuScore >= 600 ) 
        return Medium;
      if (gpuScore >= 400 )
        return Slow;
      return VerySlow;
    }

    /// <summary>
    /// The unnamed arguments are, in order: data quality, sampling rate, sampling resolution,
    /// level-of-detail bias, online sampling quality, and whether loading pauses while moving.
    /// </summary>
    public static HardwareClass VerySlow = new HardwareClass(
      DataQualitySetting.Low,
      20,
      50, 
      LodBias.Speed,
      SamplingQuality.VeryLow,
      true,
      maxObjectCount : 2000,
      maxLevelsOfTranslucency : 1,
      maxAccumulationCount : AccumulationProfile.None);

    public static HardwareClass Slow = new HardwareClass(
      DataQualitySetting.LowMedium,
      20,
      50,
      LodBias.Speed,
      SamplingQuality.Low,
      true,
      maxObjectCount : 5000,
      maxLevelsOfTranslucency: 1,
      maxAccumulationCount:  AccumulationProfile.Low);

    public static HardwareClass Medium = new HardwareClass(
      DataQualitySetting.Medium,
      50,
      50, 
      LodBias.Balance,
      SamplingQuality.Medium,
      true,
      maxObjectCount: 5000,
      maxLevelsOfTranslucency: 3,
      maxAccumulationCount: AccumulationProfile.Medium);

    /// <summary>
    /// From Fast upward, loading no longer pauses during movement, and the object cap is ten times
    /// Medium's.
    /// </summary>
    public static HardwareClass Fast = new HardwareClass(
      DataQualitySetting.High,
      80,
      50, 
      LodBias.Quality,
      SamplingQuality.Medium,
      false,
      maxObjectCount: 50000,
      maxLevelsOfTranslucency: 5,
      maxAccumulationCount: AccumulationProfile.Medium);

    public static HardwareClass Glorious = new HardwareClass(
      DataQualitySetting.VeryHigh, 
      80,
      50, 
      LodBias.Quality,
      SamplingQuality.High,
      false,
      maxObjectCount: 80000,
      maxLevelsOfTranslucency: 7,
      maxAccumulationCount: AccumulationProfile.High);
  }
}
