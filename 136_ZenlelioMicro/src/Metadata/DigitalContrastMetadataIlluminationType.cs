/*
 * Illumination types in digital contrast metadata: none, transmitted or reflection.
 */
namespace Zenlelio.Micro.Metadata
{
    public enum DigitalContrastMetadataIlluminationType
    {
        None,
        Transmitted,
        Reflection,
    }
}
