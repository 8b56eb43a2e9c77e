/*
 * ChannelInfo describes one channel by index, name and gradient brush, and ChannelViewItem carries
 * a collection of them as a view item.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace metadataviewer.model
{
    internal class ChannelInfo
    {
        public int Index { get; set; }

        public string Name { get; set; }

        public Brush Gradient { get; set; }
    }

    internal class ChannelViewItem : ViewItem
    {
        /// <summary>
        /// Raises the notification on every set, even when the same collection is assigned again.
        /// </summary>
        public ICollection<ChannelInfo> Channels { get => m_channels; set { m_channels = value; OnPropertyChanged(nameof(Channels)); } }

        private ICollection<ChannelInfo> m_channels;
    }
}
