using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.utils;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using Point3D = calnera.objectstore.math.Point3D;
using calnera.objectstore.regionmask;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;
using calnera.processing.execution;
using calnera.units;

namespace calnera.objectstore.featureprovider
{
    public class InnerSphereFeatureDescriptor : FeatureDescriptor<InnerSphereFeature>, ICachableFeatureDescriptor<InnerSphereFeature>
    {
        public const string ID = "calnera.analysis.features.inner-sphere";

        /// <summary>
        /// The size of the input region mask to be not exceeded. 
        /// </summary>
        public static long MaxRegionMaskSize = 1024L * 1024 * 128;
        public static int MaxRadius = 255;

        internal const byte CurrentVersion = 1;
        /// <summary>
        /// The layout is 1 + 4 × 8 = 33 bytes; readers reject any buffer whose version or size
        /// differs.
        /// </summary>
        internal const int ResultSize = 33; // 1st Byte: Version, 8 bytes CenterX, 8 bytes CenterY, 8 Bytes CenterZ, 8 bytes Radius

        public InnerSphereFeatureDescriptor()
            : base(ID, "Maximum Inscribed Sphere")
        {
        }

        public override string Group
        {
            get { return "Segments"; }
        }

        public bool PixelSizeBased
        {
            get { return true; }
        }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.RegionMask | ObjectParts.ImageStatistics;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID is ObjectTypes.Segment)
            {
                return true;
            }
            return false;
        }

        public override InnerSphereFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            return FeatureCache.Instance.GetFeature(this, objectId, context, token);
        }

        public byte[] CalculateCacheValue(IFeatureContext context, StorageObject storageObject, CancellationToken token)
        {
            if (storageObject is null || storageObject.Geometries.Count == 0)
            {
                return null; // No cache entry will be set, so we have a chance that a more complete object will be here the next time.
            }

            var regionMask = storageObject.GetRegionMask();
            if (regionMask is null)
            {
                return null; // No cache entry will be set, so we have a chance that a more complete object will be here the next time.
            }

            // An empty mask returns null without a cache entry, the same as an object that is not
            // yet complete.
            if (regionMask.IsEmpty)
            {
                return null;
            }

            PixelSize pixelSize = context.GetPixelSize(storageObject);

            Sphere sphere = CalculateSphere(regionMask, pixelSize, token);
            if (token.IsCancellationRequested || sphere is null)
            {
                return null;
            }

            // The stored center is shifted by half a pixel to the voxel middle, in the same way as
            // CalculateFeature, so cached and computed values agree.
            return ValueConverter.GetBytes(CurrentVersion, sphere.OriginX + 0.5 * pixelSize.X, sphere.OriginY + 0.5 * pixelSize.Y, sphere.OriginZ + 0.5 * pixelSize.Z, sphere.Radius);  
        }

        public InnerSphereFeature CreateFeatureFromCacheValue(IFeatureContext context, long objectId, byte[] cacheValue)
        {
            // A version or length mismatch makes the extractor invalid, so outdated entries are
            // recomputed rather than misread.
            var extractor = new ValueExtractor(cacheValue, CurrentVersion, ResultSize);
            if (!extractor.IsValid)
            {
                return null; // The Feature cannot be created from the given garbage in the cache
            }
            double centerX = extractor.GetDouble();
            double centerY = extractor.GetDouble();
            double centerZ = extractor.GetDouble();
            double radius = extractor.GetDouble();

            return new InnerSphereFeature()
            {
                CenterX = Length.Micrometers(centerX).Value,
                CenterY = Length.Micrometers(centerY).Value,
                CenterZ = Length.Micrometers(centerZ).Value,
                Radius = Length.Micrometers(radius).Value
            };
        }

        public InnerSphereFeature CalculateFeature(IFeatureContext context, long objectId, CancellationToken token)
        {
            if (context.GetObject(objectId) is not SegmentObject segmentObject || segmentObject.Geometries.Count == 0)
            {
                return null;
            }

            var regionMask = segmentObject.GetRegionMask();
            if (regionMask is null)
            {
                return null;
            }

            if (regionMask.IsEmpty)
            {
                return null;
            }

            PixelSize pixelSize = context.GetPixelSize(segmentObject);

            Sphere sphere = CalculateSphere(regionMask, pixelSize, token);
            if (token.IsCancellationRequested || sphere is null)
            {
                return null;
            }

            return new InnerSphereFeature()
            {
                CenterX = Length.Micrometers(sphere.OriginX + 0.5 * pixelSize.X).Value,
                CenterY = Length.Micrometers(sphere.OriginY + 0.5 * pixelSize.Y).Value,
                CenterZ = Length.Micrometers(sphere.OriginZ + 0.5 * pixelSize.Z).Value,
                Radius = Length.Micrometers(sphere.Radius).Value
            };
        }


        /// <summary>
        /// Computes the maximum inscribed sphere for the given 3D region mask and the pixel size
        /// </summary>
        /// <param name="regionMask">The 3D region mask</param>
        /// <param name="pixelSize">The size of a pixel in 3D</param>
        /// <param name="token">Cancellation Token</param>
        /// <returns>The sphere if it was found or null if the operation was cancelled</returns>
        internal static Sphere CalculateSphere(RegionMask3D regionMask, PixelSize pixelSize, CancellationToken token)
        {
            // The step is a fraction of the smallest pixel edge, so each erosion pass advances at
            // most one pixel along any axis; with 0.15 an axis of minimum size erodes roughly
            // every seventh pass.
            double minStep = 0.15 * pixelSize.Minimum; // Go a few steps into the region no matter how thick it is)
            double residualX = 0.0;
            double residualY = 0.0;
            double residualZ = 0.0;
            double residualD = 0.0;

            // The center is the midpoint of the mask's bounding box in physical units; it is only
            // a tie-breaking hint and need not lie inside the object.
            Point3D center = new Point3D(0.5 * (regionMask.X1 + regionMask.X2) * pixelSize.X,
                                         0.5 * (regionMask.Y1 + regionMask.Y2) * pixelSize.Y,
                                         0.5 * (regionMask.Z1 + regionMask.Z2) * pixelSize.Z
                                        ); // The center of the given regionMask

            // Erode least once to make sure the Center is inside
            RegionMask3D lastErosion;
            RegionMask3D erosion = regionMask;
            do
            {
                if (token.IsCancellationRequested)
                {
                    return null;
                }
                // The last non-empty erosion is kept, because the loop ends only once the newest
                // erosion has become empty.
                lastErosion = erosion;

                residualX += minStep;
                residualY += minStep;
                residualZ += minStep;
                residualD += minStep;

                int intResidualX = 0;
                int intResidualY = 0;
                int intResidualZ = 0;
                // Each axis erodes by one pixel only when its accumulated distance reaches that
                // axis's pixel size, so anisotropic voxels erode at the same physical rate.
                // Example: X = 0.1 and Z = 0.3 with step 0.015 erodes X every 7 passes and Z every
                // 20.
                if (residualX >= pixelSize.X)
                {
                    residualX = 0.0;
                    intResidualX = 1;
                }
                if (residualY >= pixelSize.Y)
                {
                    residualY = 0.0;
                    intResidualY = 1;
                }
                if (residualZ >= pixelSize.Z)
                {
                    residualZ = 0.0;
                    intResidualZ = 1;
                }

                // A pass with no axis due still calls Erosion with zero radii; the loop only stops
                // once some later pass actually empties the mask.
                erosion = RegionMaskOperations3D.Erosion(lastErosion, intResidualX, intResidualY, intResidualZ, token);
            } while (!erosion.IsEmpty);

            if (token.IsCancellationRequested)
            {
                return null;
            }

            // The final step emptied the mask, so it is taken back and residualD becomes the
            // distance the kept erosion survived.
            residualD -= minStep;
            // Progress counts the erosion passes the kept mask survived. Example: residualD 0.45
            // with step 0.15 gives 3.
            int Progress = (int)Math.Ceiling(residualD / minStep);

            // A thick object is searched only among the centers left in the last erosion, with a
            // fixed two-pixel border, instead of over the whole original mask.
            if (Progress > MaxRadius)
            {
                // Now the diameter is specified with finer precision
                int borderX = 2;
                int borderY = 2;
                int borderZ = 2;
                Sphere sphere;
                // The size is computed in long so that large masks plus borders cannot overflow
                // int before the comparison against MaxRegionMaskSize.
                if ((((long)lastErosion.SizeX + 2 * borderX) * (lastErosion.SizeY + 2 * borderY) * (lastErosion.SizeZ + 2 * borderZ)) > MaxRegionMaskSize)
                {
                    // Here the eroded mask serves both as the region and as the candidate set, so
                    // the tiled search runs on the eroded shape.
                    sphere = CalculateTiledSphere(lastErosion, lastErosion, center, pixelSize, borderX, borderY, borderZ, token);
                }
                else
                {
                    GeometryBounds candidateBounds = new GeometryBounds
                    {
                        X1 = lastErosion.X1 - borderX,
                        X2 = lastErosion.X2 + borderX,
                        Y1 = lastErosion.Y1 - borderY,
                        Y2 = lastErosion.Y2 + borderY,
                        Z1 = lastErosion.Z1 - borderZ,
                        Z2 = lastErosion.Z2 + borderZ
                    };

                    sphere = CalculateSphere(lastErosion, center, candidateBounds, pixelSize, token);
                }

                if (token.IsCancellationRequested || sphere is null)
                {
                    return null;
                }

                // The result is not optimal, since every pixel will also be a possible center
                sphere.Radius += residualD;
                return sphere;
            }
            else
            {
                // Let the border be large enough, so that no result within this diameter comes from the border
                int borderX = (int)Math.Ceiling(residualD / pixelSize.X) + 1;
                int borderY = (int)Math.Ceiling(residualD / pixelSize.Y) + 1;
                int borderZ = (int)Math.Ceiling(residualD / pixelSize.Z) + 1;

                if ((((long)lastErosion.SizeX + 2 * borderX) * (lastErosion.SizeY + 2 * borderY) * (lastErosion.SizeZ + 2 * borderZ)) > MaxRegionMaskSize)
                {
                    // We have to split the problem into tiles that will slightly overlap, so that the result should be the same
                    return CalculateTiledSphere(regionMask, lastErosion, center, pixelSize, borderX, borderY, borderZ, token);
                }
                else
                {
                    GeometryBounds candidateBounds = new GeometryBounds
                    {
                        X1 = lastErosion.X1 - borderX,
                        X2 = lastErosion.X2 + borderX,
                        Y1 = lastErosion.Y1 - borderY,
                        Y2 = lastErosion.Y2 + borderY,
                        Z1 = lastErosion.Z1 - borderZ,
                        Z2 = lastErosion.Z2 + borderZ
                    };
                    return CalculateSphere(regionMask, center, candidateBounds, pixelSize, token);
                }
            }
        }

        /// <summary>
        /// Computes the maximum inscribed sphere for the given 3D region mask and the pixel size by splitting the region in smaller tiles.
        /// </summary>
        /// <remarks>
        /// The tiles will slightly overly, so that the result should be the same as if the entire region would be computed at once. <br/>
        /// The inner sphere has an offset from the real inner sphere which is at maximum 0.0001 * pixelSize.Minimum
        /// </remarks>
        /// <param name="regionMask">The 3D region mask</param>
        /// <param name="candidates">The bounds with possible centers for the result, making sure the bounds are not violated</param>
        /// <param name="center">The point which resembles the approximate center of the results</param>
        /// <param name="pixelSize">The size of a pixel in 3D</param>
        /// <param name="borderX">Overlap width in terms of pixels</param>
        /// <param name="borderY">Overlap height in terms of pixels</param>
        /// <param name="borderZ">Overlap depth in terms of pixels</param>
        /// <param name="token">Cancellation Token</param>
        /// <returns>The sphere if it was found or null if the operation was cancelled</returns>
        private static Sphere CalculateTiledSphere(RegionMask3D regionMask, RegionMask3D candidates, Point3D center, PixelSize pixelSize, int borderX, int borderY, int borderZ, CancellationToken token)
        {
            // A sphere within this tolerance of the best radius counts as a tie, and ties go to
            // the center closest to the hint.
            double tolerance = 0.0001 * pixelSize.Minimum;
            Sphere result = null;
            // Neighboring tiles overlap by the border, so one center can be evaluated in more than
            // one tile.
            foreach (var tile in GetTiles(candidates, borderX, borderY, borderZ))
            {
                Sphere sphere = CalculateSphere(regionMask, center, tile, pixelSize, token);
                if (token.IsCancellationRequested)
                {
                    return null;
                }
                if (sphere is not null)
                {
                    // A tile that returns null is skipped; if every tile does, the result stays
                    // null.
                    if (result is null)
                    {
                        result = sphere;
                    }
                    else if (sphere.Radius > result.Radius)
                    {
                        result = sphere;
                    }
                    else if (sphere.Radius > (result.Radius - tolerance) && Distance(sphere, center) < Distance(result, center))
                    {
                        // Take the value that has its center closer to the given center as an approximation.
                        result = sphere;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This returns the squared distance, which is enough for comparing distances without a
        /// square root.
        /// </summary>
        private static double Distance(Sphere sphere, Point3D center)
        {
            double dx = sphere.OriginX - center.X;
            double dy = sphere.OriginY - center.Y;
            double dz = sphere.OriginZ - center.Z;
            return dx * dx + dy * dy + dz * dz;
        }

        private static IEnumerable<GeometryBounds> GetTiles(RegionMask3D candidates, int borderX, int borderY, int borderZ)
        {
            // The minimum tile count is the padded volume divided by the size limit, rounded up.
            // Example: 300 million voxels with a limit of 134,217,728 gives 3.
            int MaxNumberOfSplits = (int)Math.Ceiling(((double)(candidates.SizeX + 2 * borderX)) * (candidates.SizeY + 2 * borderY) * (candidates.SizeZ + 2 * borderZ) / MaxRegionMaskSize);
            var splits = Compute3DSplits(candidates, MaxNumberOfSplits);

            // Fractional part sizes are used so that the integer tile starts spread any remainder
            // evenly; the last tile in each axis ends exactly at the candidate size.
            double partWidth = candidates.SizeX / (double)splits[0];
            double partHeight = candidates.SizeY / (double)splits[1];
            double partDepth = candidates.SizeZ / (double)splits[2];

            for (int zi = 0; zi < splits[2]; ++zi)
            {
                int z = (int)(zi * partDepth);
                int depth = ((zi < splits[2] - 1) ? (int)((zi + 1) * partDepth) : candidates.SizeZ) - z;
                for (int yi = 0; yi < splits[1]; ++yi)
                {
                    int y = (int)(yi * partHeight);
                    int height = ((yi < splits[1] - 1) ? (int)((yi + 1) * partHeight) : candidates.SizeY) - y;
                    for (int xi = 0; xi < splits[0]; ++xi) 
                    {
                        int x = (int)(xi * partWidth);
                        int width = ((xi < splits[0] - 1) ? (int)((xi + 1) * partWidth) : candidates.SizeX) - x;
                        // Each tile is one candidate slab widened by the border on every side, so
                        // neighboring tiles overlap by twice the border.
                        yield return new GeometryBounds
                        {
                            X1 = candidates.X1 + x - borderX,
                            X2 = candidates.X1 + x + width - 1 + borderX,
                            Y1 = candidates.Y1 + y - borderY,
                            Y2 = candidates.Y1 + y + height - 1 + borderY,
                            Z1 = candidates.Z1 + z - borderZ,
                            Z2 = candidates.Z1 + z + depth - 1 + borderZ
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Calculates a good splitting strategy to make sure that the number of splits is at least as large as the requested number
        /// </summary>
        /// <param name="candidates">The candidate region</param>
        /// <param name="requestedNumberOfSplits">The number of splits that are expected</param>
        /// <returns>List with to dimension/split-count pairs</returns>
        private static int[] Compute3DSplits(RegionMask3D candidates, long requestedNumberOfSplits)
        {
            int[] splits = { 1, 1, 1 };
            int[] sizes = { candidates.SizeX, candidates.SizeY, candidates.SizeZ };

            // The axis with the largest current part is halved each round, so split counts are
            // powers of two and their product may exceed the request. Example: a request of 3
            // yields a total of 4.
            while (((long)splits[0] * splits[1] * splits[2]) < requestedNumberOfSplits)
            {
                int index = 0;
                for (int i = 1; i < 3; ++i)
                {
                    if (sizes[index] < sizes[i])
                    {
                        index = i;
                    }
                }

                // When parts are equal, the earlier axis wins, because only a strictly larger size
                // changes the index.
                splits[index] = splits[index] * 2;
                sizes[0] = candidates.SizeX / splits[0];
                sizes[1] = candidates.SizeY / splits[1];
                sizes[2] = candidates.SizeZ / splits[2];
            }

            return splits;
        }

        /// <summary>
        /// Computes the maximum inscribed sphere for the given 3D region mask and the pixel size, given a point inside and being the approximate center of the sphere
        /// </summary>
        /// <remarks>
        /// The final sphere will possibly touch the border of the bounds defining the tile that is used.
        /// </remarks>
        /// <param name="regionMask">The 3D region mask</param>
        /// <param name="center">The point which resembles the approximate center of the results</param>
        /// <param name="bounds">The bounds with possible centers for the result, making sure the bounds are not violated</param>
        /// <param name="pixelSize">The size of a pixel in 3D</param>
        /// <param name="token">Cancellation Token</param>
        /// <returns>The sphere if it was found or null if the operation was cancelled</returns>
        private static Sphere CalculateSphere(RegionMask3D regionMask, Point3D center, GeometryBounds bounds, PixelSize pixelSize, CancellationToken token)
        {
            // The search bounds are clamped to the mask plus a one-pixel frame, so tiles or
            // borders that extend past the object allocate no unneeded buffer.
            var borders = new GeometryBounds
            {
                X1 = regionMask.X1 - 1,
                X2 = regionMask.X2 + 1,
                Y1 = regionMask.Y1 - 1,
                Y2 = regionMask.Y2 + 1,
                Z1 = regionMask.Z1 - 1,
                Z2 = regionMask.Z2 + 1
            };
            GeometryBounds.Intersects(bounds, borders, out bounds);

            // The block has a one-pixel frame around the bounds, from -1 to Size, so the buffer
            // holds (Size + 2) values on each axis.
            var block = new ProcessingBlock
            {
                Type = PixelType.UInt8,
                Bounds = new BlockBounds
                {
                    PixelSizeX = pixelSize.X,
                    PixelSizeY = pixelSize.Y,
                    PixelSizeZ = pixelSize.Z,
                    T = 0,
                    X1 = -1,
                    X2 = bounds.SizeX,
                    Y1 = -1,
                    Y2 = bounds.SizeY,
                    Z1 = -1,
                    Z2 = bounds.SizeZ
                },
                Buffer = new byte[((long)bounds.SizeX + 2) * ((long)bounds.SizeY + 2) * (bounds.SizeZ + 2)]
            };

            var regionBounds = new GeometryBounds
            {
                X1 = bounds.X1 - 1,
                X2 = bounds.X2 + 1,
                Y1 = bounds.Y1 - 1,
                Y2 = bounds.Y2 + 1,
                Z1 = bounds.Z1 - 1,
                Z2 = bounds.Z2 + 1
            };
            RegionMask3D cropped = RegionMaskOperations3D.Crop(regionMask, bounds);

            // Everything starts at 255 and FillInBuffer writes 0 where the cropped mask lies,
            // including the frame, so a sphere touching the tile edge sees the tile border as
            // background.
            (block.Buffer as byte[]).AsSpan().Fill((byte)255); // net48 has no Array.Fill

            // A false return from FillInBuffer aborts and yields null.
            if (!RegionMaskOperations3D.FillInBuffer(cropped, regionBounds, block.Buffer as byte[], 0, (byte)0, token))
            {
                return null;
            }
            if (token.IsCancellationRequested)
            {
                return null;
            }

            // Translate into the origin of the block
            double offsetX = bounds.X1 * pixelSize.X;
            double offsetY = bounds.Y1 * pixelSize.Y;
            double offsetZ = bounds.Z1 * pixelSize.Z;

            var settings = new InnerSphereSettings()
            {
                CenterX = center.X - offsetX,
                CenterY = center.Y - offsetY,
                CenterZ = center.Z - offsetZ
            };


            var spheres = ProcessingExecutor.Evaluate<Sphere>(ImageEvaluationIdentifiers.InnerSphereEvaluatorId, [settings], block, block.Bounds, new NullProgressMonitor(token), 1);

            var sphere = spheres?.FirstOrDefault();
            if (token.IsCancellationRequested || sphere is null)
            {
                return null;
            }

            sphere.OriginX += offsetX;
            sphere.OriginY += offsetY;
            sphere.OriginZ += offsetZ;
            return sphere;
        }
    }
}
