using calnera.itkadapter;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.itkbridge.filters
{
    /// <summary>
    /// The filter reference of a ProcessingITK morphology with its own radius in x and in y: the
    /// radius is RadiusX, and y is measured in a pixel size that makes it RadiusY pixels.
    /// </summary>
    internal static class MorphologyReference
    {
        public static unsafe ItkFilterReference* Create(processing.settings.MorphologyFilter filter, int radiusX, int radiusY, bool useBox)
        {
            ItkFilterReference* reference = ItkFilterReference.Create(ImageToImageIdentifiers.MorphologyFiltedId,
                new MorphologySettings { Radius = radiusX, Filter = filter, Shape = useBox ? StructuringElement.Box : StructuringElement.Sphere });
            // half a pixel more keeps the rounded-down radius at RadiusY
            ItkFilterReference.Get(reference).PixelSizeY = radiusX / (radiusY + 0.5);
            return reference;
        }
    }
}
