using System;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Grouping parameters persisted under the GroupingSettings node; the loader falls back to 10,
    /// 10 and 5 when a value is absent.
    /// </summary>
    public record PersistableSmlmGroupingSettings
    {
        /// <summary> Gets or sets the capture radius. </summary>
        public double CaptureRadius { get; set; }

        /// <summary> Gets or sets the maximum off gap. </summary>
        public Int32 MaxOffGap { get; set; }

        /// <summary> Gets or sets the maximum on time. </summary>
        public Int32 MaxOnTime { get; set; }
    }
}
