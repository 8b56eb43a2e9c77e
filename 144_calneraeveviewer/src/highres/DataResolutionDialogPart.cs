/*
 * Shows a labelled slider that picks one HighResDataSize entry, with a three-line text giving its
 * zoom, resolution and memory. SetItems loads the entries and resets the slider, SetLimit colours
 * the track bands from two memory limits, and SelectItem moves the thumb to a size that fits.
 * Dragging raises ValueChanging, which updates m_selectedItem. Every path that changes the
 * selection ends in UpdateText. The constructor calls SetItems with an empty array, so the slider
 * and text start in a defined state.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BrowserControls.Dialogs;


namespace calnera.eveviewer.highres
{
    internal class DataResolutionDialogPart : LabelDialogPart
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DataResolutionDialogPart()
        {
            m_slider = new DataResolutionSlider();
            m_slider.Anchor = AnchorStyles.Right | AnchorStyles.Left;
            m_slider.Type = BrowserControls.SliderControl.SliderType.Single;
            m_slider.Height = 20;
            m_slider.LeftValue = 0;

            m_text = new Label();
            m_text.Anchor = AnchorStyles.Left;
            m_text.AutoSize = true;
            m_text.Margin += new Padding(15, 5, 0, 5);

            this.SetItems(new HighResDataSize[0]);

            m_slider.ValueChanging += this.OnSliderValueChanging;
        }

        public void SetItems(HighResDataSize[] items)
        {
            // With no items the slider gets the dummy range 0..1 and is disabled, and SelectedItem
            // then returns null because m_items is empty.
            if (items == null || items.Length == 0)
            {
                m_items = new HighResDataSize[0];
                m_slider.Minimum = 0;
                m_slider.Maximum = 1;
                m_slider.Value = 1;
                m_slider.Enabled = false;
                m_selectedItem = null;
            }
            else
            {
                m_items = items;
                if (m_items.Length == 1)
                {
                    // A single item is padded with an all-zero entry at index 0, so the slider has
                    // the range 0..1 and the real item sits at index 1.
                    m_items = new HighResDataSize[] { new HighResDataSize(0, 0, 0, 0, 0), items[0] };
                }
                m_slider.Minimum = 0;
                m_slider.Maximum = m_items.Length - 1;
                // The thumb starts at the last entry. Enabled uses the caller's original count, so
                // a padded single-item list is shown but cannot be moved.
                m_slider.Value = m_slider.Maximum;
                m_slider.Enabled = items.Length > 1;
                m_selectedItem = m_items[m_slider.Value];
            }
            this.UpdateText();
        }

        public void SetLimit(long memoryLimitGreen, long memoryLimitYellow)
        {
            if (m_items == null || m_items.Length == 0)
            {
                return;
            }

            // Green is capped at yellow, so the green band never ends right of the yellow one.
            memoryLimitGreen = Math.Min(memoryLimitGreen, memoryLimitYellow);

            int greenIndex = -1;
            int yellowIndex = -1;
            // Each index ends up at the last item, in array order, whose MemoryLimit fits under
            // that limit.
            for (int i = 0; i < m_items.Length; i++)
            {
                if (m_items[i].MemoryLimit <= memoryLimitGreen)
                {
                    greenIndex = i;
                }
                if (m_items[i].MemoryLimit <= memoryLimitYellow)
                {
                    yellowIndex = i;
                }
            }

            m_slider.GreenPos = 0f;
            m_slider.YellowPos = 0f;
            // Length is at least 2 here because SetItems pads single lists, so the divisor is
            // never zero. Each band ends half a step past its last fitting item. With 5 items the
            // offset is 0.125, so green index 1 gives 0.375, and yellow index 4 gives 1.125, which
            // is capped at 1.
            float offset = 0.5f / (m_items.Length - 1);
            if (greenIndex >= 0)
            {
                m_slider.GreenPos = Math.Min(1f, offset + (float)greenIndex / (m_items.Length - 1));
            }
            if (yellowIndex >= 0)
            {
                m_slider.YellowPos = Math.Min(1f, offset + (float)yellowIndex / (m_items.Length - 1));
            }
        }

        public void SelectItem(int[] renderSize, long memoryLimit, bool useFirstAsFallback)
        {
            if (m_items == null || m_items.Length == 0)
            {
                return;
            }

            HighResDataSize item = null;
            bool displayMarker = false;
            if (renderSize != null)
            {
                // The first item at least as large as the render size on every axis is preferred,
                // and the slider marks its position.
                item = m_items.FirstOrDefault(x => x.X >= renderSize[0] && x.Y >= renderSize[1] && x.Z >= renderSize[2]);
                displayMarker = true;
            }
            // If no such item exists or it needs more than memoryLimit, the last item within the
            // limit is taken instead and no marker is shown.
            if (item == null || item.MemoryLimit > memoryLimit)
            {
                item = m_items.LastOrDefault(x => x.MemoryLimit <= memoryLimit);
                displayMarker = false;
            }
            if (item == null && useFirstAsFallback)
            {
                item = m_items.FirstOrDefault();
                displayMarker = false;
            }

            int index = Array.IndexOf(m_items, item);
            if (displayMarker)
            {
                // The marker sits at index over the last index. For example, index 2 of 5 items
                // gives 0.5.
                m_slider.MarkerPos = (float)index / (m_items.Length - 1);
            }
            m_slider.Value = index;
            m_selectedItem = item;
            this.UpdateText();


        }

        public HighResDataSize SelectedItem
        {
            get
            {
                // This reads the slider position rather than m_selectedItem and returns null when
                // that position lies outside the item array.
                int i = m_slider.Value;
                return (i >= 0 && i < m_items.Length) ? m_items[i] : null;
            }
        }

        /// <summary>
        /// LayoutInfo
        /// </summary>
        public override StatusDialogLayoutInfo LayoutInfo
        {
            get
            {
                StatusDialogLayoutInfo info = new StatusDialogLayoutInfo();
                info.Rows = 2;
                info.LeftColumns = 1;
                info.CenterColumns = 1;
                return info;
            }
        }

        /// <summary>
        /// FillTableLayout
        /// </summary>
        public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo)
        {
            m_label.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            base.FillTableLayout(parent, row, layoutInfo);
            this.AddFillControl(parent, m_slider, layoutInfo.StartCenter, row, layoutInfo.StartRight);
            this.AddFillControl(parent, m_text, layoutInfo.StartCenter, row + 1, layoutInfo.StartRight);
        }

        protected override void OnEnabledChanged(bool value)
        {
            base.OnEnabledChanged(value);
            m_slider.Enabled = value;
            m_text.Enabled = value;
        }

        protected override Label CreateLabel()
        {
            Label result = base.CreateLabel();
            // Moves the label 6 pixels down from its base margin.
            result.Margin = result.Margin + new Padding(0, 6, 0, 0);
            return result;
        }



        #region Implementation

        private void OnSliderValueChanging(object sender, EventArgs e)
        {
            int i = m_slider.Value;
            m_selectedItem = (i >= 0 && i <= m_items.Length) ? m_items[i] : null;
            this.UpdateText();
        }

        private void UpdateText()
        {
            StringBuilder sb = new StringBuilder();
            if (m_selectedItem != null)
            {
                sb.AppendFormat("Zoom: {0:N1}%\r\n", m_selectedItem.Percent * 100);
                sb.AppendFormat("Resolution: {0} x {1} x {2}\r\n", m_selectedItem.X, m_selectedItem.Y, m_selectedItem.Z);
                // The RAM figure is twice MemoryLimit in MB, so a MemoryLimit of 536870912 shows
                // as 1,024 MB.
                sb.AppendFormat("Memory (RAM): {0:N0} MB", 2L * m_selectedItem.MemoryLimit / (1024 * 1024));
            }
            else
            {
                sb.AppendLine("Zoom: ");
                sb.AppendLine("Resolution: ");
                sb.Append("Memory: ");
            }
            m_text.Text = sb.ToString();
        }


        #endregion Implementation

        #region Members

        private DataResolutionSlider m_slider;
        private Label m_text;
        private HighResDataSize[] m_items;
        private HighResDataSize m_selectedItem;

        #endregion Members
    }
}
