/*
 * Lets the user edit the X and Y offset of an image set through two numeric fields, which start at
 * the image's current 2D left and top. Before the dialog is shown, it queries the document's two
 * object stores for objects in the image's scope. If any are found, it shows a warning that they
 * will not be moved and enlarges the dialog to fit that message. Callers read the chosen values
 * from OffsetX and OffsetY.
 */
using System.ComponentModel;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using BrowserControls;
using BrowserControls.Dialogs;
using System;
using System.Linq;
using System.Windows.Forms;
using Message = System.Windows.Forms.Message;

namespace calnera.infoview
{
    [DesignerCategory("Generic")]
    public class EditPlaneOffsetDialog : StatusDialog
    {
        private readonly NumericUpDownDialogPart m_xPart;
        private readonly NumericUpDownDialogPart m_yPart;

        public EditPlaneOffsetDialog(Document document, IImage5D image)
        {
            var imageBounds = image.Bounds.Bounds2D;

            m_xPart = new NumericUpDownDialogPart {Name = "X Offset:"};
            // The range is at least ±1,000,000 and widens to include the current offset. It is set
            // before Value so that the value never falls outside it. For example, Left = 2,500,000
            // gives a range of −1,000,000 to 2,500,000.
            m_xPart.NumericUpDown.Minimum = Math.Min(-1000000, imageBounds.Left);
            m_xPart.NumericUpDown.Maximum = Math.Max(1000000, imageBounds.Left);
            m_xPart.Value = imageBounds.Left;

            m_yPart = new NumericUpDownDialogPart {Name = "Y Offset:"};
            m_yPart.NumericUpDown.Minimum = Math.Min(-1000000, imageBounds.Top);
            m_yPart.NumericUpDown.Maximum = Math.Max(1000000, imageBounds.Top);
            m_yPart.Value = imageBounds.Top;

            AddPart(m_xPart);
            AddPart(m_yPart);

            CreatePartControls();

            Text = "Edit Image Set Offset";
            FinishButtonText = "OK";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            AcceptButton = ButtonPanel.FinishButton;

            // The second store is queried only when the first has no objects for the image.
            if (HasObjects(document, image, true) || HasObjects(document, image, false))
            {
                InfoPanel.Visible = true;
                InfoPanel.Height = 36;
                InfoMessage = "Existing objects will not be moved.";
                MessageStyle = InfoPanelMessageStyle.Warning;
                // The base sizes are in 6×13 font units and are scaled to the current font. The
                // warning layout is taller to make room for the visible info panel.
                ClientSize = ApplyAutoScaleDimensions(new System.Drawing.Size(252, 156), new System.Drawing.SizeF(6f, 13f));
            }
            else
            {
                InfoPanel.Visible = false;
                ClientSize = ApplyAutoScaleDimensions(new System.Drawing.Size(230, 120), new System.Drawing.SizeF(6f, 13f));
            }
        }

        public int OffsetX => m_xPart.IntValue;
        public int OffsetY => m_yPart.IntValue;

        /// <summary>
        /// Help requests are consumed without showing any help.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            hevent.Handled = true;
        }

        /// <summary>
        /// Returns false when the document, image or requested store factory is missing. Otherwise
        /// it resolves the image's scope and reports whether that scope holds any object IDs,
        /// disposing the command object afterward.
        /// </summary>
        private bool HasObjects(Document document, IImage5D image, bool useAnalysisStore)
        {
            if (document == null || image == null) return false;
            var objectStoreFactory = document.GetObjectStoreFactory(useAnalysisStore);
            if (objectStoreFactory == null) return false;
            using (var commands = objectStoreFactory.CreateCommands())
            {
                var scopeID = commands.GetScopeID(image);
                return commands.GetObjectIdsForScopeId(scopeID).Any();
            }
        }
    }
}
