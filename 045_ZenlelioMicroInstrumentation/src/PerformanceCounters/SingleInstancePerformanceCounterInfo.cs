/*
 * Describes a counter of the single-instance category; every counter created from it uses the
 * empty instance name that single-instance categories take.
 */
using System.Diagnostics;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    internal class SingleInstancePerformanceCounterInfo : PerformanceCounterInfoBase
    {
        public SingleInstancePerformanceCounterInfo(string counterName, string counterHelp, PerformanceCounterType counterType)
            : base(counterName, counterHelp, PerformanceCounterCategories.SingleInstanceCategory, counterType)
        {
        }

        public override string CreateInstanceName()
        {
            return string.Empty;
        }
    }
}
