/*
 * Defines a feature holding the name and the X, Y and Z pixel sizes of the document scope an
 * object belongs to, and the descriptor that fills it. CreateInstance returns null only when the
 * object is missing; a missing scope gives an empty name and the default pixel size. Index 0 is
 * text only, and indexes 1 to 3 are lengths readable as doubles or as invariant-culture strings.
 */
using calnera.objectstore.features;
using System;
using System.Globalization;
using System.Threading;
using calnera.ImageAbstraction;
using calnera.units;

namespace calnera.objectstore.featureprovider.metadata
{
    [GenerateIndexAccessor]
    public record ImageMetadataFeature : IFeature
    {
        [UnitlessFeatureMember("Name", 0, ValueDataType.String)]
        public string Name { get; init; }

        [LengthFeatureMember("Pixel Size X", 1)]
        public double PixelSizeX { get; init; }

        [LengthFeatureMember("Pixel Size Y", 2)]
        public double PixelSizeY { get; init; }

        [LengthFeatureMember("Pixel Size Z", 3)]
        public double PixelSizeZ { get; init; }

        /// <summary>
        /// No member is an integer, so every index throws.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            switch (index)
            {
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        /// <summary>
        /// Index 0 is the name and has no numeric value, so it falls to the default and throws.
        /// </summary>
        public double GetDoubleValue(int index)
        {
            switch (index)
            {
                case 1:
                    return PixelSizeX;
                case 2:
                    return PixelSizeY;
                case 3:
                    return PixelSizeZ;
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        public string GetStringValue(int index)
        {
            switch (index)
            {
                case 0:
                    return Name;
                case 1:
                    // Invariant culture keeps a dot as the decimal separator regardless of locale.
                    return PixelSizeX.ToString(CultureInfo.InvariantCulture);
                case 2:
                    return PixelSizeY.ToString(CultureInfo.InvariantCulture);
                case 3:
                    return PixelSizeZ.ToString(CultureInfo.InvariantCulture);
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
    }

    public class ImageMetadataFeatureDescriptor :
        FeatureDescriptor<ImageMetadataFeature>
    {
        public const string ID = "calnera.analysis.features.scope";

        public ImageMetadataFeatureDescriptor() :
            base(ID, "Image Set")
        {

        }

        public override string Group
        {
            get { return "Attributes"; }
        }

        public override ObjectParts GetRequiredParts()
        {
            // Only the object part is requested; no geometry is read here.
            return ObjectParts.Object;
        }

        public override ImageMetadataFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);
            if (storageObject == null)
            {
                return null;
            }

            var scope = context.GetDocumentScope(storageObject);

            // Without a scope the default pixel size is used, so a feature is still produced.
            var pixelSize = scope != null ? scope.PixelSize : PixelSize.Default;

            // The raw scope size on each axis is wrapped as a micrometre Length, and its Value is
            // stored.
            return new ImageMetadataFeature
            {
                Name = scope?.Name ?? string.Empty,
                PixelSizeX = Length.Micrometers(pixelSize.X).Value,
                PixelSizeY = Length.Micrometers(pixelSize.Y).Value,
                PixelSizeZ = Length.Micrometers(pixelSize.Z).Value
                
            };
        }
    }
}
