/*
 * How a pixel value is read: as the maximum component, as the average gray value, or as one
 * component.
 */
using calnera.ImageAbstraction;

namespace calnera.analysis.imageProcessing.utils
{
    public enum PixelDataAccess 
    { 
        MaxComponent,
        AverageGrayValue,
        Component
    }
}
