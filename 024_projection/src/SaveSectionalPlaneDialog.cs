/*
 * A sectional-plane save dialog. It builds its parts in this order: an Input separator, a choice
 * of a single plane or the whole rotated image set, the range slider, an Output separator, then
 * the save options. The controls are created only after every part is added. An extra button ends
 * the dialog with Retry so the caller can open a data transformation instead.
 */
using System;
using System.Drawing;

using BrowserControls;
using BrowserControls.Dialogs;
using System.Windows.Forms;

namespace projection
{
    /// <summary>
    /// This dialog specifies how and where to save the results of a section.
    /// It shows a slider control to select the planes to be projected and parts
    /// for specifying the save options.
    /// </summary>
    internal class SaveSectionalPlaneDialog : SaveProjectionDialog
    {
        private RadioGroupDialogPart m_amountParts;

        /// <summary>
        /// Uses the protected base constructor, which adds no parts, so the layout order is set
        /// only here.
        /// </summary>
        public SaveSectionalPlaneDialog()
        {
            SeparatorDialogPart part1 = new SeparatorDialogPart();
            part1.Name = "Input";
            AddPart(part1);
            AddAmountParts();
            AddRangeParts(true);
            SeparatorDialogPart part2 = new SeparatorDialogPart();
            part2.Name = "Output";
            AddPart(part2);
            AddDialogParts(false);

            ActivePanel.Header = "Specify the range and destination for the sectional plane.";
            FinishButtonText = "OK";
            CreatePartControls();

            // Added after CreatePartControls, straight into the button panel rather than as a
            // dialog part.
            AddOpenInDataTransformationGalleryButton();

            SizeF size = new SizeF(6, 13);
            Size ssize = new Size(600, 380);
            ClientSize = ApplyAutoScaleDimensions(ssize, size);
        }

        public bool ExportStack
        {
            // Index 1 is the "Complete Image Set rotated" choice and index 0 is the single plane.
            get { return m_amountParts.SelectedIndex == 1; }
            set
            {
                int index = value ? 1 : 0;
                m_amountParts.SelectedIndex = index;
            }
        }

        public void AddAmountParts()
        {
            string[] texts =
            {
                "Single Plane using Sectional Plane",
                "Complete Image Set rotated according to Sectional Plane",
            };
            m_amountParts = new RadioGroupDialogPart(texts);
            m_amountParts.Name = "Planes:";
            m_amountParts.FlowBreak = true;
            m_amountParts.SelectedIndex = 0;
            AddPart(m_amountParts);
        }

        public void AddOpenInDataTransformationGalleryButton()
        {
            var button = new Button();
            button.Text = "Open as Data Transformation";
            button.Dock = DockStyle.Left;
            button.AutoSize = true;
            button.Click += OnOpenInDataTransformationGalleryClick;
            ButtonPanel.Controls.Add(button);
        }

        private void OnOpenInDataTransformationGalleryClick(object sender, EventArgs args)
        {
            // Retry lets the caller tell this button apart from OK and Cancel. Close then ends the
            // dialog with that result.
            DialogResult = DialogResult.Retry;
            Close();
        }
    }
}
