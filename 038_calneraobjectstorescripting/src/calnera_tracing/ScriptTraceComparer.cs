/*
 * Compares traces for scripts by handing their underlying trace objects to TraceComparer and
 * returning the three resulting volumes as a flat array.
 */
using System.Linq;
using calnera.objectstore.commands.trace;
using calnera.objectstore.scripting.calnera_objects;
using TeltaTec.Scripting;

namespace calnera.objectstore.scripting.calnera_tracing
{
	[ScriptingTypeAttribute("calnera_tracing.TraceComparer")]
	class ScriptTraceComparer
	{
		[ScriptingIgnoreAttribute]
		public ScriptTraceComparer()
		{
		}

		[ScriptingNameAttribute("compare"), ScriptingDocAttribute(@"Returns a list of comparison values.

:param store: The object store containing both traces
:param trace1: The reference trace
:param trace2: The trace to be evaluated against the reference
:return: List of comparison values (volume trace1, volume trace2, volume of intersection)")]
		public static double[] Compare(PyStore store, ScriptTrace trace1, ScriptTrace trace2)
		{
			// The store supplies only the pixel size, and PixelSize.Default is used when it has no
			// image. Each trace's Object is cast with as, so an object that is not a TraceObject
			// is passed as null.
			TraceComparisonResult res = TraceComparer.CompareTraces(
				store.GetImage()?.PixelSize ?? ImageAbstraction.PixelSize.Default, 
				new[] { trace1.Object as TraceObject },
				new[] { trace2.Object as TraceObject });
			
			// The order is fixed: volume of the first input, volume of the second, then the
			// intersection.
			return new double[] { res.Volume1, res.Volume2, res.VolumeIntersection };
		}

		[ScriptingNameAttribute("compare_multiple"), ScriptingDocAttribute(@"Returns a list of comparison values.

:param store: The object store containing both traces
:param traces1: The reference traces
:param traces2: The traces to be evaluated against the reference
:return: List of comparison values (volume trace1, volume trace2, volume of intersection)")]
		public static double[] CompareMultiple(PyStore store, ScriptTrace[] traces1, ScriptTrace[] traces2)
		{
			// Both lists are passed whole, so one result covers all traces of each side. This
			// method does no pairing of traces.
			TraceComparisonResult res = TraceComparer.CompareTraces(
				store.GetImage()?.PixelSize ?? ImageAbstraction.PixelSize.Default,
				traces1.Select(trace => trace.Object as TraceObject).ToArray(),
				traces2.Select(trace => trace.Object as TraceObject).ToArray());
			
			return new double[] { res.Volume1, res.Volume2, res.VolumeIntersection };
		}
	}
}
