/*
 * Times named processing steps by keeping one stopwatch per value of the step enum and logging
 * their totals. The stopwatches are shared through the static Instance; the protected constructor
 * is the only way to create one, so only this class or a derived class can make another. Start and
 * end calls add up, so a step's time is summed over every start/end pair until Reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Extensions.Logging;

namespace calnera.analysis.segmentation.utils
{
    public class PerformanceAnalyzer
    {
        public static PerformanceAnalyzer Instance = new PerformanceAnalyzer();
        private Stopwatch[] m_watches;

        /// <summary>
        /// The step value is used directly as an array index, so the enum values must run from 0 to
        /// one less than their count.
        /// </summary>
        protected PerformanceAnalyzer()
        {
            var watches = new List<Stopwatch>();
            foreach (PerformanceStep step in Enum.GetValues(typeof(PerformanceStep)))
            {
                watches.Add(new Stopwatch());
            }
            this.m_watches = watches.ToArray();
        }

        public void Reset()
        {
            foreach (PerformanceStep step in Enum.GetValues(typeof(PerformanceStep)))
            {
                // Each watch is stopped before it is cleared, so a step still running at Reset
                // does not go on counting.
                this.m_watches[(int)step].Stop();
                this.m_watches[(int)step].Reset();
            }
        }

        public void StartStep(PerformanceStep step)
        {
            this.m_watches[(int)step].Start();
        }

        public void EndStep(PerformanceStep step)
        {
            this.m_watches[(int)step].Stop();
        }

        public void Print()
        {
            foreach (PerformanceStep step in Enum.GetValues(typeof(PerformanceStep)))
            {
                // Each step's total time in milliseconds is written at error level under the
                // analyzer's event id.
                AnalysisCore.LoggerFactory.CreateLogger(typeof(PerformanceAnalyzer)).LogError(AnalysisEventIds.Segmentations_PerformanceAnalyzer, "{0}: {1}", step.ToString(), this.m_watches[(int)step].ElapsedMilliseconds);
            }
        }
    }
}
