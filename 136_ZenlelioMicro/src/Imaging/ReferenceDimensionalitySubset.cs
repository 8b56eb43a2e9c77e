using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Defines a reference dimensionality subset.
    /// </summary>
    public enum ReferenceDimensionalitySubset
    {
        /// <summary>
        /// Sub image is the underlying image dimensional subset.
        /// </summary>
        Current2D,

        /// <summary>
        /// Sub image is the underlying image dimensional subset and all T dimensions.
        /// </summary>
        AllT,

        /// <summary>
        /// Sub image is the underlying image dimensional subset and all Z dimensions.
        /// </summary>
        AllZ,

        /// <summary>
        /// Sub image is the underlying image dimensional subset and all Z and T dimensions.
        /// </summary>
        AllTAndZ
    }
}
