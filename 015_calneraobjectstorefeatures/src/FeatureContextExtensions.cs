using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.features
{
    /// <summary>
    /// Extensions methods for the IFeatureContext interface.
    /// </summary>
    public static class FeatureContextExtensions
    {
        /// <summary>
        /// Calculates the pixel size of the document at the scope of the storage object.
        /// </summary>
        /// <param name="featureContext">IFeatureContext where pixel size should be computed.</param>
        /// <param name="storageObject">Storage object.</param>
        /// <returns>Pixel size of the document at the scope of the storage object. Defaults to one if the image can not be resolved.</returns>
        public static PixelSize GetPixelSize(this IFeatureContext featureContext, StorageObject storageObject)
        {
            var image = featureContext.GetDocumentScope(storageObject);
            if (image == null)
            {
                // Falls back to a default pixel size when no scope image can be resolved, so
                // callers never receive null.
                return PixelSize.Default;
            }

            return image.PixelSize;
        }

        /// <summary>
        /// Gets the image offset of the storage object scope.
        /// </summary>
        /// <param name="featureContext">IFeatureContext where image offset should be computed.</param>
        /// <param name="storageObject">Storage object.</param>
        /// <returns>Image offset of the storage object scope or (0,0) if the image can not be resolved.</returns>
        public static Point2D GetImageOffset(this IFeatureContext featureContext, StorageObject storageObject)
        {
            var image = featureContext.GetDocumentScope(storageObject);
            if (image == null)
            {
                // Without a scope image the offset is (0,0).
                return default(Point2D);
            }

            return new Point2D(image.Bounds.X, image.Bounds.Y);
        }

        /// <summary>
        /// Sets the required parts for descriptors.
        /// </summary>
        /// <param name="featureContext">IFeatureContext.</param>
        /// <param name="geometries">true to include geometry.</param>
        /// <param name="tags">true to include tags.</param>
        public static void SetRequiredParts(this IFeatureContext featureContext, bool geometries, bool tags)
        {
            var required = ObjectParts.None;

            if (geometries)
            {
                // Flags are combined with OR, so passing both true requests geometry and tags
                // together.
                required |= ObjectParts.Geometry;
            }

            if (tags)
            {
                required |= ObjectParts.Tags;
            }

            featureContext.SetRequiredParts(required);
        }

        /// <summary>
        /// Sets the required parts for given descriptors.
        /// </summary>
        /// <param name="featureContext">IFeatureContext.</param>
        /// <param name="featureDescriptor">Descriptor to set.</param>
        public static void SetRequiredParts(this IFeatureContext featureContext, IFeatureDescriptor<IFeature> featureDescriptor)
        {
            // A null descriptor clears the required parts to None instead of throwing.
            var required = featureDescriptor?.GetRequiredParts() ?? ObjectParts.None;
            featureContext.SetRequiredParts(required);
        }

        /// <summary>
        /// Sets the required parts for given descriptors.
        /// </summary>
        /// <param name="featureContext">IFeatureContext.</param>
        /// <param name="featureDescriptors">Descriptors for which the parts should be determined.</param>
        public static void SetRequiredParts(this IFeatureContext featureContext, IEnumerable<IFeatureDescriptor<IFeature>>? featureDescriptors)
        {
            var required = ObjectParts.None;

            if (featureDescriptors != null)
            {
                // Null descriptors are skipped, and the union of all required parts is set; a null
                // or empty list gives None.
                foreach (var featureDescriptor in featureDescriptors.Where(f => f != null))
                {
                    required |= featureDescriptor.GetRequiredParts();
                }
            }

            featureContext.SetRequiredParts(required);
        }
    }
}
