/*
 * Converts one pixel of a generic type to a double value.
 */
namespace calnera.analysis.imageProcessing.utils
{
    public interface IPixelTypeConverter<PixelType>
    {
        double ToDouble(PixelType value);
    }
}
