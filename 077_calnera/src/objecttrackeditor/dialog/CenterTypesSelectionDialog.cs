using System;
using calnera.objectstore;
using BrowserControls.Dialogs;

namespace calnera.objecttrackeditor.dialog
{
    /// <summary>
    /// Asks for the center type (and intensity channel) the selected tracks' centers are
    /// calculated with; read CenterType and CenterChannel after an OK result.
    /// </summary>
    internal class CenterTypesSelectionDialog : StatusDialog
    {
        private readonly ComboBoxDialogPart m_centerTypePart;

        public CenterTypesSelectionDialog(int channelCount)
        {
            Text = "Change Track Center Type";
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;

            m_centerTypePart = new ComboBoxDialogPart();
            m_centerTypePart.Label.Text = "Center type";
            m_centerTypePart.ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // The same entries as the track editor's unify dialog: bounding box, geometry, then
            // one intensity entry per channel.
            m_centerTypePart.ComboBox.Items.Add("Center of Bounding Box");
            m_centerTypePart.ComboBox.Items.Add("Center of Geometry (recommended)");
            for (int i = 0; i < channelCount; i++)
            {
                m_centerTypePart.ComboBox.Items.Add($"Center of Mass (Intensity) #{i + 1}");
            }
            m_centerTypePart.ComboBox.SelectedIndex = 1;

            AddPart(m_centerTypePart);
            CreatePartControls();

            InfoHeader = "Change center type";
            InfoMessage = "The spot positions of the selected tracks are recalculated with the chosen center type.";

            FinishButtonText = "OK";
            CancelButtonText = "Cancel";
            CancelButton = ButtonPanel.CancelButton;
            AcceptButton = ButtonPanel.FinishButton;
            AcceptButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        }

        public TrackCenterType CenterType
        {
            get
            {
                switch (m_centerTypePart.ComboBox.SelectedIndex)
                {
                    case 0: return TrackCenterType.CenterOfBoundingBox;
                    case 1: return TrackCenterType.CenterOfGeometry;
                    default: return TrackCenterType.CenterOfIntensity;
                }
            }
        }

        /// <summary>The intensity channel; 0 for the other center types.</summary>
        public int CenterChannel => Math.Max(0, m_centerTypePart.ComboBox.SelectedIndex - 2);
    }
}
