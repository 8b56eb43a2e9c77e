/*
 * Lists the channels found in storage for an operation's input port. SetSource stores the
 * operation and the port and refills the control only when either one changed, while Update always
 * refills. The items come from FindChannels, and the latest items come from FindLatestChannels
 * matched back to those items by Id. Gradient settings are read from a preview voxel storage that
 * is opened and closed for each request.
 */
using System.Collections.Generic;
using System.Linq;
using co = calnera.analysis.core;
using im = calnera.ImageAbstraction;

namespace calnera.analysis.ui.settings
{
    public class InputPortChannelSelectionAdapter
     : ChannelSelectionAdapter
    {
        private co.InputPort m_inputPort;
        private co.Operation m_operation;

        public InputPortChannelSelectionAdapter(ChannelSelectionControl control)
            : base(control)
        {
        }

        public void SetSource(co.Operation operation)
        {
            // Uses the operation's primary input port; a null operation gives a null port.
            SetSource(operation, operation?.GetPrimaryInputPort());
        }

        public void SetSource(co.Operation operation, co.InputPort inputPort)
        {
            // If both the operation and the port are unchanged, the control is not refilled.
            if (m_operation == operation && m_inputPort == inputPort)
                return;

            if (m_operation != operation)
            {
                m_operation = operation;
            }

            m_inputPort = inputPort;

            UpdateModel();
        }

        public void Update()
        {
            UpdateModel();
        }

        internal override IEnumerable<ChannelItem> GetAllItems()
        {
            return co.StorageFactory.FindChannels(m_inputPort).Select(chId => new ChannelItem(chId));
        }

        internal override IEnumerable<ChannelItem> GetLatestItems(ChannelItem[] items)
        {
            // Matching by Id returns the existing item instances that are passed to the control,
            // and latest channels with no matching item are dropped.
            return co.StorageFactory.FindLatestChannels(m_inputPort)
                .Select(x => items.FirstOrDefault(item => item.Channel.Id == x.Id)).Where(item => item != null);
        }

        internal override im.ChannelSettings GetChannelSettings(co.ChannelIdentifier channel)
        {
            // Without a port there is nothing to open, so no icon is drawn.
            if (m_inputPort == null)
                return null;

            co.VoxelStorage voxels = null;
            try
            {
                voxels = co.StorageFactory
                    .GetOrCreatePreviewVoxelStorage(m_inputPort, new co.ChannelIdentifier[] { channel });

                return voxels.GetChannelSettings(channel);
            }
            catch
            {
                // Any failure gives null, which the base class shows as a missing icon.
                return null;
            }
            finally
            {
                // The storage is closed even when reading the settings throws; it is null when
                // creating it failed.
                voxels?.Close(new im.NullErrorHandler(), false, false, new im.NullProgressMonitor());
            }
        }
    }
}
