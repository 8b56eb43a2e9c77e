/*
 * Toolbar button that, when clicked, runs a browser action by its id against the experiment
 * adapter's viewer context and logs the run under "analysis_ui"; its label, tooltip and 16x16
 * image come from the contribution info.
 */
using System;
using System.Windows.Forms;

using ResourcesUI = calnera.analysisui.Properties.Resources;

namespace calnera.analysisui.controls
{
	/// <summary>
	/// Represents a tool bar button of a <see cref="DockableExperimentAdapter"/> that triggers an action using the <see cref="BrowserUI.ActionManager"/>.
	/// </summary>
	[System.ComponentModel.DesignerCategory("Generic")]
	internal class ActionToolStripButton : System.Windows.Forms.ToolStripButton
	{
		private analysis.ui.IExperimentAdapter m_experimentAdapter;
		private String m_actionId;

		public ActionToolStripButton(analysis.ui.IExperimentAdapter experimentAdapter, calnera.browser.UIContributionInfo action)
		{
			Text = action.label;
			Image = (action.image == null) ? null : action.image.GetImageScaled(16, 16);

			ToolTipText = action.tooltip;
			// When the action has no image, the button shows its text label instead, so it is
			// never drawn empty.
			DisplayStyle = (action.image == null) ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.Image;

			m_experimentAdapter = experimentAdapter;
			m_actionId = action.id;
		}
		protected override void OnClick(EventArgs e)
		{
			BrowserUI.ActionManager.runActionWithLogging(m_actionId, m_experimentAdapter.ExperimentViewerContext, null, "analysis_ui");
		}
	}
}
