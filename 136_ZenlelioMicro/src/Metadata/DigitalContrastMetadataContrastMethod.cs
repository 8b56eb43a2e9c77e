/*
 * Contrast methods recorded in digital contrast metadata; None is the zero default.
 */
namespace Zenlelio.Micro.Metadata
{
    public enum DigitalContrastMetadataContrastMethod
    {
        None,
        DPC,
        Brightfield,
        TIE,
        WOTF,
    }
}
