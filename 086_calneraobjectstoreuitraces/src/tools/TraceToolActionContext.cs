/*
 * Declares what a trace tool action calls on its host: set, clear or find selected trace points,
 * confirm an edit with a new selection, and refresh the display.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.edit.trace;
using calnera.shareui.tools.actions;

namespace calnera.objectstoreui.traces.tools
{
	public interface TraceToolActionContext : IActionContext, IAdaptable
	{
		void SetSelection(params TracePointReference[] points);
		void RemoveSelection();
		TracePointReference FindPointNextTo(double x, double y, double z);

		void ConfirmEdit(IActionToken actionToken, params TracePointReference[] newSelection);
		void UpdateVisualization(params TracePointReference[] points);
		void UpdateVisualization(TraceEditSupport editSupport);
	}
}
