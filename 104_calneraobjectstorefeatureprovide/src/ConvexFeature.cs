/*
 * Measures the convex hull of a stored object's region mask, either in 3D (surface area, volume
 * and the sphericity derived from them) or after projecting the mask along Z (area, perimeter,
 * roundness). The 3D descriptors get their values from FeatureCache, which is handed the
 * descriptor together with its CalculateCacheValue and CreateFeatureFromCacheValue pair that share
 * one versioned byte layout. The projection descriptors compute directly inside CreateInstance.
 * Each descriptor calls one of two static routines, CalculateAreaAndVolume or
 * CalculateAreaAndPerimeter. The calibrated variants pass the context's pixel size and the pixel
 * variants pass PixelSize.Default. A hull that yields a non-positive volume or area produces no
 * feature.
 */
using System.Globalization;
using System.Text;

using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;
using calnera.units;

using Microsoft.Extensions.Logging;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Pixel-unit counterpart of ConvexFeatureDescriptor: it runs the same hull computation and
    /// reuses that class's CurrentVersion and ResultSize for its cache bytes, but it passes
    /// PixelSize.Default instead of the object's calibrated size.
    /// </summary>
    public class ConvexPixelFeatureDescriptor : FeatureDescriptor<ConvexPixelFeature>, ICachableFeatureDescriptor<ConvexPixelFeature>
    {
        public const string ID = "calnera.analysis.features.convex-properties-pixel";

        public ConvexPixelFeatureDescriptor() : base(ID, "Convex Hull (Pixel)")
        {
            this.Categories = new[] { "Advanced" };
        }

        public override string Group => "Segments";

        /// <summary>
        /// False here and true on ConvexFeatureDescriptor, matching that this descriptor never asks
        /// the context for a pixel size.
        /// </summary>
        public bool PixelSizeBased => false;

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Foreground;
        }

        /// <summary>
        /// Only object type ID 30 is accepted here; the per-object check against Value3D and
        /// Value2D is repeated when values are computed.
        /// </summary>
        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID == 30)
            {
                return true;
            }
            return false;
        }

        public override ConvexPixelFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // The value is obtained through FeatureCache rather than computed here; this class
            // supplies the cache-side methods below through ICachableFeatureDescriptor.
            return FeatureCache.Instance.GetFeature(this, objectId, context, token);
        }

        public byte[]? CalculateCacheValue(IFeatureContext context, StorageObject? storageObject, CancellationToken token)
        {
            if (storageObject == null)
            {
                return null;
            }
            // Null objects and numeric types other than Value3D or Value2D yield null, so no hull
            // is built for them.
            if (storageObject.NumericTypeId != (int)ObjectType.Value3D && storageObject.NumericTypeId != (int)ObjectType.Value2D)
            {
                return null;
            }

            var mask3D = storageObject.GetRegionMask();

            ConvexFeatureDescriptor.CalculateAreaAndVolume(mask3D, PixelSize.Default, token, out var area, out var volume);

            // A degenerate hull leaves volume at 0, so such objects get no cached value; a
            // negative sum is rejected as well.
            if (volume <= 0)
            {
                return null;
            }

            // The layout is one version byte followed by two doubles, area then volume, which is
            // the 17 bytes ResultSize describes.
            return utils.ValueConverter.GetBytes(ConvexFeatureDescriptor.CurrentVersion, area, volume);
        }

        public ConvexPixelFeature? CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
        {
            // The extractor receives the expected version and size; when it reports the bytes as
            // not valid, no feature is built.
            var extractor = new utils.ValueExtractor(cacheValue, ConvexFeatureDescriptor.CurrentVersion, ConvexFeatureDescriptor.ResultSize);

            if (!extractor.IsValid)
            {
                return null;
            }

            // Reads in the order CalculateCacheValue wrote them: area first, then volume.
            var area = extractor.GetDouble();
            var volume = extractor.GetDouble();

            return new ConvexPixelFeature()
            {
                Area = area,
                Volume = volume,
            };
        }

        /// <summary>
        /// Uncached path: it applies the same checks and computation as CalculateCacheValue but
        /// returns the feature directly.
        /// </summary>
        public ConvexPixelFeature? CalculateFeature(IFeatureContext context, long objectId, CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);
            if (storageObject == null)
            {
                return null;
            }
            if (storageObject.NumericTypeId != (int)ObjectType.Value3D && storageObject.NumericTypeId != (int)ObjectType.Value2D)
            {
                return null;
            }

            var mask3D = storageObject.GetRegionMask();

            ConvexFeatureDescriptor.CalculateAreaAndVolume(mask3D, PixelSize.Default, token, out var area, out var volume);

            if (volume <= 0)
            {
                return null;
            }

            return new ConvexPixelFeature()
            {
                Area = area,
                Volume = volume,
            };
        }
    }

    /// <summary>
    /// Calibrated 2D convex-hull measures of the Z projection; the attribute indices 0 to 2 are the
    /// same indices that GetDoubleValue and GetStringValue switch on.
    /// </summary>
    [GenerateIndexAccessor]
    public record ConvexProjectionZFeature : IFeature
    {
        [AreaFeatureMember("Area (Convex)", 0)]
        public double Area { get; init; }

        [LengthFeatureMember("Circumference (Convex)", 1)]
        public double Perimeter { get; init; }

        [UnitlessFeatureMember("Roundness (Convex)", 2, ValueDataType.Double)]
        public double Roundness { get; init; }

        /// <summary>
        /// Throws for every index because all three members are doubles.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public double GetDoubleValue(int index)
        {
            return index switch
            {
                0 => this.Area,
                1 => this.Perimeter,
                2 => this.Roundness,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }

        /// <summary>
        /// Invariant culture keeps the decimal separator a period whatever the thread's locale is.
        /// </summary>
        public string GetStringValue(int index)
        {
            return index switch
            {
                0 => this.Area.ToString(CultureInfo.InvariantCulture),
                1 => this.Perimeter.ToString(CultureInfo.InvariantCulture),
                2 => this.Roundness.ToString(CultureInfo.InvariantCulture),
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }
    }

    public class ConvexProjectionZFeatureDescriptor : FeatureDescriptor<ConvexProjectionZFeature>
    {
        public const string ID = "calnera.analysis.features.convex-projected-properties";
        public ConvexProjectionZFeatureDescriptor() : base(ID, "Convex Projection (XY/Z)")
        {
        }

        public override string Group => "Segments";

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Foreground | ObjectParts.Location;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID == 30)
            {
                return true;
            }
            return false;
        }
        public override ConvexProjectionZFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);
            if (storageObject == null)
            {
                return null;
            }
            if (storageObject.NumericTypeId != (int)ObjectType.Value3D && storageObject.NumericTypeId != (int)ObjectType.Value2D)
            {
                return null;
            }

            var mask3D = storageObject.GetRegionMask();
            // The calibrated X and Y sizes scale the projected hull; Z is not passed on, since the
            // mask is flattened along it.
            var pixelSize = context.GetPixelSize(storageObject);

            CalculateAreaAndPerimeter(mask3D, pixelSize, out var perimeter, out var area);

            if (area <= 0)
            {
                return null;
            }

            // Roundness 4πA/P² is 1 for a circle; for a 2 by 2 square, A = 4 and P = 8 give 16π/64
            // ≈ 0.785. It uses the raw area and perimeter, and the area > 0 check above ensures
            // the perimeter is non-zero.
            return new ConvexProjectionZFeature()
            {
                Area = Area.SquareMicroMeters(area).Value,
                Perimeter = Length.Micrometers(perimeter).Value,
                Roundness = 4.0 * Math.PI * area / (perimeter * perimeter)
            };
        }

        /// <summary>
        /// Projects the 3D mask along Z and builds a 2D convex hull scaled by the X and Y pixel
        /// sizes. It then walks the contour once, computing the area by the shoelace sum of cross
        /// products and the perimeter by summing edge lengths.
        /// </summary>
        internal static void CalculateAreaAndPerimeter(RegionMask3D mask3D, PixelSize pixelSize, out double perimeter, out double area)
        {
            perimeter = 0;
            area = 0;


            var mask2D = RegionMaskOperations3D.ZProjection(mask3D);
            var projHull = RegionMaskToConvexHullBuilder.GetConvexHull(mask2D, true, [pixelSize.X, pixelSize.Y]);

            // A missing contour or a single-point contour leaves both outputs at 0, which callers
            // reject through area <= 0.
            if (projHull?.Contour == null || projHull.Contour.Length == 1)
            {
                return;
            }

            // At i = Length - 1 the successor comes from GetPoint(Length), so whatever GetPoint
            // returns for that index forms the closing edge.
            for (int i = 0; i < projHull.Contour.Length; i++)
            {
                var p0 = projHull.GetPoint(i);
                var p1 = projHull.GetPoint(i + 1);

                // Shoelace term; for the square (0,0),(2,0),(2,2),(0,2) the four terms are 0, 4, 4
                // and 0, summing to 8.
                area += (p0.X * p1.Y - p1.X * p0.Y);

                var a = p0.X - p1.X;
                var b = p0.Y - p1.Y;
                perimeter += Math.Sqrt(a * a + b * b);
            }
            // Halving gives 4 for that square; Abs makes the result independent of whether the
            // contour runs clockwise or counter-clockwise.
            area = Math.Abs(area * 0.5);
        }
    }

    /// <summary>
    /// Same three measures as ConvexProjectionZFeature, but all declared unitless because they are
    /// computed with PixelSize.Default.
    /// </summary>
    [GenerateIndexAccessor]
    public record ConvexProjectionZPixelFeature : IFeature
    {
        [UnitlessFeatureMember("Area (Convex)", 0, ValueDataType.Double)]
        public double Area { get; init; }

        [UnitlessFeatureMember("Circumference (Convex)", 1, ValueDataType.Double)]
        public double Perimeter { get; init; }

        [UnitlessFeatureMember("Roundness (Convex)", 2, ValueDataType.Double)]
        public double Roundness { get; init; }

        public long? GetInt64Value(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public double GetDoubleValue(int index)
        {
            return index switch
            {
                0 => this.Area,
                1 => this.Perimeter,
                2 => this.Roundness,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }

        public string GetStringValue(int index)
        {
            return index switch
            {
                0 => this.Area.ToString(CultureInfo.InvariantCulture),
                1 => this.Perimeter.ToString(CultureInfo.InvariantCulture),
                2 => this.Roundness.ToString(CultureInfo.InvariantCulture),
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }
    }

    public class ConvexProjectionZPixelFeatureDescriptor : FeatureDescriptor<ConvexProjectionZPixelFeature>
    {
        public const string ID = "calnera.analysis.features.convex-projected-properties-pixel";
        public ConvexProjectionZPixelFeatureDescriptor() : base(ID, "Convex Projection (XY/Z, Pixel)")
        {
            this.Categories = new[] { "Advanced" };
        }

        public override string Group => "Segments";

        /// <summary>
        /// Requests only Foreground, whereas the calibrated projection also requests Location; this
        /// descriptor does not query the context for a pixel size.
        /// </summary>
        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Foreground;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID == 30)
            {
                return true;
            }
            return false;
        }
        public override ConvexProjectionZPixelFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);
            if (storageObject == null)
            {
                return null;
            }
            if (storageObject.NumericTypeId != (int)ObjectType.Value3D && storageObject.NumericTypeId != (int)ObjectType.Value2D)
            {
                return null;
            }

            var mask3D = storageObject.GetRegionMask();

            // Shares the calibrated routine but passes PixelSize.Default, so values follow that
            // default rather than the object's calibration.
            ConvexProjectionZFeatureDescriptor.CalculateAreaAndPerimeter(mask3D, PixelSize.Default, out var perimeter, out var area);

            if (area <= 0)
            {
                return null;
            }

            return new ConvexProjectionZPixelFeature()
            {
                Area = area,
                Perimeter = perimeter,
                Roundness = 4.0 * Math.PI * area / (perimeter * perimeter)
            };
        }
    }

    [GenerateIndexAccessor]
    public record ConvexFeature : IFeature
    {
        [AreaFeatureMember("Surface Area (Convex)", 0)]
        public double Area { get; init; }

        [VolumeFeatureMember("Volume (Convex)", 1)]
        public double Volume { get; init; }

        /// <summary>
        /// π^(1/3)(6V)^(2/3)/A is 1 for a sphere: radius 1 gives V = 4π/3, (8π)^(2/3) = 4π^(2/3),
        /// and multiplying by π^(1/3) gives 4π, equal to A. It is computed on each read and is not
        /// part of the cached bytes.
        /// </summary>
        [UnitlessFeatureMember("Sphericity (Convex)", 2, ValueDataType.Double)]
        public double Sphericity => (Math.Pow(Math.PI, 1.0 / 3.0) * Math.Pow(6.0 * Volume, 2.0 / 3.0)) / Area;

        public long? GetInt64Value(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public double GetDoubleValue(int index)
        {
            return index switch
            {
                0 => this.Area,
                1 => this.Volume,
                2 => this.Sphericity,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }

        public string GetStringValue(int index)
        {
            return index switch
            {
                0 => this.Area.ToString(CultureInfo.InvariantCulture),
                1 => this.Volume.ToString(CultureInfo.InvariantCulture),
                2 => this.Sphericity.ToString(CultureInfo.InvariantCulture),
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }
    }

    public class ConvexFeatureDescriptor : FeatureDescriptor<ConvexFeature>, ICachableFeatureDescriptor<ConvexFeature>
    {
        public const string ID = "calnera.analysis.features.convex-properties";
        /// <summary>
        /// Written as the first byte of each cache value; both this descriptor and the pixel
        /// descriptor pass it to ValueExtractor when reading.
        /// </summary>
        internal const byte CurrentVersion = 1;
        /// <summary>
        /// One version byte plus two 8-byte doubles, 17 bytes in total.
        /// </summary>
        internal const int ResultSize = 8 + 8 + 1;

        public ConvexFeatureDescriptor() : base(ID, "Convex Hull")
        {

        }

        public override string Group => "Segments";

        public bool PixelSizeBased => true;

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Foreground | ObjectParts.Location;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID == 30)
            {
                return true;
            }
            return false;
        }

        public override ConvexFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            return FeatureCache.Instance.GetFeature(this, objectId, context, token);
        }

        public byte[]? CalculateCacheValue(IFeatureContext context, StorageObject? storageObject, CancellationToken token)
        {
            if (storageObject == null)
            {
                return null;
            }
            if (storageObject.NumericTypeId != (int)ObjectType.Value3D && storageObject.NumericTypeId != (int)ObjectType.Value2D)
            {
                return null;
            }

            // The calibrated X, Y and Z sizes scale the hull before measuring, unlike the pixel
            // descriptor's PixelSize.Default.
            var pixelSize = context.GetPixelSize(storageObject);

            var mask3D = storageObject.GetRegionMask();

            CalculateAreaAndVolume(mask3D, pixelSize, token, out var area, out var volume);
            if (volume <= 0)
            {
                return null;
            }

            return utils.ValueConverter.GetBytes(CurrentVersion, area, volume);
        }

        public ConvexFeature? CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
        {
            var extractor = new utils.ValueExtractor(cacheValue, CurrentVersion, ResultSize);

            if (!extractor.IsValid)
            {
                return null;
            }

            var area = extractor.GetDouble();
            var volume = extractor.GetDouble();

            // Cached raw numbers pass through the same Area and Volume unit wrappers as in
            // CalculateFeature, so cached and freshly computed features agree.
            return new ConvexFeature()
            {
                Area = Area.SquareMicroMeters(area).Value,
                Volume = Volume.CubicMicroMeters(volume).Value
            };
        }

        public ConvexFeature? CalculateFeature(IFeatureContext context, long objectId, CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);
            if (storageObject == null)
            {
                return null;
            }
            if (storageObject.NumericTypeId != (int)ObjectType.Value3D && storageObject.NumericTypeId != (int)ObjectType.Value2D)
            {
                return null;
            }

            var pixelSize = context.GetPixelSize(storageObject);

            var mask = storageObject.GetRegionMask();

            CalculateAreaAndVolume(mask, pixelSize, token, out var area, out var volume);
            if (volume <= 0)
            {
                return null;
            }

            return new ConvexFeature()
            {
                Area = Area.SquareMicroMeters(area).Value,
                Volume = Volume.CubicMicroMeters(volume).Value
            };
        }

        /// <summary>
        /// Builds a 3D convex hull scaled by the per-axis pixel size, then sums each triangle's
        /// Area into the surface area and its VolumeBelowTriangle into the volume. The token goes
        /// only to the hull builder; the summing loop does not check it.
        /// </summary>
        internal static void CalculateAreaAndVolume(RegionMask3D mask, PixelSize pixelSize, CancellationToken token, out double area, out double volume)
        {
            area = 0;
            volume = 0;

            var hull = RegionMask3DToConvexHullBuilder.GetConvexHull(mask, [pixelSize.X, pixelSize.Y, pixelSize.Z], token);

            // A null hull, a null point list or a single point leaves both outputs at 0, which
            // callers reject through volume <= 0.
            if (hull?.Points == null || hull.Points.Count == 1)
            {
                return;
            }

            var triangles = hull.GetTriangles();
            foreach (var triangle in triangles)
            {
                area += triangle.Area();
                volume += triangle.VolumeBelowTriangle();
            }
        }
    }
}
