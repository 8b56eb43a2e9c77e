using System;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>Represents Renderer settings for the SMLM Viewer.</summary>
    public record PersistableSmlmRendererSettings
    {
        /// <summary> Gets or sets the factor with which the structure is to be expanded. </summary>
        public double ExpansionFactor { get; set; }

        /// <summary> Gets or sets the pixel resolution. </summary>
        public double PixelResolution { get; set; }

        /// <summary> Gets or sets the selected render mode. </summary>
        public String SelectedRenderMode { get; set; }

        /// <summary> Gets or sets if use dynamic range. </summary>
        public bool UseAutoDynamicRange { get; set; }

        /// <summary> Gets or sets the auto dynamic range. </summary>
        public double AutoDynamicRange { get; set; }

        /// <summary> Gets or sets the Z-slice thickness </summary>
        public double ZSliceThickness { get; set; }
    }
}
