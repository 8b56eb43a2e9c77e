/*
 * A warning dialog for tracks found with different center types that offers a drop-down of center
 * types and exposes the choice. The constructor fills the list with two fixed entries, then one
 * center-of-mass entry per channel, and preselects the geometry entry. It adds the part before
 * creating the part controls, then sets the texts and buttons. CenterType and CenterChannel both
 * decode the selected index: 0 and 1 map to fixed types, and any higher index means intensity on
 * channel index minus two.
 */
using System;
using calnera.objectstore;
using BrowserControls;
using BrowserControls.Dialogs;

namespace calnera.objecttrackeditor.dialog
{
    public class WarnMultipleCenterTypesDialog : StatusDialog
    {
        /// <summary>
        /// CenterType and CenterChannel depend on this part's item order: bounding box, geometry,
        /// then one entry per channel.
        /// </summary>
        private ComboBoxDialogPart m_centerTypePart;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Creates no combo box part, so CenterType and CenterChannel need an instance built by the
        /// public constructor.
        /// </summary>
        protected WarnMultipleCenterTypesDialog()
        {
        }

        public WarnMultipleCenterTypesDialog(int channelCount)
        {
            InitializeComponent();

            m_centerTypePart = new ComboBoxDialogPart();
            m_centerTypePart.Label.Text = "Center type";

            m_centerTypePart.ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            m_centerTypePart.ComboBox.Items.Add("Center of Bounding Box");
            m_centerTypePart.ComboBox.Items.Add("Center of Geometry (recommended)");
            // With a channelCount of zero or less, no intensity entries are added and only the two
            // fixed choices remain.
            for (int i = 0; i < channelCount; i++)
            {
                m_centerTypePart.ComboBox.Items.Add($"Center of Mass (Intensity) #{i + 1}");
            }

            m_centerTypePart.ComboBox.SelectedIndex = 1;

            AddPart(m_centerTypePart);

            CreatePartControls();

            // Configure dialog
            InfoHeader = "Multiple center types detected";

            InfoMessage = "Tracks with different center types have been detected. " +
                "Connecting tracks with different center types requires adjusting their center types. \n" +
                "Do you want to unify the center type of the currently visible tracks?";

            // Adjust Info panel height.
            InfoPanel.Height += 20;

            // Change Finish button text and action.
            FinishButtonText = "Unify tracks";

            CancelButtonText = "Cancel";
            CancelButton = ButtonPanel.CancelButton;

            AcceptButton = ButtonPanel.FinishButton;
            // Because OK is set here, closing through the "Unify tracks" button makes a modal
            // ShowDialog return DialogResult.OK.
            AcceptButton.DialogResult = System.Windows.Forms.DialogResult.OK;

            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Returns selected center type.
        /// </summary>
        public TrackCenterType CenterType
        {
            get
            {
                switch (m_centerTypePart.ComboBox.SelectedIndex)
                {
                    case 0: return TrackCenterType.CenterOfBoundingBox;
                    case 1: return TrackCenterType.CenterOfGeometry;
                    // Every index from 2 upward lands here, as does -1 when nothing is selected.
                    default: return TrackCenterType.CenterOfIntensity;
                }
            }
        }

        /// <summary>
        /// Returns the selected channel.
        /// </summary>
        public int CenterChannel
        {
            // For example, index 4 gives channel 2, which is the entry shown as #3. Indexes 0 and
            // 1 give 0, so this value matters only when CenterType is intensity.
            get { return Math.Max(0, m_centerTypePart.ComboBox.SelectedIndex - 2); }
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WarnMultipleCenterTypesDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(459, 190);
            this.FinishButtonText = "OK";
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MessageStyle = InfoPanelMessageStyle.FillOut;
            this.Name = "WarnMultipleCenterTypesDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Unify Track Center Types";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
