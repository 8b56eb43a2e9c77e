/*
 * Integer identifier for the only RGB labelling filter, RGB threshold segmentation.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;


namespace calnera.processing.itk
{
    internal enum ItkRGBImageToLabelFilterIds : int
    {
        RGBThresholdSegmentation=1
    }
}
