/*
 * Menu item for one pipeline operation, labelled with its name; clicking it undoes back to that
 * operation or runs forward up to it, measured from the active operation index.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysisui.controls
{
	/// <summary>
	/// Represents a item for a undo/redo menu showing n past/future pipeline operations.
	/// </summary>
	[System.ComponentModel.DesignerCategory("Generic")]
	internal class UndoRedoToolStripItem : ToolStripMenuItem
	{
		private analysis.ui.Experiment m_experiment;
		private int m_index;
		private bool m_undo;
		public UndoRedoToolStripItem(analysis.ui.Experiment experiment, int operationIndex, bool undo)
		{
			Text = experiment.Pipeline[operationIndex].Name;
			m_experiment = experiment;
			m_index = operationIndex;
			m_undo = undo;
		}
		protected override void OnClick(EventArgs e)
		{
			int activeOperationIndex = m_experiment.Pipeline.ActiveOperationIndex;

			if (m_undo)
			{
				// Example: with active index 5 and item index 3, two operations are undone.
				int undoCount = activeOperationIndex - m_index;
				m_experiment.PipelineRunner.UndoN(undoCount);
			}
			else
			{
				// The run includes the item's own operation: with active index 3 and item index 5,
				// three operations run, and the count is never negative.
				int runOperationCount = Math.Max(m_index - activeOperationIndex + 1, 0);
				m_experiment.PipelineRunner.RunAsync(runOperationCount);
			}
		}
	}
}
