/*
 * Profiler that keeps nothing: each step writes its arguments to Trace at once and, when disposed,
 * its elapsed milliseconds, timed by its own stopwatch.
 */
using System.Diagnostics;
using calnera.eve.support;

namespace calnera.eveviewer.profiling
{
	class TraceProfilingWriter : IProfiler
	{
		public TraceProfilingWriter() => Trace.WriteLine("TraceProfiler active");
		public IProfilingStep Step(string name) => new ProfilingStep(name);

		class ProfilingStep : IProfilingStep
		{
			private readonly string Name;
			private Stopwatch Watch;

			public ProfilingStep(string name)
			{
				Watch = Stopwatch.StartNew();
				Name = name;
			}

			/// <summary>
			/// Printed immediately as step.name=value, so setting the same name twice prints two
			/// lines.
			/// </summary>
			public void SetArg(string name, string value) => Trace.WriteLine(Name + "." + name + "=" + value);

			public void Dispose()
			{
				Watch.Stop();
				Trace.WriteLine(Name + " done after " + Watch.ElapsedMilliseconds + " ms");
			}
		}
	}
}
