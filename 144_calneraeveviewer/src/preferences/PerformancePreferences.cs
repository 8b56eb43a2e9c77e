/*
 * Preference category "performance" holding the results of the performance test (version, target
 * GPU, CPU and GPU scores, timings) and two GPU memory settings. Integer and boolean values go
 * through the category's typed accessors; several setters raise no change notification. The three
 * long properties are plain in-memory values that are not written to the category.
 */
using TeltaTec.Scripting;

namespace calnera.eveviewer.preferences;

internal class PerformancePreferences : Category
{
    public PerformancePreferences() : base("performance")
    {
        // Assigning each property to itself reads the stored value, or its default, and writes it
        // straight back so the key exists in the category.
        PurgeGpuStorageOnOffline = PurgeGpuStorageOnOffline;
        ObjectsMemoryReservedForTracesRatio = ObjectsMemoryReservedForTracesRatio;
    }

    public int PerformanceTestVersion
    {
        get { return GetInt32(0, int.MinValue, int.MaxValue, "PerformanceTestVersion"); }
        // Full int range, so any stored integer is accepted; default 0.
        set { SetInt32(value, int.MinValue, int.MaxValue, "PerformanceTestVersion"); NotifyPropertyChanged("PerformanceTestVersion"); }
    }

    public string PerformanceTestTargetGpu
    {
        get { return GetString(null, "PerformanceTestTargetGpu"); }
        // String settings default to null and raise no change notification when set.
        set { SetString(value, "PerformanceTestTargetGpu"); }
    }

    public int CpuScore
    {
        get { return GetInt32(0, int.MinValue, int.MaxValue, "CpuScore"); }
        set { SetInt32(value, int.MinValue, int.MaxValue, "CpuScore"); NotifyPropertyChanged("CpuScore"); }
    }

    public int GpuScore
    {
        get { return GetInt32(0, int.MinValue, int.MaxValue, "GpuScore"); }
        set { SetInt32(value, int.MinValue, int.MaxValue, "GpuScore"); NotifyPropertyChanged("GpuScore"); }
    }

    public string PerformanceTestTimings
    {
        get { return GetString(null, "PerformanceTestTimings"); }
        set { SetString(value, "PerformanceTestTimings"); }
    }

    public bool PurgeGpuStorageOnOffline
    {
        get { return GetBool(true, "PurgeGpuStorageOnOffline"); }
        set { SetBool(value, "PurgeGpuStorageOnOffline"); }
    }

    public float ObjectsMemoryReservedForTracesRatio
    {
        // Default 0.5, bounded to 0.1 through 0.9.
        get { return GetFloat(0.5f, 0.1f, 0.9f, "ObjectsMemoryReservedForTracesRatio"); }
        set { SetFloat(value, 0.1f, 0.9f, "ObjectsMemoryReservedForTracesRatio"); }
    }

    /// <summary>
    /// Available video memory for the selected device.
    /// </summary>
    public long AvailableVideoMemory { get; set; } = 0;
    
    /// <summary>
    /// Not stored through the category; each starts at 0 on every run.
    /// </summary>
    public long MaxCacheSizeData { get; set; } = 0;
    
    public long MaxCacheSizeTotal { get; set; } = 0;
    
    /// <summary>
    /// The constructor is public, so instances other than Current can exist; each one writes back
    /// the two settings above when created.
    /// </summary>
    public static PerformancePreferences Current { get; } = new PerformancePreferences();
}
