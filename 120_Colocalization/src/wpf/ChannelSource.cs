/*
 * Exposes the view model's X and Y channel indices and channel list for binding; reads come from
 * SourceRegion, and writes go through the parent's setter methods.
 */
using calnera.ImageAbstraction;

namespace Colocalization.wpf
{
    internal class ChannelSource
    {
        private readonly ColocViewModel m_parent;

        public ChannelSource(ColocViewModel parent)
        {
            m_parent = parent;
        }

        /// <summary>
        /// Setting a channel never touches SourceRegion directly; the parent's
        /// SetChannelX/SetChannelY handle it.
        /// </summary>
        public int ChannelX { get => m_parent.SourceRegion.ChannelX; set => m_parent.SetChannelX(value); }
        public int ChannelY { get => m_parent.SourceRegion.ChannelY; set => m_parent.SetChannelY(value); }

        public ChannelDescriptor[] Items => m_parent.SourceRegion.Channels;
    }
}
