using System.Collections.Generic;
using System.Linq;

namespace calnera.eveviewer.core
{
    /// <summary>
    /// Pure helper for remapping per-channel state after channels are deleted.
    /// These methods are side-effect-free so they can be unit-tested without touching
    /// the EVE channel containers or any GUI model.
    /// </summary>
    internal static class ChannelRemapper
    {
        /// <summary>
        /// Computes the mapping for the surviving channels after a contiguous run of
        /// channels has been deleted.
        /// </summary>
        /// <param name="channels">All known channels, in EVE channel order.</param>
        /// <param name="firstRemoved">First EVE channel that was removed.</param>
        /// <param name="count">Number of removed channels (contiguous range).</param>
        /// <returns>
        /// A tuple containing:
        ///  - the surviving <see cref="ChannelMapping"/>s with renumbered
        ///    <see cref="ChannelMapping.EveChannel"/> and <see cref="ChannelMapping.Index"/>,
        ///  - the surviving old EVE channel numbers in the new channel order (for container reordering).
        /// </returns>
        internal static (ChannelMapping[] mapping, int[] keptOldEveChannels) RemapAfterDeletion(
            IEnumerable<ChannelMapping> channels, int firstRemoved, int count)
        {
            // Removes channels in [firstRemoved, firstRemoved + count), for example 2 and 3 gives
            // 2..4.
            int lastRemovedExclusive = firstRemoved + count; // exclusive

            var newMapping = new List<ChannelMapping>();
            var keptOldEveChannels = new List<int>();

            foreach (var ch in channels)
            {
                // The removed range is tested against SisChannel, not EveChannel.
                if (ch.SisChannel >= firstRemoved && ch.SisChannel < lastRemovedExclusive)
                {
                    // removed - skip
                    continue;
                }

                // Later channels shift down by count, for example SIS 7 with 2..4 removed becomes
                // 5; earlier channels keep their number.
                uint sisChannel = ch.SisChannel >= lastRemovedExclusive ? ch.SisChannel - (uint)count : ch.SisChannel;

                keptOldEveChannels.Add(ch.EveChannel);
                // New indices are dense in input order, and Visible is carried over.
                newMapping.Add(new ChannelMapping(newMapping.Count, sisChannel) { Visible = ch.Visible });
            }

            return (newMapping.ToArray(), keptOldEveChannels.ToArray());
        }

        /// <summary>
        /// Remaps the set of visible SIS channels after deletion.
        /// </summary>
        internal static uint[] RemapVisibleAfterDeletion(IEnumerable<uint> visibleChannels, int firstRemoved, int count)
        {
            uint first = (uint)firstRemoved;
            uint lastExcl = (uint)(firstRemoved + count);
            uint removedCount = (uint)count;

            // Uses the same range rule as RemapAfterDeletion, so visible sets stay consistent with
            // the remapped channels, and input order is kept.
            return visibleChannels
                .Where(ch => ch < first || ch >= lastExcl) // drop deleted
                .Select(ch => ch >= lastExcl ? ch - removedCount : ch) // shift later
                .ToArray();
        }
    }
}
