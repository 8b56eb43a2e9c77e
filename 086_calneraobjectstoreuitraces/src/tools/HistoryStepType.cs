/*
 * Lists history step kinds: invalid, undo/redo and navigation, valued zero to two.
 */
namespace calnera.objectstoreui.traces.tools
{
	public enum HistoryStepType
	{
		Invalid = 0,
		UndoRedo,
		Navigation = 2,
	}
}
