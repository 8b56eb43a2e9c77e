namespace calnera.IntensityProfiler
{
    /// <summary>The help topics of the profiler window (the program's help ids: Dialog_IntensityProfiler).</summary>
    internal enum ContextHelpTopicId
    {
        IntensityProfiler = 8013,
    }
}
