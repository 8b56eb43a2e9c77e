/*
 * Menu action under Data/Transform that opens the bleach correction dialog. It requires a document
 * with a scope, an unlocked command stack and at least two time points. It builds a
 * BleachCorrectionModel from the document and scope and shows the dialog on it. If the dialog ends
 * with OK and the model holds settings, it executes a BleachCorrectionCommand built from those
 * settings.
 */
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.datatransformation.bleachcorrection;
using calnera.browser.commands;
using calnera.datatransformationui.bleachcorrection;
using System;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using static calnera.BrowserUI;

namespace calnera.data.transformation.action
{
    internal class ShowBleachCorrectionAction : UIContributionInfo
    {
		public ShowBleachCorrectionAction() : base()
		{
			id = "DataTransformationUI.ShowBleachCorrection";
			label = "Bleach Correction...";
			menubarPath = "Data/Transform";
		}
        
		public override void Run(ViewerContext viewerContext, object userData) 
		{
			if (viewerContext == null || !viewerContext.hasDocument() || viewerContext.getStackViewModel() == null || viewerContext.getStackViewModel().getScope() == null)
			{
				System.Windows.Forms.MessageBox.Show("Current image set is missing!", "Error",
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return;
			}

			if (viewerContext.getDocument().getCommandStack().isLocked())
			{
				System.Windows.Forms.MessageBox.Show("The document is currently being modified. Please wait for the modification to be completed before opening the Bleach Correction.", "Error",
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return;
			}

            Document document = viewerContext.getDocument();
            IImage5D scope = viewerContext.getStackViewModel().getScope();

            // A scope with a single time point, SizeT of 1, is rejected.
            if (scope.Bounds.SizeT < 2)
            {
				System.Windows.Forms.MessageBox.Show("Bleach Corrections requires an image set with at least 2 time points", "Error",
					System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return;
            }
            
            // The dialog edits this model, and its Settings are read after the dialog closes.
            BleachCorrectionModel model = new BleachCorrectionModel(document, scope);

			try
			{
				using (BleachCorrectionDialog dlg = new BleachCorrectionDialog(model))
				{
                    // Any result other than OK returns without executing a command.
                    if (WindowManager.showDialog(dlg) != DialogResult.OK)
                    {
                        return;
                    }
				}

                // Null settings after OK mean nothing is executed.
                if (model.Settings != null)
                {
                    Browser.ExecuteCommand(new BleachCorrectionCommand(model.Settings));
                }
            }
            catch (Exception e)
            {
                // On failure the model's preview document is released before logging; the
                // exception is not rethrown.
                model.ReleasePreviewDocument();
				Microsoft.Extensions.Logging.Log4NetCompatibility.Error(LogManager.GetLogger(GetType()), "Bleach Correction Failed", e);
			}
        }
    }
}
