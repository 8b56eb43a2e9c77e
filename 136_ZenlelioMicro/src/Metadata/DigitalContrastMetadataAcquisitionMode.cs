/*
 * Acquisition modes for digital contrast metadata, with None as the zero default.
 */
namespace Zenlelio.Micro.Metadata
{
    public enum DigitalContrastMetadataAcquisitionMode
    {
        None,
        DPC,
        TIE,
        DD,
    }
}
