/*
 * A Windows Forms settings control for a segmentation operation that shows every output
 * visualization and adds a model-store entry to the context menu. The menu item is built once in
 * the constructor and reused each time the menu is filled. InitContextMenu adds it only when a
 * view model with an operation is present. Clicking it runs a logged action against the active
 * viewer context.
 */
using System;
using System.Windows.Forms;

using calnera.analysis.operations.dl;
using calnera.analysis.ui.wpf.deprecated;
using static calnera.analysisui.Resources.OperationPartResources;

using static calnera.BrowserUI;

namespace calnera.analysis.ui.dl
{
	internal class DLSegmentationOperationControl : PropertyOperationControl<DLSegmentationOperation>, IOutputSettingsControl, IContextMenuSettingsControl
	{
		public OutputVisualization OutputControlVisualization => OutputVisualization.All;
		public OutputVisualization OutputDialogVisualization => OutputVisualization.All;
		public string AdditionalInformationAboutOutputs => string.Empty;
		public DLSegmentationOperationControl()
		{
			m_openAIModelStore = new ToolStripMenuItem("Open calnera Cloud AI Model Store...", calnera_cloud_16, OpenAIModelStore_Clicked);
		}


		public void OnContextMenuOpening(bool settingsEditable)
		{ }

		public void InitContextMenu(ToolStripItemCollection menuItems)
		{
			if (m_viewModel?.Operation != null)
			{
				menuItems.Add(m_openAIModelStore);
				menuItems.Add(new ToolStripSeparator());
			}
		}

		private void OpenAIModelStore_Clicked(object sender, EventArgs e)
		{
			// A click that arrives with no view model or no operation does nothing.
			if (m_viewModel?.Operation == null)
				return;
			ActionManager.runActionWithLogging("analysisui.OpenDockerManager", ViewerManager.getActiveViewerContext(), null, "analysis_pipeline");
		}
		readonly ToolStripMenuItem m_openAIModelStore;
	}
}
