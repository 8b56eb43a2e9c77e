using System;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Outlier removal parameters; the loader defaults to radius 50, threshold 3 and disabled.
    /// </summary>
    public record PersistableSmlmRemoveOutliersSettings
    {
        /// <summary> Gets or sets the radius used to remove outliers. </summary>
        public double RemoveOutliersRadius { get; set; }

        /// <summary> Gets or sets the threshold used to remove outliers. </summary>
        public Int32 RemoveOutliersThreshold { get; set; }

        /// <summary> Gets or sets whether outliers are removed. </summary>
        public bool UseRemoveOutliers { get; set; }
    }
}
