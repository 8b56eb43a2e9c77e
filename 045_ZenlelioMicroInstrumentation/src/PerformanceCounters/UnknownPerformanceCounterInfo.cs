/*
 * Describes a counter whose instance name is always empty. The three-argument form, used when
 * listing registered counters, sets the category to UnknownCategory. The four-argument form keeps
 * the category given by the caller, as the setup factory does with attribute values.
 */
using System.Diagnostics;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    internal class UnknownPerformanceCounterInfo : PerformanceCounterInfoBase
    {
        public UnknownPerformanceCounterInfo(string counterName, string counterHelp, PerformanceCounterType counterType)
            : base(counterName, counterHelp, PerformanceCounterCategories.UnknownCategory, counterType)
        {
        }

        public UnknownPerformanceCounterInfo(string counterName, string counterHelp, PerformanceCounterCategories category, PerformanceCounterType counterType)
            : base(counterName, counterHelp, category, counterType)
        {
        }

        public override string CreateInstanceName()
        {
            return string.Empty;
        }
    }
}
