/*
 * Adds context-menu support to the basic control by forwarding both IContextMenuSettingsControl
 * calls to the view model. The view model must implement IContextMenuViewModel, or the cast yields
 * null and the call throws.
 */
using System.Windows.Forms;
using System.ComponentModel;

using calnera.analysis.core;

namespace calnera.analysis.ui.wpf.deprecated
{
	[DesignerCategory("Generic")]
	public class ToolContextMenuPropertyOperationControl<OperationType> : BasicPropertyOperationControl<OperationType>, IContextMenuSettingsControl, IToolsViewModel
	where OperationType : Operation
	{
		void IContextMenuSettingsControl.InitContextMenu(ToolStripItemCollection menuItems)
		{
			(m_viewModel as IContextMenuViewModel).InitContextMenu(menuItems);
		}
		void IContextMenuSettingsControl.OnContextMenuOpening(bool settingsEditable)
		{
			(m_viewModel as IContextMenuViewModel).OnContextMenuOpening(settingsEditable);
		}
	}
}
