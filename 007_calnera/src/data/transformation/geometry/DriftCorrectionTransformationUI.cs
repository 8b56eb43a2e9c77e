using System;
using System.Windows.Forms;

using calnera.data.transformation.control.interaction;

namespace calnera.data.transformation.geometry
{
    /// <summary>
    /// Settings of the drift correction: the track the frames are aligned to (the image set's
    /// single-section tracks), the cropping of the shifted frames and the axes that are corrected.
    /// The property order is the descriptor's (TRACK, BOUNDARYHANDLING, CORRECTX/Y/Z).
    /// </summary>
    public class DriftCorrectionTransformationUI : UserControl
    {
        private bool m_isUpdating = false;

        private readonly DataTransformationConfigurationProperties m_properties;

        private readonly ComboBox m_trackComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        private readonly ComboBox m_croppingComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        private readonly CheckBox m_correctXCheckBox = new CheckBox { Text = "Correct x-shifts", Dock = DockStyle.Top };
        private readonly CheckBox m_correctYCheckBox = new CheckBox { Text = "Correct y-shifts", Dock = DockStyle.Top };
        private readonly CheckBox m_correctZCheckBox = new CheckBox { Text = "Correct plane-shifts", Dock = DockStyle.Top };

        public DriftCorrectionTransformationUI(DataTransformationConfigurationProperties properties)
        {
            m_properties = properties;

            SuspendLayout();
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Dock = DockStyle.Top;
            // Dock-Top controls added later stand above earlier ones.
            Controls.Add(m_correctZCheckBox);
            Controls.Add(m_correctYCheckBox);
            Controls.Add(m_correctXCheckBox);
            Controls.Add(m_croppingComboBox);
            Controls.Add(new Label { Text = "Cropping", Dock = DockStyle.Top, AutoSize = true });
            Controls.Add(m_trackComboBox);
            Controls.Add(new Label { Text = "Track", Dock = DockStyle.Top, AutoSize = true });
            ResumeLayout(false);

            foreach (object value in new ShiftBoundaryHandlingEnumConverter().GetStandardValues())
            {
                m_croppingComboBox.Items.Add(value);
            }

            m_trackComboBox.SelectedIndexChanged += trackChanged;
            m_croppingComboBox.SelectedIndexChanged += croppingChanged;
            m_correctXCheckBox.CheckedChanged += (sender, e) => correctionChanged(DriftCorrectionTransformationDescriptor.CORRECTX, m_correctXCheckBox.Checked);
            m_correctYCheckBox.CheckedChanged += (sender, e) => correctionChanged(DriftCorrectionTransformationDescriptor.CORRECTY, m_correctYCheckBox.Checked);
            m_correctZCheckBox.CheckedChanged += (sender, e) => correctionChanged(DriftCorrectionTransformationDescriptor.CORRECTZ, m_correctZCheckBox.Checked);

            m_properties.OnPropertiesChanged += (sender, e) => Refresh();

            Refresh();
        }

        /// <summary>Reloads the tracks of the image set and shows the values of the properties.</summary>
        public override void Refresh()
        {
            m_isUpdating = true;
            try
            {
                m_trackComboBox.Items.Clear();
                if (m_properties.Range != null && m_properties.Range.Document != null && m_properties.Range.Image != null)
                {
                    using (var trackProvider = new TrackProvider(m_properties.Range.Document, m_properties.Range.UseAnalysis))
                    {
                        m_trackComboBox.Items.AddRange(trackProvider.GetTrackItems(m_properties.Range.Image));
                    }
                }

                bool available = m_properties.PropertiesAvailable;
                Enabled = available;
                if (available)
                {
                    long trackId = m_properties.getValue<long>(DriftCorrectionTransformationDescriptor.TRACK);
                    foreach (TrackItem item in m_trackComboBox.Items)
                    {
                        if (item.Id == trackId)
                        {
                            m_trackComboBox.SelectedItem = item;
                        }
                    }
                    m_croppingComboBox.SelectedItem = m_properties.getValue<ShiftBoundaryHandling>(DriftCorrectionTransformationDescriptor.BOUNDARYHANDLING);
                    m_correctXCheckBox.Checked = m_properties.getValue<bool>(DriftCorrectionTransformationDescriptor.CORRECTX);
                    m_correctYCheckBox.Checked = m_properties.getValue<bool>(DriftCorrectionTransformationDescriptor.CORRECTY);
                    m_correctZCheckBox.Checked = m_properties.getValue<bool>(DriftCorrectionTransformationDescriptor.CORRECTZ);
                }
            }
            finally
            {
                m_isUpdating = false;
            }
            base.Refresh();
        }

        private void trackChanged(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable || !(m_trackComboBox.SelectedItem is TrackItem item))
            {
                return;
            }
            m_properties.setValue<long>(DriftCorrectionTransformationDescriptor.TRACK, item.Id);
            m_properties.Tool?.update();
        }

        private void croppingChanged(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable || m_croppingComboBox.SelectedItem == null)
            {
                return;
            }
            m_properties.setValue<ShiftBoundaryHandling>(DriftCorrectionTransformationDescriptor.BOUNDARYHANDLING, (ShiftBoundaryHandling)m_croppingComboBox.SelectedItem);
        }

        private void correctionChanged(int propertyIndex, bool value)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }
            m_properties.setValue<bool>(propertyIndex, value);
            m_properties.Tool?.update();
        }
    }
}
