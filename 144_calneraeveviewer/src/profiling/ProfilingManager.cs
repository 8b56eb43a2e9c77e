/*
 * Turns profiling on while at least one view model exists and off when the last one goes. The
 * first ViewModelAdded builds a profiler from the PerformaceProfiling preference and swaps it into
 * EveProfiler.Instance. The matching final ViewModelRemoved swaps in null, and a replaced JSON
 * writer then writes its queued data to a temp file.
 */
using System.Threading;
using calnera.eve.support;
using calnera.eveviewer.preferences;

namespace calnera.eveviewer.profiling
{
	class ProfilingManager
	{
		private const string PROFILER_TRACE = "trace";
		private const string PROFILER_JSON = "json";
		private const string PROFILER_JSONTRACE = "jsontrace";

		public static ProfilingManager Instance { get; } = new ProfilingManager();

		private int m_ViewModelInstanceCount;

		public void ViewModelAdded()
		{
			// Only the caller that raises the count from 0 to 1 runs Init, even with concurrent
			// calls; after a drop to 0, the next add reads the preference again.
			int n = Interlocked.Increment(ref m_ViewModelInstanceCount);
			if (1 == n)
				Init();
		}

		public void ViewModelRemoved()
		{
			int n = Interlocked.Decrement(ref m_ViewModelInstanceCount);
			if (0 == n)
				Done();
		}

		private static void Init()
		{
			var profilerConfiguration = EvePreferences.PerformaceProfiling;
			UpdateInstance(ref EveProfiler.Instance, NewInstanceForSetting(profilerConfiguration));
		}

		private void Done()
		{
			UpdateInstance(ref EveProfiler.Instance, null);
		}

		/// <summary>
		/// Unknown values, including null, give null, which leaves profiling off.
		/// </summary>
		internal static IProfiler NewInstanceForSetting(string settingsValue)
		{
			switch (settingsValue)
			{
                case PROFILER_TRACE:
                    return new TraceProfilingWriter();
                case PROFILER_JSON:
                    return new JsonProfilingWriter() { WithTraceMessages = false };
                case PROFILER_JSONTRACE:
                    return new JsonProfilingWriter() { WithTraceMessages = true };
                default:
                    return null;
            }
        }

		private static void UpdateInstance(ref IProfiler instance, IProfiler newInstance)
		{
			// The atomic swap hands the old profiler to exactly one caller. A trace writer keeps
			// no queue, so only a JSON writer is flushed.
			JsonProfilingWriter oldInstance = Interlocked.Exchange(ref instance, newInstance) as JsonProfilingWriter;
			if (null != oldInstance)
			{
				// Every json writer ("json" and "jsontrace") writes its queued entries, whatever the
				// preference says by now.
				oldInstance.FlushToTempFile();
			}
		}
	}
}
