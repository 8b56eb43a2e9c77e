/*
 * Menu item for one pipeline descriptor that is shown checked on request; clicking it closes the
 * current experiment and then opens that pipeline.
 */
using System;
using System.Windows.Forms;

using ResourcesUI = calnera.analysisui.Properties.Resources;

namespace calnera.analysisui.controls
{
	/// <summary>
	/// Represents a item for a pipeline menu displaying pipeline names.
	/// </summary>
	[System.ComponentModel.DesignerCategory("Generic")]
	internal class PipelineDescriptorMenuItem : ToolStripMenuItem
	{
		private analysis.ui.IExperimentAdapter m_experimentAdapter;
		private documents.PipelineDescriptor m_pipelineDescriptor;
		public PipelineDescriptorMenuItem(analysis.ui.IExperimentAdapter experimentAdapter, documents.PipelineDescriptor pipelineDescriptor, bool isChecked)
		{
			Text = pipelineDescriptor.Name;
			Checked = isChecked;

			m_experimentAdapter = experimentAdapter;
			m_pipelineDescriptor = pipelineDescriptor;
		}
		protected override void OnClick(EventArgs e)
		{
			// The pipeline opens only when CloseExperiment returns true, so if closing is refused
			// the current experiment stays open.
			if (m_experimentAdapter.CloseExperiment())
			{
				m_experimentAdapter.OpenPipeline(m_pipelineDescriptor);
			}
		}
	}
}
