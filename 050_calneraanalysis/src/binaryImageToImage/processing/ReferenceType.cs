/*
 * Four reference choices; Relative comes first and is therefore the default value.
 */
namespace calnera.analysis.binaryImageToImage.processing
{
    public enum ReferenceType { Relative, MovingAverage, Absolute, AbsoluteAverage }
}
