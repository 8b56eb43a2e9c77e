using System;

using System.Drawing;
using System.Windows.Forms;

using calnera.analysisui.commands;
using calnera.analysis.core;
using calnera.analysis.ui;

namespace calnera.analysisui.wpf
{
	internal class AddOperationToPipelinePanel
	{
		/// <summary>
		/// Shows the add-operation popup beside the adapter's control and adds the chosen operation
		/// to whatever experiment is current at the time of choosing.
		/// </summary>
		internal static void ShowPanel( IExperimentAdapter experimentAdapter)
		{
			// use the adapters control as parent for the popup panel
			Control parent = experimentAdapter as Control;
			// Nothing is shown when the adapter is not a WinForms control, since the popup needs
			// its screen bounds.
			if (parent == null)
				return;

			// calc position and size of the popup
			Rectangle rect = parent.Bounds;
			// The popup starts one pixel left of the control's right edge, at its top, and is at
			// least 200 pixels tall; a 120-pixel control gives a 200-pixel popup.
			rect.Location = parent.PointToScreen(new Point(rect.Width - 1, 0));
			rect.Height = Math.Max(200, rect.Height);

			OperationCategory lastOperationCategory = experimentAdapter.GetLastExecutedCategory();

			string[] pipelineSingleInstances = experimentAdapter.GetPipelineSingleInstanceOpIds();

            ShowPopupAction.Run(rect, descr =>
            {
				// get current experiment
				var experiment = experimentAdapter.Experiment;
				if (experiment == null)
					return;

				// no operation descriptor => cancel
				if (descr == null)
					return;

				// update wait cursor
				parent.Cursor = Cursors.WaitCursor;
				// add the operation
				AnalysisCommands.AddOperation(experiment, descr);
				// reset cursor
				parent.Cursor = Cursors.Default;
            } ,lastOperationCategory , pipelineSingleInstances);
		}
	}
}
