/*
 * Integer codes for the kinds of layer an intermediate block can carry, as used by
 * IntermediateLayerDescription.Type.
 */
namespace calnera.processing.data
{
    public enum IntermediateLayerType : int
    {
        Binary=0,
        Distance=1,
        ConvertedDistance=2,
        Intensity=3,
        NewIntensity=4,
        Label=5,
    }
}
