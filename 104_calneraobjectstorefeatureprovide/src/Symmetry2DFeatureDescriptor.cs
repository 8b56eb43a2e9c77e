/*
 * Computes a 2D symmetry measure for segments and region masks and caches it as bytes.
 * CalculateFeature takes the object's geometric centroid and the largest distance from it to the
 * convex hull of the Z-projected mask. It then walks each Z plane of the mask and hands the mask
 * to a calculator made for the pixel type, adding the pixels too when the channel is zero or
 * above. Every plane adds into one SymmetryStatistics, and planes with a side over MaxTileSize are
 * split into tiles. The pooled sums then give the mean vector's length, its orientation and a
 * spread.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using Point2D = calnera.objectstore.math.Point2D; // the hull contour and Distance are math.Point2D (geometry has another)
using calnera.objectstore.regionmask;
using calnera.units;
using System;
using System.Drawing;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
	public class Symmetry2DFeatureDescriptor : FeatureDescriptor<Symmetry2DFeature>,
        ICustomFeatureDescriptor<Symmetry2DFeature>,
        IChannelFeatureDescriptor<Symmetry2DFeature>,
        ICachableFeatureDescriptor<Symmetry2DFeature>
    {
        /// <summary>
        /// Largest width or height, in pixels, read into one buffer. It is a public static field,
        /// so changing it affects every descriptor, and planes with a larger side go through the
        /// tiled path.
        /// </summary>
        public static int MaxTileSize = 4096;

        private const byte CurrentVersion = 1;
        /// <summary>
        /// 25 bytes: the version byte plus three 8-byte doubles, matching what CalculateCacheValue
        /// writes.
        /// </summary>
        private const int ResultSize = 1 + 3 * 8;

        public Symmetry2DFeatureDescriptor(string featureId, string name, int channel, int radial, int angular)
            : base(featureId, name)
        {
            Channel = channel;
            RadialDependency = radial;
            AngularDependency = angular;

            // Descriptors start in the Advanced category, and the factory clears this for some
            // default instances.
            this.Categories = new[] { "Advanced" };
        }

        public override string Group
        {
            get { return "Segments"; }
        }

        public int Channel { get; }

        public int RadialDependency { get; set; }

        public int AngularDependency { get; set; }

        public bool CanRename { get { return false; } }

        public override bool IntensityBased
        {
            // Channel -1 is the shape-only mode, which reads no pixels.
            get { return Channel >= 0; }
        }

        public string FactoryID
        {
            get { return Symmetry2DFeatureDescriptorFactory.ID; }
        }

        public bool PixelSizeBased
        {
            get { return true; }
        }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.BoundingBoxShape | ObjectParts.BoundingBoxIntensity;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            // These are the same four object types CalculateFeature accepts; any other type gets
            // null there.
            return objectTypeID == (byte)ObjectType.GeometricRegionMask || objectTypeID == (byte)ObjectType.Segment ||
                objectTypeID == (byte)ObjectType.RegionMask || objectTypeID == (byte)ObjectType.CompositeRegionMask;
        }

        public override Symmetry2DFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // Goes through the shared feature cache instead of calling CalculateFeature directly.
            return FeatureCache.Instance.GetFeature(this, objectId, context, token);
        }

        CustomFeatureParameter ICustomFeatureDescriptor<Symmetry2DFeature>.Parameter
        {
            get
            {
                // A fresh parameter is built from the current values on each read, so later
                // changes to RadialDependency or AngularDependency show up in it.
                return new Symmetry2DFeatureParameter
                {
                    Channel = this.Channel,
                    RadialDependency = this.RadialDependency,
                    AngularDependency = this.AngularDependency
                };
            }
        }

        /// <summary>
        /// Does nothing, because names are derived from the parameters and CanRename reports false.
        /// </summary>
        public void Rename(string name)
        {
        }

        public override bool IsScopeSupported(ScopeDescription scope)
        {
            // Shape-only descriptors fit any scope. Intensity ones need a scope with more channels
            // than the index, e.g. Channel 2 needs at least 3.
            if (Channel < 0)
                return true;

            if (scope == null)
                return false;

            return (scope.Channels > Channel);
        }

        #region Cache

        public byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject, CancellationToken token)
        {
            var feature = CalculateFeature(context, storageObject, token);
            if (feature == null)
                return null;

            // Written in the order version, Length, Orientation, SD, which is the order
            // CreateFeatureFromCacheValue reads the doubles back. A null feature gives null
            // instead of bytes.
            var bytes = featureprovider.utils.ValueConverter.GetBytes(CurrentVersion, feature.Length, feature.Orientation, feature.SD);
            return bytes;
        }

        public Symmetry2DFeature CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
        {
            // The value is checked against CurrentVersion and ResultSize, and bytes that fail the
            // check give null.
            var ve = new featureprovider.utils.ValueExtractor(cacheValue, CurrentVersion, ResultSize);
            if (!ve.IsValid)
            {
                return null;
            }

            // Object initializers run left to right, so the three GetDouble calls fill Length,
            // Orientation and SD in the order they were written.
            return new Symmetry2DFeature
            {
                Length = ve.GetDouble(),
                Orientation = ve.GetDouble(),
                SD = ve.GetDouble(),
            };
        }

        #endregion

        public Symmetry2DFeature CalculateFeature(IFeatureContext context, long objectId, CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);
            return CalculateFeature(context, storageObject, token);
        }

        private Symmetry2DFeature CalculateFeature(IFeatureContext context, StorageObject storageObject, CancellationToken token)
        {
            if (storageObject == null)
                return null;

            if (storageObject.NumericTypeId != (byte)ObjectType.Segment &&
                storageObject.NumericTypeId != (byte)ObjectType.RegionMask &&
                storageObject.NumericTypeId != (byte)ObjectType.CompositeRegionMask &&
                storageObject.NumericTypeId != (byte)ObjectType.GeometricRegionMask)
                return null;

            
            var documentScope = context.GetDocumentScope(storageObject);
            if (documentScope == null)
                return null;

            // -1 is the shape mode. Any other negative index, or one at or beyond the document's
            // channel count, gives null.
            if (Channel < -1 || Channel >= documentScope.Bounds.SizeC)
                return null;

            // Reuses the registered centroid feature. If it is missing, or the work is cancelled,
            // there is no center and the result is null.
            var centerFeatureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.geometric-centroid");
            if (centerFeatureDescriptor == null)
                return null;

            var centerFeature = centerFeatureDescriptor.CreateInstance(context, storageObject.Id, token) as CenterFeature;
            if (centerFeature == null || token.IsCancellationRequested)
                return null;

            // The centroid is converted from pixels to physical units by scaling each axis by its
            // pixel size, e.g. pixel (10, 4) with sizes 0.5 and 2 gives (5, 8).
            var center = new Point2D(centerFeature.PixelX * documentScope.PixelSize.X, centerFeature.PixelY * documentScope.PixelSize.Y);

            var regionMaskZStack = storageObject.GetRegionMask();
            if (regionMaskZStack == null || regionMaskZStack.IsEmpty)
                return null;

            // One hull of the Z projection covers all planes at once. The pixel sizes are passed
            // so that its contour can be measured against the scaled center.
            var convexhull2D = RegionMaskToConvexHullBuilder.GetConvexHull(RegionMaskOperations3D.ZProjection(regionMaskZStack), false, new[]
            {
                documentScope.PixelSize.X, documentScope.PixelSize.Y, documentScope.PixelSize.Z
            });
            // maxRadius becomes the greatest center-to-hull distance and is passed to the
            // calculator for every plane and tile.
            var maxRadius = 0.0;
            foreach (var point in convexhull2D.Contour)
            {
                maxRadius = Math.Max(maxRadius, Point2D.Distance(point, center));
            }


            // Used as the plane count at the object's first time point. Planes outside 0 to
            // sizeT-1 are cleared instead of read.
            var sizeT = documentScope.GetSizeZ(storageObject.Bounds.T1);

            var stats = new SymmetryStatistics();

            var pixelAccessor = PixelAccessor.Get2D(documentScope, null);
            // One calculator matching the document's pixel type is made once and reused for every
            // plane.
            var symmetryCalculator = documentScope.PixelType.Info().CreateNativeInstance<ISymmetryCalculator>(typeof(SymmetryCalculator<>));
            for (int z = regionMaskZStack.Z1; z <= regionMaskZStack.Z2; z++)
            {
	            var regionMask = regionMaskZStack.GetRegionMask(z);

                if (this.Channel >= 0)
                {
                    // A plane within MaxTileSize on both sides is read whole into a buffer sized
                    // to its mask bounds.
                    if ((regionMask.Bounds.SizeX <= MaxTileSize) && (regionMask.Bounds.SizeY <= MaxTileSize))
                    {
                        using (var imageBuffer = ImageBuffer.CreateNative(documentScope.PixelType, regionMask.Bounds.SizeX, regionMask.Bounds.SizeY))
                        {
                            imageBuffer.Allocate();

                            var region = new Rectangle(regionMask.Bounds.X1, regionMask.Bounds.Y1, regionMask.Bounds.SizeX, regionMask.Bounds.SizeY);

                            if (z >= 0 && z < sizeT)
                            {
                                pixelAccessor.ReadImage(documentScope.Bounds.Bounds2D, region, imageBuffer, storageObject.Bounds.T1, z, this.Channel);
                            }
                            else
                            {
                                imageBuffer.Clear();
                            }

                            var imageStats = this.ComputeSymmetry(symmetryCalculator, regionMask, imageBuffer, centerFeature, maxRadius, documentScope.PixelSize);

                            // Sums are added rather than averaged, so all planes and tiles pool
                            // into one weighted population before any mean is taken.
                            stats.RealSum += imageStats.RealSum;
                            stats.RealSquaredSum += imageStats.RealSquaredSum;
                            stats.ImaginarySum += imageStats.ImaginarySum;
                            stats.ImaginarySquaredSum += imageStats.ImaginarySquaredSum;
                            stats.WeightSum += imageStats.WeightSum;
                        }
                    }
                    else
                    {
                        // Example: SizeX 10000 gives ceil(10000/4096) = 3 tiles of ceil(10000/3) =
                        // 3334 pixels, while a side within the limit stays one tile of full size.
                        // Math.Max keeps at least one tile.
                        var tileCountX = Math.Max(1, (int)Math.Ceiling((double)regionMask.Bounds.SizeX / MaxTileSize));
                        var tileCountY = Math.Max(1, (int)Math.Ceiling((double)regionMask.Bounds.SizeY / MaxTileSize));

                        var tileSizeX = (int)Math.Ceiling((double)regionMask.Bounds.SizeX / tileCountX);
                        var tileSizeY = (int)Math.Ceiling((double)regionMask.Bounds.SizeY / tileCountY);

                        // One buffer of tile size is reused for every tile of the plane.
                        using (var imageBuffer = ImageBuffer.CreateNative(documentScope.PixelType, tileSizeX, tileSizeY))
                        {
                            imageBuffer.Allocate();
                                                        
                            var x = regionMask.Bounds.X1;

                            for (var ix = 0; ix < tileCountX; ix++)
                            {
                                var y = regionMask.Bounds.Y1;

                                for (var iy = 0; iy < tileCountY; iy++)
                                {
                                    // In the example, tiles start at X1, X1+3334 and X1+6668. The
                                    // last window reaches past the mask, so the read region takes
                                    // its size from the cropped mask.
                                    var subRegionMask = RegionMaskOperations.Crop(regionMask, new Bounds2D(x, y, x + tileSizeX - 1, y + tileSizeY - 1));

                                    var region = new Rectangle(x, y, subRegionMask.Bounds.SizeX, subRegionMask.Bounds.SizeY);

                                    if (z >= 0 && z < sizeT)
                                    {
                                        pixelAccessor.ReadImage(documentScope.Bounds.Bounds2D, region, imageBuffer, storageObject.Bounds.T1, z, this.Channel);
                                    }
                                    else
                                    {
                                        imageBuffer.Clear();
                                    }

                                    var imageStats = this.ComputeSymmetry(symmetryCalculator, subRegionMask, imageBuffer, centerFeature, maxRadius, documentScope.PixelSize);

                                    stats.RealSum += imageStats.RealSum;
                                    stats.RealSquaredSum += imageStats.RealSquaredSum;
                                    stats.ImaginarySum += imageStats.ImaginarySum;
                                    stats.ImaginarySquaredSum += imageStats.ImaginarySquaredSum;
                                    stats.WeightSum += imageStats.WeightSum;

                                    // y is reset at the top of each outer pass, so the tiles go
                                    // down one column before moving right.
                                    y += tileSizeY;
                                }

                                x += tileSizeX;
                            }
                        }
                    }
                }
                else
                {
                    // Shape mode passes no image buffer, so only the mask reaches the calculator.
                    var imageStats = this.ComputeSymmetry(symmetryCalculator, regionMask, null, centerFeature, maxRadius, documentScope.PixelSize);

                    stats.RealSum += imageStats.RealSum;
                    stats.RealSquaredSum += imageStats.RealSquaredSum;
                    stats.ImaginarySum += imageStats.ImaginarySum;
                    stats.ImaginarySquaredSum += imageStats.ImaginarySquaredSum;
                    stats.WeightSum += imageStats.WeightSum;
                }
            }

            // True only for a nonzero weight sum, so a weight sum of zero or NaN goes to the NaN
            // result.
            if (stats.WeightSum < 0 || stats.WeightSum > 0)
            {
                var realMean = stats.RealSum / stats.WeightSum;
                var realDeviation = this.GetSD(stats.RealSum, stats.RealSquaredSum, stats.WeightSum);

                var imaginaryMean = stats.ImaginarySum / stats.WeightSum;
                var imaginaryDeviation = this.GetSD(stats.ImaginarySum, stats.ImaginarySquaredSum, stats.WeightSum);

                // Length is the magnitude of the mean complex value, e.g. means 0.3 and 0.4 give
                // 0.5.
                var length = Math.Sqrt(realMean * realMean + imaginaryMean * imaginaryMean);

                // Orientation divides the mean's angle by AngularDependency, e.g. an atan2 of pi/2
                // with angular 2 gives pi/4. It is 0 when AngularDependency is not positive or the
                // length is at most 1e-6. SD combines the two component deviations as a vector
                // length.
                return new Symmetry2DFeature { Length = length, Orientation = ((this.AngularDependency > 0) && (length > 1e-6)) ? (Angle.Radians(Math.Atan2(imaginaryMean, realMean) / this.AngularDependency).Value) : 0.0, SD = Math.Sqrt(realDeviation * realDeviation + imaginaryDeviation * imaginaryDeviation) };
            }

            // No weight at all, e.g. when every plane's mask is empty, gives NaN in every member
            // instead of null.
            return new Symmetry2DFeature { Length = double.NaN, Orientation = double.NaN, SD = double.NaN };
        }

        /// <summary>
        /// Weighted standard deviation from sums as sqrt(E[x^2] - E[x]^2), e.g. sum 4, squared sum
        /// 10 and weight 2 give sqrt(5 - 4) = 1.
        /// </summary>
        private double GetSD(double sum, double squaredSum, double weightSum)
        {
            squaredSum /= weightSum;
            sum /= weightSum;
            var sqrt = squaredSum - sum * sum;
            // Rounding can leave the variance slightly negative. That case and NaN both give 0.
            if (!(sqrt > 0))
                return 0;

            return Math.Sqrt(sqrt);
        }

        private SymmetryStatistics ComputeSymmetry(ISymmetryCalculator calculator, RegionMask regionMask, ImageBuffer imageBuffer, CenterFeature centroid, double maxRadius, PixelSize pixelSize)
        {
            var stats = new SymmetryStatistics();

            var region = regionMask.Bounds;
            // An empty mask leaves all sums at zero, so it adds nothing to the pooled totals.
            if (regionMask.IsEmpty)
                return stats;

            calculator.ComputeSymmetry(this.RadialDependency, this.AngularDependency, stats, centroid, maxRadius, pixelSize, regionMask, region, imageBuffer);

            return stats;
        }
    }


    internal partial class SymmetryCalculator<TPixelType> : ISymmetryCalculator where TPixelType : unmanaged, IPixel<TPixelType>
    {
    }

    /// <summary>
    /// Running sums filled by the calculator. The real and imaginary parts each keep a sum and a
    /// sum of squares, next to one total weight.
    /// </summary>
    internal class SymmetryStatistics
    {
        public double RealSum;
        public double RealSquaredSum;
        public double ImaginarySum;
        public double ImaginarySquaredSum;
        public double WeightSum;
    }
}
