using System.ComponentModel;

using calnera.analysis;
using calnera.analysis.core;

using calnera.analysis.ui;
// using calnera.analysis.ui.controls; (no such namespace; nothing of it is used here)
// using calnera.analysis.ui.wpf.controls; (no such namespace; nothing of it is used here)

namespace calnera.analysis.ui.wpf.deprecated
{
	/// <summary>
	/// Declares the preview and tools interfaces on a class with no body of its own, so callers can
	/// test for them by type.
	/// </summary>
	[DesignerCategory("Generic")]
	public class PropertyOperationControl<OperationType> : BasicPropertyOperationControl<OperationType>, IPreviewSettingsControl, IPreviewViewModel, IToolsViewModel
	where OperationType : Operation
	{
	}
}
