/*
 * Exposes the current EveProfiler.Instance through the ForObjects property.
 */
using calnera.eve.support;

namespace calnera.eveviewer.profiling
{
    static class ProfilerInstances
    {
        public static IProfiler ForObjects => EveProfiler.Instance;
    }
}
