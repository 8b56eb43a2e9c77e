using System;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Live processing parameters; the loader defaults them to 9 and 6.0 when absent.
    /// </summary>
    public record PersistableSmlmLiveSettings
    {
        /// <summary> Gets or sets the feature size. </summary>
        public Int32 FeatureSize { get; set; }

        /// <summary> Gets or sets the peak quality. </summary>
        public double PeakQuality { get; set; }
    }
}
