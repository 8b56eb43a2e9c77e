/*
 * Computes an oriented 3D bounding box feature for a stored object: three side lengths, a center
 * and three rotation angles. CreateInstance picks a source by object type: segment objects use
 * their region mask, trace objects use a mask built from their trace layout, and other objects, or
 * traces whose layout has no trace, use their axis-aligned bounds. Mask-based boxes are rasterised
 * into a byte block, shrunk first when too large, and handed to the library's oriented bounding
 * box evaluator. Each successful path ends in CreateVectorBasedFeature, which reads the three box
 * vectors as short, middle and long and turns them into lengths and angles in degrees.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using Point3D = calnera.objectstore.math.Point3D;
using calnera.objectstore.regionmask;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using calnera.units;
using System;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
    public class Oriented3DBoundingBoxFeatureDescriptor : FeatureDescriptor<Oriented3DBoundingBoxFeature>
    {
        public const string ID = "calnera.analysis.features.oriented-bounding-box-3d";
        /// <summary>
        /// Voxel limit for the mask handed to the evaluator: 256 × 1024 × 1024 = 268,435,456.
        /// </summary>
        private const long MaxRegionMaskSize = 256 * 1024 * 1024;
        /// <summary>
        /// Lower limit per axis when shrinking: an axis is not zoomed below 32 voxels, or below its
        /// own size if that is already smaller.
        /// </summary>
        private const int MinDimSize = 32;

        public Oriented3DBoundingBoxFeatureDescriptor() :
                base(
                    ID,
                   "3D Oriented Bounds")
        {
        }

        public override Oriented3DBoundingBoxFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // An unknown object id gives no feature; without a document scope PixelSize.Default
            // scales every size and center.
            var storageObject = context.GetObject(objectId);
            if (storageObject == null)
                return null;

            var documentImage = context.GetDocumentScope(storageObject);
            var pixelSize = documentImage?.PixelSize ?? PixelSize.Default;

            if (storageObject is SegmentObject segmentObject)
            {
                return CreateSegmentFeatureInstance(segmentObject, pixelSize, token);
            }

            // check for line
            if (storageObject is TraceObject traceObject)
            {
                return CreateTraceFeatureInstance(context, objectId, traceObject, pixelSize, token);
            }

            return CreateBoundsBasedFeatureInstance(storageObject, pixelSize);
        }

        /// <summary>
        /// Bounds feed the axis-aligned path and the centre and Z fallbacks, and TraceLayout lets
        /// trace objects build their mask.
        /// </summary>
        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Bounds | ObjectParts.TraceLayout;
        }

        private Oriented3DBoundingBoxFeature CreateBoundsBasedFeatureInstance(StorageObject storageObject, PixelSize pixelSize)
        {
            var center = CalculateCenter(storageObject, pixelSize);
            Vector3D[] vectors =
            [
                CreateRightVector(storageObject, pixelSize),
                CreateDownVector(storageObject, pixelSize),
                CreateForwardVector(storageObject, pixelSize),
            ];

            // Sorting by length puts the longest extent last, where CreateVectorBasedFeature
            // expects it; extents 10 × 4 × 2 at pixel size 1 come out ordered Z, Y, X.
            vectors = vectors.OrderBy(vector => vector.Length).ToArray();

            return CreateVectorBasedFeature(center, vectors);
        }

        private Vector3D CreateRightVector(StorageObject storageObject, PixelSize pixelSize)
        {
            return new Vector3D((float)(storageObject.Bounds.SizeX * pixelSize.X), 0, 0);
        }

        private Vector3D CreateDownVector(StorageObject storageObject, PixelSize pixelSize)
        {
            return new Vector3D(0, (float)(storageObject.Bounds.SizeY * pixelSize.Y), 0);
        }

        private Vector3D CreateForwardVector(StorageObject storageObject, PixelSize pixelSize)
        {
            return new Vector3D(0, 0, (float)(storageObject.Bounds.SizeZ * pixelSize.Z));
        }

        private static Point3D CalculateCenter(StorageObject storageObject, PixelSize pixelSize)
        {
            // Each center coordinate is the bounds midpoint scaled by pixel size, e.g. X1 = 10, X2
            // = 20 with pixel size X 0.5 gives 15 × 0.5 = 7.5.
            return new((float)((storageObject.Bounds.X1 + storageObject.Bounds.X2) * 0.5 * pixelSize.X),
                       (float)((storageObject.Bounds.Y1 + storageObject.Bounds.Y2) * 0.5 * pixelSize.Y),
                       (float)((storageObject.Bounds.Z1 + storageObject.Bounds.Z2) * 0.5 * pixelSize.Z));
        }

        private Oriented3DBoundingBoxFeature CreateSegmentFeatureInstance(StorageObject storageObject, PixelSize pixelSize, CancellationToken token)
        {
            var regionMask = storageObject.GetRegionMask();
            return CreateRegionMaskBasedFeature(regionMask, storageObject, pixelSize, token);
        }

        private Oriented3DBoundingBoxFeature CreateTraceFeatureInstance(IFeatureContext context, long objectId, TraceObject traceObject, PixelSize pixelSize, CancellationToken token)
        {
            // A missing layout is loaded through the commands and stored on the object so later
            // calls reuse it; if none exists there is no feature.
            if (traceObject.Layout == null)
            {
                var layout = traceObject.Layout ?? context.GetCommands().GetTraceLayout(objectId);
                if (layout == null)
                    return null;

                traceObject.Layout = layout;
            }

            // A layout without a trace falls back to the axis-aligned bounds box.
            if (traceObject.Layout.Trace == null)
            {
                return CreateBoundsBasedFeatureInstance(traceObject, pixelSize);
            }

            // The builder receives the pixel sizes in X, Y, Z order.
            var regionMask = new TraceRegionMaskBuilder([pixelSize.X, pixelSize.Y, pixelSize.Z]).GetRegionMask(traceObject.Layout.Trace);
            return CreateRegionMaskBasedFeature(regionMask, traceObject, pixelSize, token);
        }

        private Oriented3DBoundingBoxFeature CreateRegionMaskBasedFeature(RegionMask3D regionMask, StorageObject storageObject, PixelSize pixelSize, CancellationToken token)
        {
            if (regionMask.IsEmpty)
                return null;

            // The cast on the first factor makes the whole product double, so large masks cannot
            // overflow int here.
            var size = (double) regionMask.SizeX * regionMask.SizeY * regionMask.SizeZ;

            // zoom out of the region mask of the library evaluator is crashing otherwise
            if (size > MaxRegionMaskSize)
            {
                // The factor is applied to each axis, so the volume shrinks by about its cube.
                // Example: 4096 × 4096 × 40 = 671,088,640 voxels gives factor 0.4, sizeX =
                // ceil(1638.4) = 1639, and sizeZ = max(32, 16) = 32 because of the lower limit.
                var factor = MaxRegionMaskSize / size;

                int sizeX = (int) Math.Ceiling(Math.Max(Math.Min(MinDimSize, regionMask.SizeX), regionMask.SizeX * factor));
                int sizeY = (int) Math.Ceiling(Math.Max(Math.Min(MinDimSize, regionMask.SizeY), regionMask.SizeY * factor));
                int sizeZ = (int) Math.Ceiling(Math.Max(Math.Min(MinDimSize, regionMask.SizeZ), regionMask.SizeZ * factor));

                // Factors are recomputed from the rounded sizes so zoom and pixel size match the
                // integer result: 1639 / 4096 ≈ 0.4001 and 32 / 40 = 0.8.
                var factorX = (double) sizeX / regionMask.SizeX;
                var factorY = (double) sizeY / regionMask.SizeY;
                var factorZ = (double) sizeZ / regionMask.SizeZ;

                regionMask = RegionMaskOperations3D.Zoom(regionMask, regionMask.X1, regionMask.Y1, regionMask.Z1, regionMask.X1, regionMask.Y1, regionMask.Z1, factorX, factorY, factorZ);
                // Dividing by the zoom factor keeps physical extents: factorZ 0.8 turns pixel size
                // Z 1.0 into 1.25.
                pixelSize = new PixelSize()
                {
                    X = pixelSize.X / factorX,
                    Y = pixelSize.Y / factorY,
                    Z = pixelSize.Z / factorZ,
                };

                if (token.IsCancellationRequested)
                    return null;
            }

            // The block covers exactly the mask bounds at the current, possibly enlarged, pixel
            // size, takes its time point from the object's T1, and holds one byte per voxel.
            var block = new ProcessingBlock()
            {
                Type = PixelType.UInt8,
                Bounds = new BlockBounds()
                {
                    PixelSizeX = pixelSize.X,
                    PixelSizeY = pixelSize.Y,
                    PixelSizeZ = pixelSize.Z,
                    T = storageObject.Bounds.T1,
                    X1 = regionMask.X1,
                    X2 = regionMask.X2,
                    Y1 = regionMask.Y1,
                    Y2 = regionMask.Y2,
                    Z1 = regionMask.Z1,
                    Z2 = regionMask.Z2,
                },
                Buffer = new byte[regionMask.SizeX * regionMask.SizeY * regionMask.SizeZ]
            };

            RegionMaskOperations3D.FillInBuffer(
                regionMask,
                new GeometryBounds()
                {
                    X1 = regionMask.X1,
                    X2 = regionMask.X2,
                    Y1 = regionMask.Y1,
                    Y2 = regionMask.Y2,
                    Z1 = regionMask.Z1,
                    Z2 = regionMask.Z2,
                },
                (byte[])block.Buffer,
                0,
                255,
                token);

            if (token.IsCancellationRequested)
                return null;

            // Counting nonzero bytes gives how many voxels reached the buffer; a mismatch with the
            // mask's own voxel count yields no feature.
            var count = ((byte[])block.Buffer).Count(value => value > 0);

            // the region mask may not be contiguous!
            if (regionMask.GetVoxelCount() != count)
            {
                return null;
            }

            // Only the first evaluation result is used; a null or empty result, or a cancellation,
            // ends with no feature.
            var oobb = ProcessingExecutor.Evaluate<OrientedBoundingBox>(
                ImageEvaluationIdentifiers.OrientedBoundingBoxEvaluatorId,
                [ProcessingSettings.Empty],
                block,
                block.Bounds,
                new NullProgressMonitor(token),
                1
            )?.FirstOrDefault();

            if (token.IsCancellationRequested || oobb == null)
                return null;

            Point3D center;
            Vector3D[] vectors;

            // Here the center Z becomes the bounds midpoint and the third vector the bounds Z
            // extent, while X and Y come from the evaluator's longest and shortest vectors;
            // sorting then restores short-to-long order.
            if (double.IsNaN(oobb.OriginZ))
            {
                // we found a missing center value - so we will fallback to the default features

                center =
                        new((float)oobb.OriginX,
                            (float)oobb.OriginY,
                            (float)((storageObject.Bounds.Z1 + storageObject.Bounds.Z2) * 0.5 * pixelSize.Z));

                vectors =
                [
                    new Vector3D((float)oobb.LongestVectorX, (float)oobb.LongestVectorY, 0),
                    new Vector3D((float)oobb.ShortestVectorX, (float)oobb.ShortestVectorY, 0),
                    CreateForwardVector(storageObject, pixelSize)
                ];

                vectors = vectors.OrderBy(vector => vector.Length).ToArray();
            }
            else
            {
                center = new((float)oobb.OriginX, (float)oobb.OriginY, (float)oobb.OriginZ);
                // Vectors are listed shortest, middle, longest; they are re-sorted by length only
                // when BehaviorSettings.FeatureProvider_OrientedBoundingBox is null, otherwise
                // this order is kept.
                vectors =
                [
                    new Vector3D((float)oobb.ShortestVectorX, (float)oobb.ShortestVectorY, (float)oobb.ShortestVectorZ),
                    new Vector3D((float)oobb.MiddleVectorX, (float)oobb.MiddleVectorY, (float)oobb.MiddleVectorZ),
                    new Vector3D((float)oobb.LongestVectorX, (float)oobb.LongestVectorY, (float)oobb.LongestVectorZ),
                ];

                // sort all vectors based on their image length
                if (BehaviorSettings.FeatureProvider_OrientedBoundingBox == null)
                {
                    vectors = vectors.OrderBy(vector => vector.Length).ToArray();
                }
            }

            // correct center offset introduced by the algorithms of the library OrientedBoundingBoxEvaluator
            center = center + 0.5 * vectors[0] + 0.5 * vectors[1] + 0.5 * vectors[2];

            return Oriented3DBoundingBoxFeatureDescriptor.CreateVectorBasedFeature(center, vectors);
        }

        /// <summary>
        /// Reads vectors[0], [1] and [2] as short, middle and long sides; the long vector sets
        /// AngleXY and AngleXZ, and the middle one, after rotation by both, sets AngleYZ.
        /// </summary>
        public static Oriented3DBoundingBoxFeature CreateVectorBasedFeature(Point3D center, Vector3D[] vectors)
        {
            var shortSide = vectors[0].Length;
            var middleSide = vectors[1].Length;
            var longSide = vectors[2].Length;

            // Angles stay 0 when the components they are taken from are all zero, e.g. a
            // zero-length long vector.
            double angleXY = 0;
            double angleXZ = 0;
            double angleYZ = 0;

            // step 1: we rotate the main vectors so that the long one lies in X-Y plane
            if (Math.Abs(vectors[2].X) <= 0.0)
            {
                // The test only matches X exactly 0, where Y/X is undefined; a vector straight
                // along Y gives ±90° by the sign of Y.
                if (vectors[2].Y < 0.0)
                    angleXY = -0.5 * Math.PI;
                else if (vectors[2].Y > 0.0)
                    angleXY = +0.5 * Math.PI;
            }
            else
            {
                // Atan returns values within ±90°, so opposite vectors such as (2, 2, 0) and (-2,
                // -2, 0) both give π/4, i.e. AngleXY 45°.
                angleXY = Math.Atan(vectors[2].Y / vectors[2].X);
            }

            var xy_rotation_matrix = TransformationMatrix.GetRotationMatrix(0, 0, (float)-angleXY);
            var rotated = xy_rotation_matrix.TransformVector(vectors[2]);

            // step 2: we now rotate the main vector so that it points in the X direction
            if (Math.Abs(rotated.X) <= 0.0)
            {
                if (rotated.Z < 0.0)
                    angleXZ = +0.5 * Math.PI;
                else if (rotated.Z > 0.0)
                    angleXZ = -0.5 * Math.PI;
            }
            else
            {
                // Same pattern with the sign inverted: Z/X of the rotated long vector gives the XZ
                // angle, and X exactly 0 maps positive Z to -90° and negative Z to +90°.
                angleXZ = -Math.Atan(rotated.Z / rotated.X);
            }

            // step 3: as in step 1 we can now also rotate the second largest vector so that it also lies in the X-Y plane
            var second_angle_xy_rotation_matrix = TransformationMatrix.GetRotationMatrix(0, (float)-angleXZ, (float)-angleXY);
            rotated = second_angle_xy_rotation_matrix.TransformVector(vectors[1]);

            if (Math.Abs(rotated.Y) <= 0.0)
            {
                if (rotated.Z < 0.0)
                    angleYZ = -0.5 * Math.PI;
                else if (rotated.Z > 0.0)
                    angleYZ = +0.5 * Math.PI;
            }
            else
            {
                // Z/Y of the rotated middle vector gives the YZ angle, within ±90° like the
                // others.
                angleYZ = Math.Atan(rotated.Z / rotated.Y);
            }

            // Side lengths and center pass through Length.Micrometers before storing; angles are
            // converted from radians by 180/π, so π/4 becomes 45.
            return new Oriented3DBoundingBoxFeature()
            {
                LongSide = Length.Micrometers(longSide).Value,
                MiddleSide = Length.Micrometers(middleSide).Value,
                ShortSide = Length.Micrometers(shortSide).Value,
                CenterX = Length.Micrometers(center.X).Value,
                CenterY = Length.Micrometers(center.Y).Value,
                CenterZ = Length.Micrometers(center.Z).Value,
                AngleXY = angleXY * 180.0 / Math.PI,
                AngleXZ = angleXZ * 180.0 / Math.PI,
                AngleYZ = angleYZ * 180.0 / Math.PI,
            };
        }
    }
}
