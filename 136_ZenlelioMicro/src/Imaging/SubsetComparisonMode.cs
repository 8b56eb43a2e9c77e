using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Controls subset comparison mode.
    /// </summary>
    public enum SubsetComparisonMode
    {
        /// <summary>
        /// Default comparison mode.
        /// </summary>
        Default,

        /// <summary>
        /// Ignore m and compare other dimensions if m is present.
        /// </summary>
        IgnoreM,

        /// <summary>
        /// Ignore and exclude invalid dimensions.
        /// </summary>
        ExcludeInvalidDimensions,
        /// <summary>
        /// The default comparison (another name of <see cref="Default"/>).
        /// </summary>
        None = Default,
        /// <summary>
        /// M is left out of the comparison (another name of <see cref="IgnoreM"/>).
        /// </summary>
        ExcludeM = IgnoreM,
    }
}
