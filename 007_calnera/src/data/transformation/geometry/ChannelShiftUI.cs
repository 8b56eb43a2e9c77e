/*
 * A panel of per-channel shift editors plus a cropping-mode list, kept in sync both ways with a
 * DataTransformationConfigurationProperties object. Edits in a part go straight to property slots
 * computed from the part's position, and then to the attached ChannelShiftTool through updateAxis
 * or setChannel. Changes to the properties or to the channel range rebuild the parts if their
 * count changed, then call Refresh. Refresh pulls values, limits and labels back into the parts
 * while m_isUpdating mutes the handlers. uncheckExcept clears every part but the clicked one,
 * Refresh checks the first part when none is checked, and the checked channel is passed to the
 * tool.
 */
using System;
using System.Windows.Forms;
using System.Linq;

using calnera.data.transformation.control.interaction;

namespace calnera.data.transformation.geometry
{
    public partial class ChannelShiftUI : UserControl
    {
        /// <summary>
        /// True while the control fills its own widgets, so the change handlers ignore the events
        /// this raises instead of writing values back to the properties.
        /// </summary>
        private bool m_isUpdating = false;

        private DataTransformationConfigurationProperties m_properties;

        private ChannelSubRangeSelectionControl m_channelSubRangeSelectionControl;

        /// <summary>
        /// One part per channel of the selected sub-range, ordered by position; the position, not
        /// the channel number, selects the property slots.
        /// </summary>
        private ChannelShiftUIPart[] m_channelControls;

        /// <summary>
        /// Returns the position of the first checked part, or -1 when there are no parts or none is
        /// checked.
        /// </summary>
        public int getSelectedChannelOffset()
        {
            if (m_channelControls == null || m_channelControls.Length == 0) return -1;

            for (int c = 0; c < m_channelControls.Length; c++)
            {
                if (m_channelControls[c].Checked) return c;
            }
            return -1;
        }

        /// <summary>
        /// Returns -1 for a part that is not in the current array.
        /// </summary>
        public int getChannelOffset(ChannelShiftUIPart control)
        {
            return Array.IndexOf(m_channelControls, control);
        }

        /// <summary>
        /// Order matters here: the sub-range control must exist before its handler and
        /// AvailableRange are set, and its range must be set before initializeChannelControls reads
        /// SubRangeCount. Refresh then fills the parts.
        /// </summary>
        public ChannelShiftUI(DataTransformationConfigurationProperties properties)
        {
            InitializeComponent();
            InitializeAdditionalComponents();

            m_properties = properties;
            m_properties.OnPropertiesChanged += handlePropertiesChanged;

            m_channelSubRangeSelectionControl.ChannelRangeChanged += handleChannelRangeChanged;
            m_channelSubRangeSelectionControl.AvailableRange = m_properties.Range == null ? null : m_properties.Range.Channels;

            initializeCroppingComboBox();

            initializeChannelControls();

            Refresh();
        }

        #region Custom UI Initialization
        /// <summary>
        /// Handle component depending initialization.
        /// </summary>
        private void InitializeAdditionalComponents()
        {
            m_channelSubRangeSelectionControl = new calnera.data.transformation.control.interaction.ChannelSubRangeSelectionControl();
            m_channelSubRangeSelectionControl.AutoSize = true;
            m_channelSubRangeSelectionControl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_channelSubRangeSelectionControl.Dock = DockStyle.Top;
            m_channelSubRangeSelectionControl.LabelWidth = 103;
            m_channelSubRangeSelectionControl.TabIndex = 0;
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// The properties may now carry a different range, so the selector is updated before the
        /// channel-range path rebuilds and refreshes the parts.
        /// </summary>
        private void handlePropertiesChanged(object sender, EventArgs args)
        {
            m_channelSubRangeSelectionControl.AvailableRange = m_properties.Range == null ? null : m_properties.Range.Channels;

            // set selected channel index
            handleChannelRangeChanged(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Parts are rebuilt only when the count differs. With the same count the existing parts
        /// stay, and Refresh reloads their values and labels in either case.
        /// </summary>
        private void handleChannelRangeChanged(object sender, EventArgs args)
        {
            int count0 = m_channelControls == null ? 0 : m_channelControls.Length;
            int count1 = m_channelSubRangeSelectionControl.SubRangeCount;

            if (count0 != count1)
            {
                initializeChannelControls();
            }

            Refresh();
        }

        private void croppingChanged(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            // The combo holds the converter's standard values, so the selected item is a
            // ShiftBoundaryHandling; it is stored in property 0, where ChannelShiftTool.update
            // reads it.
            ShiftBoundaryHandling boundaryHandling = (ShiftBoundaryHandling)m_croppingComboBox.SelectedItem;

            m_properties.setValue<ShiftBoundaryHandling>(0, boundaryHandling);
        }

        private void channelCheckChanged(object sender, EventArgs e)
        {
            if(m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            ChannelShiftUIPart control = (ChannelShiftUIPart)sender;
            int channel = getChannelOffset(control);

            // Clears every other part, so the clicked one is the only checked part and the tool
            // edits that channel.
            uncheckExcept(channel);

            if (m_properties.Tool != null)
            {
                channel = getChannelOffset(control);
                ((ChannelShiftTool)m_properties.Tool).setChannel(channel);
            }
        }

        private void channelShiftXAxisChanged(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            ChannelShiftUIPart control = (ChannelShiftUIPart)sender;

            int channel = getChannelOffset(control);
            // Property 0 is the cropping mode, followed by three slots per channel: X at 1 + 3c, Y
            // at 2 + 3c and planes at 3 + 3c. Channel 2's X shift is therefore index 7.
            int idx = 0 + 1 + 3 * channel;

            m_properties.setValue<Int32>(idx, control.XAxisShift);

            // Lets the tool switch away from a projection along X, in which this shift would not
            // be visible.
            if (m_properties.Tool != null)
            {
                ((ChannelShiftTool)m_properties.Tool).updateAxis(Axis.XAxis);
            }
        }

        private void channelShiftYAxisChanged(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            ChannelShiftUIPart control = (ChannelShiftUIPart)sender;

            int channel = getChannelOffset(control);
            int idx = 1 + 1 + 3 * channel;

            m_properties.setValue<Int32>(idx, control.YAxisShift);

            if (m_properties.Tool != null)
            {
                ((ChannelShiftTool)m_properties.Tool).updateAxis(Axis.YAxis);
            }
        }

        private void channelShiftPlanesChanged(object sender, EventArgs e)
        {
            if (m_isUpdating || !m_properties.PropertiesAvailable)
            {
                return;
            }

            ChannelShiftUIPart control = (ChannelShiftUIPart)sender;

            int channel = getChannelOffset(control);
            int idx = 2 + 1 + 3 * channel;

            m_properties.setValue<Int32>(idx, control.PlanesShift);

            if (m_properties.Tool != null)
            {
                ((ChannelShiftTool)m_properties.Tool).updateAxis(Axis.ZAxis);
            }
        }
        #endregion

        #region Initialization
        private void initializeCroppingComboBox()
        {
            m_isUpdating = true;

            ShiftBoundaryHandlingEnumConverter converter = new ShiftBoundaryHandlingEnumConverter();  

            foreach (object value in converter.GetStandardValues())
            {
                m_croppingComboBox.Items.Add(value);
            }

            m_isUpdating = false;
        }

        private void initializeChannelControls()
        {
            // Keeps the first min(old, new) parts, disposes the rest, and creates new parts
            // labeled from one past the kept count. Going from 3 to 5 keeps three parts and adds
            // "Channel 4" and "Channel 5"; going from 5 to 2 disposes three.
            int count = m_channelSubRangeSelectionControl.SubRangeCount;

            ChannelShiftUIPart[] channelControls = new ChannelShiftUIPart[count];

            int imin = 0;
            if (m_channelControls != null)
            {
                imin = Math.Min(m_channelControls.Length, count);
                for (int i = 0; i < imin; i++) channelControls[i] = m_channelControls[i];
                for (int i = imin; i < m_channelControls.Length; i++) m_channelControls[i].Dispose();
            }
            for (int i = imin, j = imin + 1; i < count; i++, j++)
            {
                channelControls[i] = new ChannelShiftUIPart();

                channelControls[i].setLabel(String.Format("Channel {0}", j));

                channelControls[i].Dock = DockStyle.Top;
                channelControls[i].TabIndex = i + 1;
            }

            // With DockStyle.Top the last control added docks topmost. Adding the parts in reverse
            // and the sub-range selector last therefore shows the selector first and the channels
            // in ascending order.
            m_channelControlsPanel.Controls.Clear();
            for (int c = count - 1; c >= 0; c--)
            {
                m_channelControlsPanel.Controls.Add(channelControls[c]);
            }
            m_channelControlsPanel.Controls.Add(m_channelSubRangeSelectionControl);

            m_channelControls = channelControls;

            // Handlers are wired only when the range has an image. Removing each handler before
            // adding it keeps reused parts from being subscribed twice.
            int i1 = 0;
            if (m_properties.Range != null && m_properties.Range.Image != null)
            { 
                foreach (int c in m_channelSubRangeSelectionControl.SubRange)
                {
                    ChannelShiftUIPart channelControl = m_channelControls[i1];

                    channelControl.ChannelCheckChanged -= channelCheckChanged;
                    channelControl.ChannelCheckChanged += channelCheckChanged;
                    channelControl.ShiftXAxisChanged -= channelShiftXAxisChanged;
                    channelControl.ShiftXAxisChanged += channelShiftXAxisChanged;
                    channelControl.ShiftYAxisChanged -= channelShiftYAxisChanged;
                    channelControl.ShiftYAxisChanged += channelShiftYAxisChanged;
                    channelControl.ShiftPlanesChanged -= channelShiftPlanesChanged;
                    channelControl.ShiftPlanesChanged += channelShiftPlanesChanged;

                    i1++;
                }
            }
        }
        #endregion

        public void uncheckExcept(int channel)
        {
            for (int c = 0; c < m_channelControls.Length; c++)
            {
                if (c != channel)
                {
                    m_channelControls[c].Checked = false;
                }
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            // Without properties or a range nothing is loaded, and the default selection below is
            // skipped.
            if (!m_properties.PropertiesAvailable || !m_properties.RangeAvailable)
            {
                return;
            }

            // Mutes the handlers while the spin values, labels and check state are set below.
            m_isUpdating = true;

            m_croppingComboBox.SelectedItem = m_properties.getValue<ShiftBoundaryHandling>(0);

            // Shift limits are plus and minus the full image size on each axis, or the range's
            // size when there is no image; a 512-pixel-wide image allows X shifts from -512 to
            // 512.
            int channelCountInAvailableRange = m_channelSubRangeSelectionControl.SubRangeCount;
            int sizeX = m_properties.Range.Bounds.Width;
            int sizeY = m_properties.Range.Bounds.Height;
            int sizeZ = m_properties.Range.Planes.Count;
            if(m_properties.Range.Image != null)
            {
                sizeX = m_properties.Range.Image.Bounds.SizeX;
                sizeY = m_properties.Range.Image.Bounds.SizeY;
                sizeZ = m_properties.Range.Image.Bounds.SizeZ;
            }
            int[] channels = m_channelSubRangeSelectionControl.SubRange;

            for (int c = 0; c < channelCountInAvailableRange; c++)
            {
                // Property slots use the part's position c, while the label uses the actual
                // channel number channels[c].
                int idx = 0 + 1 + 3 * c;

                ChannelShiftUIPart channelDescriptor = m_channelControls[c];
                channelDescriptor.setXAxisRange(-sizeX, sizeX, m_properties.getValue<Int32>(idx));
                channelDescriptor.setYAxisRange(-sizeY, sizeY, m_properties.getValue<Int32>(idx + 1));
                channelDescriptor.setPlaneRange(-sizeZ, sizeZ, m_properties.getValue<Int32>(idx + 2));

                if (m_properties.Range.Image != null)
                {
                    string label = m_properties.Range.Image.GetChannelSettings(channels[c]).Name;
                    if (string.IsNullOrWhiteSpace(label))
                    {
                        // An unnamed channel is labeled by its 1-based channel number, so channel
                        // 0 becomes "Channel #1".
                        label = String.Format("Channel #{0}", channels[c] + 1);
                    }
                    channelDescriptor.setLabel(label);
                }
            }

            // When nothing is checked, the first part is selected. Checking it here happens under
            // m_isUpdating, so the handler does not fire and the tool is told directly below.
            int selectedChannel = getSelectedChannelOffset();
            if (selectedChannel < 0)
            {
                selectedChannel = 0;
                m_channelControls[0].Checked = true;
            }

            if (m_properties.Tool != null)
            {
                ((ChannelShiftTool)m_properties.Tool).setChannel(selectedChannel);
            }

            m_isUpdating = false;
        }
    }
}
