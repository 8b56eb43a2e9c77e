/*
 * Engine style rule that applies its style only to trace objects whose trace equals the trace
 * referenced by some selection point's edit support, and to nothing while the selection is null.
 */
using calnera.objectstore;
using calnera.objectstore.edit.trace;
using calnera.objectstore.styles;
using System.Linq;

namespace calnera.objectstoreui.traces.tools.vieweradapter
{
	public class TraceToolStyleRule : BasicEngineRule
	{
		public TraceToolStyleRule(ObjectStyle style) : base(style) { }

		public TracePointReference[] SelectionPoints { get; set; }

		protected override bool Applies(RuleContext context, StorageObject obj)
		{
			if (SelectionPoints == null)
				return false;

			if (obj is TraceObject trace && SelectionPoints.Any(p => p.EditSupport.Trace.Trace == trace?.Layout?.Trace))
				return true;
			return false;
		}
	}
}
