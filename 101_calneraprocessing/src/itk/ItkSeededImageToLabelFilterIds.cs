/*
 * Integer identifiers for seed-driven watershed labelling filters, continuing the 200 band at 202
 * and 203.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;


namespace calnera.processing.itk
{
    internal enum ItkSeededImageToLabelFilterIds : int
    {
        SeededWatershedSegmentation=202,
        SeededMembraneWatershedSegmentation=203
    }
}
