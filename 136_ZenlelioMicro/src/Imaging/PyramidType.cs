using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Defines a pyramidal image data set type.
    /// </summary>
    public enum PyramidType
    {
        /// <summary>
        /// Image data set is a single plane image data set.
        /// </summary>
        None,

        /// <summary>
        /// Image data set is a multi plane image data set in which all sub images of all levels are single sub block based.
        /// </summary>
        SingleSubblock,

        /// <summary>
        /// Image data set is a multi plane image data set in which all sub images of all levels are multi sub block based.
        /// </summary>
        MultiSubblock,
    }
}
