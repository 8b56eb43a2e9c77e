/*
 * Base class for adapters that fill a ChannelSelectionControl with channel items and turn its
 * selection into channel identifiers or input ids. The constructor subscribes to the control's
 * SelectionChanged event and hands the control a callback that draws gradient icons. Derived
 * classes supply the items and the per-channel settings. They call UpdateModel to refill the
 * control on the UI thread, and can override GetLatestItems to mark a subset of the items.
 * Selection changes in the control are raised again as this adapter's SelectionChanged, with the
 * adapter as sender.
 */
using imagecore.interop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ap = calnera.analysis.core;
using co = calnera.analysis.core;
using im = calnera.ImageAbstraction;

namespace calnera.analysis.ui.settings
{
    public abstract class ChannelSelectionAdapter
    {
        internal abstract IEnumerable<ChannelItem> GetAllItems();
        internal abstract im.ChannelSettings GetChannelSettings(ap.ChannelIdentifier channel);
        protected ChannelSelectionControl m_channelSelectionControl;

        protected ChannelSelectionAdapter(ChannelSelectionControl control)
        {
            m_channelSelectionControl = control;
            m_channelSelectionControl.SelectionChanged += OnSelectionChanged;
            // The control calls this delegate to get the icon for each channel, so
            // GetChannelSettings in derived classes is reached from here.
            control.GradientImageSource = GetGradientImage;
        }

        public bool AllowMultiSelection
        {
            get { return m_channelSelectionControl.AllowMultiSelection; }
            set { m_channelSelectionControl.AllowMultiSelection = value; }
        }

        public co.ChannelIdentifier[] GetAllChannels()
        {
            return m_channelSelectionControl.GetAllChannels().Select(item => item.Channel).ToArray();
        }

        public co.ChannelIdentifier[] GetSelectedChannelIdentifier()
        {
            return m_channelSelectionControl.GetSelectedChannels();
        }

        /// <returns>The selected channels as a list of <see cref="co.InputId"/>.</returns>
        public co.InputId[] GetSelectedChannels()
        {
            // Each identifier is converted with the explicit ChannelIdentifier-to-InputId
            // conversion.
            return m_channelSelectionControl.GetSelectedChannels().Select(x => (co.InputId)x).ToArray();
        }

        public void SetSelectedChannels(IEnumerable<co.ChannelIdentifier> channels)
        {
            // A null sequence is treated as empty, so the control still receives a selection to
            // apply.
            IEnumerable<co.InputId> inputIds = (channels ?? Enumerable.Empty<co.ChannelIdentifier>()).Select(ch => (co.InputId)ch);
            m_channelSelectionControl.SetSelectedChannels(inputIds);
        }

        public void SetSelectedChannels(IEnumerable<co.InputId> channels)
        {
            m_channelSelectionControl.SetSelectedChannels(channels);
        }

        public event EventHandler SelectionChanged;

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            m_channelSelectionControl.GetSelectedChannels();
            // Subscribers see the adapter, not the control, as the sender.
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void UpdateModel()
        {
            // Both item lists are built inside the UI callback, so GetAllItems and GetLatestItems
            // also run there.
            BrowserUI.RunUI(() =>
            {
                var items = GetAllItems().ToArray();
                // The latest items are picked from the same array, so the control receives the
                // same object instances in both lists.
                var latestItems = GetLatestItems(items).ToArray();
                m_channelSelectionControl.SetChannels(items, latestItems);
            });
        }

        protected Image GetGradientImage(co.ChannelIdentifier channel)
        {
            if (channel == null)
                return null;

            try
            {
                var settings = GetChannelSettings(channel);
                // The icon is 16 pixels wide and 4 pixels shorter than the control; for example, a
                // control 24 high gives a 16x20 icon.
                Size iconSize = new Size(16, m_channelSelectionControl.Height - 4);
                // Missing settings or any exception during the lookup both yield null, so the
                // channel is shown without an icon.
                return settings?.Gradient.ToBitmap(InitIconBuffer(iconSize), iconSize);
            }
            catch
            {
                return null;
            }
        }

        private static float[] InitIconBuffer(Size iconSize)
        {
            const float MaxValue = 1;

            int width = iconSize.Width;
            int height = iconSize.Height;
            var iconBuffer = new float[width * height];

            for (int y = 0; y < height; y++)
            {
                // The values ramp linearly from 1 in the top row to 0 in the bottom row; with
                // height 20, row 0 gets 19/19 = 1 and row 19 gets 0.
                float colorValue = (height - 1 - y) / (float)(height - 1) * MaxValue;
                for (int x = 0; x < width; x++)
                {
                    // The buffer is row-major, so each pixel sits at y * width + x.
                    iconBuffer[y * width + x] = colorValue;
                }
            }
            return iconBuffer;
        }

        /// <summary>
        /// By default every item counts as latest.
        /// </summary>
        internal virtual IEnumerable<ChannelItem> GetLatestItems(ChannelItem[] items)
        {
            return items;
        }
    }
}
