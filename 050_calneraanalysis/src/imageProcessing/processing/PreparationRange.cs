/*
 * Preparation scope; Plane is 0 and the default value.
 */
namespace calnera.analysis.imageProcessing.processing
{
    public enum PreparationRange { Plane, TimePoint, ImageSet };
}
