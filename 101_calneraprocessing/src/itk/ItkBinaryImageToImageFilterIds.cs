/*
 * Integer identifiers for two-input image-to-image filters: channel math and subtraction.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;


namespace calnera.processing.itk
{
    internal enum ItkBinaryImageToImageFilterIds : int
    {
        ChannelMath=1,
        Subtraction=2
    }
}
