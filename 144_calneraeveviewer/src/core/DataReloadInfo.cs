/*
 * Describes what a data reload must do: which frames it covers, whether it is forced, whether
 * channel settings survive and whether a refresh alone is enough. Named factories build the preset
 * cases. Combine merges several requests into one, with the stricter setting of each flag winning.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.eveviewer.core
{
    class DataReloadInfo
    {
        public static DataReloadInfo Empty()
        {
            return new DataReloadInfo()
            {
                Frames = null,
                ForceUpdate = false,
                KeepChannelSettings = true,
                RefreshOnly = true
            };
        }

        public static DataReloadInfo ScopeChanged()
        {
            return new DataReloadInfo()
            {
                Frames = null,
                ForceUpdate = true,
                KeepChannelSettings = false,
                RefreshOnly = false
            };
        }

        public static DataReloadInfo PreferencesChanged()
        {
            return new DataReloadInfo()
            {
                Frames = null,
                ForceUpdate = true,
                KeepChannelSettings = true,
                RefreshOnly = false
            };
        }

        public static DataReloadInfo RegionModified(int frame, int plane)
        {
            return new DataReloadInfo()
            {
                Frames = new List<int>() { frame },
                ForceUpdate = false,
                KeepChannelSettings = true,
                RefreshOnly = true
            };
        }

        /// <summary>
        /// frameCount 3 yields frames 0, 1 and 2; a count of 0 yields an empty list.
        /// </summary>
        public static DataReloadInfo GlobalRegionModified(UInt32 frameCount)
        {
            return new DataReloadInfo()
            {
                Frames = Enumerable.Range(0, (Int32)frameCount).ToList(),
                ForceUpdate = false,
                KeepChannelSettings = true,
                RefreshOnly = true
            };
        }

        public List<Int32> Frames { private set; get; }
        public Boolean ForceUpdate { private set; get; }
        public Boolean KeepChannelSettings { private set; get; }
        public Boolean RefreshOnly { private set; get; }

        /// <summary>
        /// Force is OR-ed while keep-settings and refresh-only are AND-ed, so merging
        /// RegionModified with ScopeChanged gives a forced, full reload that drops channel
        /// settings. A null argument changes nothing.
        /// </summary>
        public void Combine(DataReloadInfo other)
        {
            if(other != null)
            {
                this.ForceUpdate |= other.ForceUpdate;
                this.KeepChannelSettings &= other.KeepChannelSettings;
                this.RefreshOnly &= other.RefreshOnly;
                this.AddFrames(other.Frames);
            }
        }

        private void AddFrames(List<Int32> frames)
        {
            if (frames != null)
            {
                if (this.Frames == null)
                {
                    // The other request's list is adopted as the same instance, not as a copy.
                    this.Frames = frames;
                }
                else
                {
                    // Merging [2, 5] with [5, 7] gives [2, 5, 7]; Distinct keeps the order in
                    // which values are first seen.
                    this.Frames = this.Frames.Concat(frames).Distinct().ToList();
                }
            }
        }
    }
}
