using System;
using calnera.analysis.preferences;

namespace calnera.analysis.utils
{
  public static class Memory
  {
    /// <summary>
    /// Global flag. When it is set, AvailableProcessors subtracts the free-thread preference.
    /// </summary>
    public static bool InPreviewMode = false;

    /// <summary> 
    /// Number of processor which are available for the segmentation
    /// If the application is in preview mode the value is reduced by <c>FreeThreadsDuringPreview</c>
    /// </summary>
    /// <returns>Number of available processor</returns>
    public static int AvailableProcessors()
    {
      if (InPreviewMode)
      {
        // The result is not clamped, so it can be zero or negative when the preference is at least
        // the processor count.
        return Environment.ProcessorCount - AnalysisPreferences.Get().NumberOfFreeThreadsDuringPreview;
      }
      return Environment.ProcessorCount;
    }

    /// <summary> 
    /// Amount of RAM that is available for the segmentation 
    /// </summary>
    /// <returns>Available RAM</returns>
    public static long AvailableMemory()
    {
      return AnalysisCore.Site.GetAvailableMemory();
    }

    /// <summary>
    /// Fixed at int.MaxValue so a block size always fits in an int.
    /// </summary>
    public static long MaxInternalBlockSize()
    {
      return int.MaxValue;
    }
  }
}
