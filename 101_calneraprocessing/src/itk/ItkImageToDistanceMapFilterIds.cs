/*
 * Integer identifier for the only distance-map filter, the signed Maurer distance map.
 */
using calnera.ImageAbstraction;
using calnera.processing.execution;


namespace calnera.processing.itk
{
    internal enum ItkImageToDistanceMapFilterIds : int
    {
        SignedMaurerDistanceMap=1
    }
}
