using System;

namespace calnera.objectstore.styles
{
    /// <summary>
    /// None is 0, PixelSize is 1 and ImageData is 2.
    /// </summary>
    [Flags]
    public enum RuleRefreshFlags
    {
        /// <summary>
        /// Rule does not depend on anything
        /// </summary>
        None,

        /// <summary>
        /// The rule depends on pixel size, so it must be recalculated when the pixel size changes
        /// </summary>
        PixelSize,

        /// <summary>
        /// The rule depends on image data, so it must be recalculated when the image data (or the source image) changes
        /// </summary>
        ImageData,

        /// <summary>
        /// The value 3 has the same bits as PixelSize | ImageData, so a HasFlag test for either of
        /// them also matches OtherObjects.
        /// </summary>
        OtherObjects = 3
    }
}
