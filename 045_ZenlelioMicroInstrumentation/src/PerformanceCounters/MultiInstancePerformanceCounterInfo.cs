/*
 * Describes a counter in the multi-instance category and hands out a new instance name on each
 * call, built from the application name and a number shared by all callers of this object. The
 * count starts at -1, and Interlocked.Increment makes the first name use 0. For application Worker
 * the names run Worker-0, Worker-1 and so on, with no repeats across threads.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    internal class MultiInstancePerformanceCounterInfo : PerformanceCounterInfoBase
    {
        private readonly string applicationName;
        private int performanceCounterInstanceCount = -1;

        public MultiInstancePerformanceCounterInfo(string applicationName, string counterName, string counterHelp, PerformanceCounterType counterType)
            : base(counterName, counterHelp, PerformanceCounterCategories.MultiInstanceCategory, counterType)
        {
            this.applicationName = applicationName ?? throw new ArgumentNullException(nameof(applicationName));
        }

        protected int PerformanceCounterInstanceCount => performanceCounterInstanceCount;

        public override string CreateInstanceName()
        {
            return CreateInstanceNameWithCounter(Interlocked.Increment(ref performanceCounterInstanceCount));
        }

        protected string CreateInstanceNameWithCounter(int instanceCount)
        {
            return $"{applicationName}-{instanceCount}";
        }
    }
}
