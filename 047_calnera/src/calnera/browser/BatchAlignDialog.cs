/*
 * Builds a dialog where the user picks the frames and planes a batch alignment will cover, by
 * hosting a FramePlaneRangeEditor in a ControlDialogPart of the StatusDialog base. With plane
 * projection active, the editor's bounds are cut to the first plane and an info status explains
 * why. Each RangeModified from the editor becomes either an error or the default status on the
 * part.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using BrowserControls;
using BrowserControls.Dialogs;

namespace calnera.browser
{   
    class BatchAlignDialog : StatusDialog
    {
        /// <summary>
        /// Info status shown while the range is valid; it is only assigned when projection is
        /// active.
        /// </summary>
        protected Status DefaultStatus { get; set; }

        private System.ComponentModel.Container components;

        public BatchAlignDialog(FramePlaneRange maxRange,uint currentFrame, uint currentPlane,bool projectionActive)
        {
            try
            {
                InitializeComponent();

                StartPosition = FormStartPosition.CenterParent;
                FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;

                FramePlaneRange targetRange;

                // Projection leaves a single plane, so the editor's bounds keep every frame but
                // only the first plane.
                if (projectionActive)
                {
                    targetRange = new FramePlaneRange(maxRange.Frames.Start, maxRange.Frames.End,
                                                      maxRange.FirstPlane, maxRange.FirstPlane);
                }
                else
                    targetRange = maxRange;

                uint startPlane;

                if (projectionActive)
                {
                    DefaultStatus = Status.Info("Plane projection mode: just one projected plane is available.");
                    WorstStatus = DefaultStatus;

                    // The current plane may lie outside the one-plane bounds, so the editor starts
                    // at that plane instead.
                    startPlane = targetRange.FirstPlane;
                }
                else
                {
                    startPlane = currentPlane;
                }

                
                m_targetRangeEditor = new FramePlaneRangeEditor(targetRange, currentFrame, startPlane);
                // Subscribed after the editor is built, so RangeModified raised inside its
                // constructor does not reach rangeModified.
                m_targetRangeEditor.RangeModified += new EventHandler(rangeModified);

                ControlDialogPart editorPart = new ControlDialogPart(m_targetRangeEditor);
                m_targetEditorPart = editorPart;

                AddPart(editorPart);

                Text = "Batch Alignment";

                string panelHeader = "Specify the range to be processed.";

                ActivePanel.Header = panelHeader;

                // Set after InitializeComponent, so it replaces the designer's 442×316 size.
                ClientSize = new System.Drawing.Size(380, 280);
                CreatePartControls();
            }
            catch
            {
                // Releases controls built so far, because the caller gets no reference to dispose
                // when the constructor throws.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Holds the last values that parsed OK, even if the current text has errors.
        /// </summary>
        public FramePlaneRange TargetRange
        {
            get
            {
                return m_targetRangeEditor.TargetRange;
            }
        }

        /// <summary>
        /// Any Warning or FatalError shows the editor's latest message as an error; otherwise the
        /// part returns to DefaultStatus.
        /// </summary>
        protected void rangeModified(object sender, EventArgs args)
        {
            if (m_targetRangeEditor.ErrorType != EditorErrorType.OK)
            {
                m_targetEditorPart.UpdateStatus(Status.Error(m_targetRangeEditor.ErrorString));
            }
            else
            {
                m_targetEditorPart.UpdateStatus(DefaultStatus);
            }
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            //
            // BatchAlignDialog
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(442, 316);
            FinishButtonText = "&Start Alignment";
            Name = "BatchAlignDialog";
            ResumeLayout(false);
            PerformLayout();
        }
        FramePlaneRangeEditor m_targetRangeEditor;
        ControlDialogPart m_targetEditorPart;
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();

                }


            }
            base.Dispose(disposing);

        }
    }
}
