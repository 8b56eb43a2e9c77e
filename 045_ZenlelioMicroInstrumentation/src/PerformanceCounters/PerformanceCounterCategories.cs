namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Zero is UnknownCategory, so a default-initialized value means no category was chosen rather
    /// than a single or multi instance category.
    /// </summary>
    public enum PerformanceCounterCategories
    {
        /// <summary>
        /// No category specified
        /// </summary>
        UnknownCategory = 0,
        /// <summary>
        /// Category with multiple instances defining the same set of performance counters
        /// </summary>
        MultiInstanceCategory = 1,
        /// <summary>
        /// Category with single instance
        /// </summary>
        SingleInstanceCategory = 2,
        /// <summary>
        /// Category of the counters of the display pipeline (scanning through an image)
        /// </summary>
        Scanning = 3,
        /// <summary>
        /// Category of the counters of image computations on the CPU
        /// </summary>
        CPUImageComputation = 4,
    }
}
