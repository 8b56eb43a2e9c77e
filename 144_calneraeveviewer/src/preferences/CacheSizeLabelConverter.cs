/*
 * Turns a slider position from 0 to 100 into a memory-size label. The position maps linearly
 * between a 256 MB floor and the cache's default maximum, and sizes print as whole megabytes below
 * 1 GB and as gigabytes with one decimal from there.
 */
using static BrowserControls.SliderControl;
using System;
using System.Globalization;
using calnera.eve.data;

namespace calnera.eveviewer.preferences {
    class CacheSizeLabelConverter : ValueToLabelConverter {
        private UInt64 m_minValue;
        private UInt64 m_maxValue;

        public CacheSizeLabelConverter() {
            this.m_minValue = 256 * 1048576;  // 256 MB
            this.m_maxValue = GlobalVoxelCache.DefaultMaxCacheSize;
        }

        public String getAsString(int value) {
            // Example: with a 1280 MB maximum, value 50 gives 256 MB plus half of 1024 MB, so 768
            // MB, shown as "768 MB".
            var memSize = this.m_minValue + (UInt64)((Int64)(this.m_maxValue - this.m_minValue) * value) / 100;

            return FormatMemeoryValue(memSize);
        }

        public static String FormatMemeoryValue(UInt64 value) {
            if (value < 1024UL * 1024 * 1024)
            {
                // Integer division drops any partial megabyte.
                UInt64 n = value / 1048576;
                return String.Format("{0} MB", n);
            }
            else
            {
                double n = ((double)value) / (1024.0 * 1024 * 1024);

                return String.Format(CultureInfo.InvariantCulture, "{0:F1} GB", n);
            }
        }
    }
}
