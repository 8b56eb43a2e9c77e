/*
 * Fits a circle to a segment's outline by algebraic least squares and reports its center and
 * radius. CreateInstance accepts only segment objects that have geometries. It flattens their
 * region mask along Z, fills inclusions, and passes the mask with the context's pixel size to
 * CalculateFeature, which the pixel descriptor also calls. CalculateFeature gathers outline
 * points, either as mixed pixel corners of the mask or as polygon contour points, and accumulates
 * the normal-equation sums. It then solves a 3×3 system; empty input gives NaN, and one or two
 * points are handled without the solver.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;
using calnera.units;

namespace calnera.objectstore.featureprovider
{
    public class LeastSquaredFitCircleFeatureDescriptor : FeatureDescriptor<LeastSquaredFitCircleFeature>
    {
        public const string ID = "calnera.analysis.features.least-squared-fit-circle";

        public LeastSquaredFitCircleFeatureDescriptor() : base(ID, "Least Squared Fit Circle")
        {
        }

        public override string? Group => "Segments";
        public override ObjectParts GetRequiredParts() => ObjectParts.Contour | ObjectParts.ScanLines;

        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID == (byte)ObjectTypes.Segment)
            {
                return true;
            }

            return false;
        }

        public override LeastSquaredFitCircleFeature? CreateInstance(IFeatureContext context,
            long objectId,
            CancellationToken token)
        {
            // Objects that are not segments, and segments without geometries, give no feature
            // (null) rather than a NaN result.
            if (context.GetObject(objectId) is not SegmentObject segment)
            {
                return null;
            }

            if (segment.Geometries.Count == 0)
            {
                return null;
            }

            // Projecting along Z turns a multi-slice segment into one 2D mask, so the result is a
            // circle even for 3D segments.
            RegionMask mask = segment.GetRegionMask().ZProjection().FillInclusions();
            PixelSize pixelSize = context.GetPixelSize(segment);


            LeastSquaredFitCircleFeature uomConverter = CalculateFeature(mask, pixelSize, PointsToConsider.UniqueOutline, token);

            return new LeastSquaredFitCircleFeature
            {
                X = Length.Micrometers(uomConverter.X).Value,
                Y = Length.Micrometers(uomConverter.Y).Value,
                Radius = Length.Micrometers(uomConverter.Radius).Value
            };
        }

        /// <summary>
        /// Fits x² + y² = A·x + B·y + C to the points; the center is (A/2, B/2) and the radius is
        /// sqrt(C + cx² + cy²). For points on the circle centred at (2, 3) with radius 1, x² + y² =
        /// 4x + 6y − 12, so A = 4, B = 6, C = −12, giving center (2, 3) and radius sqrt(−12 + 4 +
        /// 9) = 1.
        /// </summary>
        internal static LeastSquaredFitCircleFeature CalculateFeature(RegionMask mask, PixelSize pixelSize, PointsToConsider pointsToConsider, CancellationToken token)
        {
            // Running sums over the accepted points; n counts them and is a double because it
            // enters the matrix.
            double sumX = 0, sumY = 0,
                    sumX2 = 0, sumY2 = 0, sumXY = 0,
                    sumX3 = 0, sumY3 = 0,
                    sumSquares = 0,
                    n = 0;

            Point2D? firstPoint = null;

            // quick approach for unique outline - that might not be enclosed by Polygon, therefor be not valid in RegionMaskToPolygonBuilder
            if (pointsToConsider == PointsToConsider.UniqueOutline)
            {
                var border = mask.ExtractBorder();
                // Dilating by one pixel brings in outside pixels whose corner (x + 1, y + 1)
                // touches the mask, so those corners are tested too.
                border = border.Dilation(1);

                for (int y = border.Bounds.Y1; y < border.Bounds.Y2; y++)
                {
                    // y is left of mask row
                    // y + 1 oben
                    double ypy = (y + 1) * pixelSize.Y;

                    // Each visited pixel (x, y) stands for the one corner (x + 1, y + 1) shared by
                    // pixels (x, y), (x + 1, y), (x, y + 1) and (x + 1, y + 1). Because each pixel
                    // maps to a different corner, no point is counted twice.
                    foreach (int x in border.GetScanLineAt(y))
                    {
                        // in right of mask -->
                        if (mask.Contains(x, y))
                        {
                            // oben rechts nicht in zeile drin und unter is drin
                            if (!mask.Contains(x + 1, y) || !mask.Contains(x + 1, y + 1) || !mask.Contains(x, y + 1))
                            {
                                // keep x, y
                            }
                            else
                            {
                                // skip x, y
                                continue;
                            }
                        }
                        else
                        {
                            // A corner is kept only when its 2×2 block mixes inside and outside
                            // pixels: an inside (x, y) keeps it if any neighbour is outside, and
                            // an outside (x, y) keeps it if any neighbour is inside.
                            if (!mask.Contains(x + 1, y) && !mask.Contains(x + 1, y + 1) && !mask.Contains(x, y + 1))
                            {
                                // skip x, y
                                continue;
                            }
                            // else keep x, y
                        }

                        // rechts vom punkt
                        double xpx = (x + 1) * pixelSize.X;

                        // x, y
                        sumX += xpx;
                        sumY += ypy;

                        sumX2 += xpx * xpx;
                        sumY2 += ypy * ypy;
                        sumXY += xpx * ypy;
                        n++;
                        double sumX2Y2 = xpx * xpx + ypy * ypy;

                        sumX3 += xpx * sumX2Y2;
                        sumY3 += ypy * sumX2Y2;
                        sumSquares += sumX2Y2;
                    }
                }
            }
            else
            {
                // Other modes take contour points of polygons built from the mask; the boolean is
                // true only for the Outline mode.
                var polygons = RegionMaskToPolygonBuilder.GetPolygons(
                                    mask,
                                    pointsToConsider == PointsToConsider.Outline,
                                    false,
                                    token);

                // Drops the first point of every contour that has more than one point; a
                // single-point contour keeps its point. The query is deferred and is enumerated
                // again by First below.
                var skipFirst = polygons.SelectMany(polygon => polygon.Contour.Count > 1
                                                  ? polygon.Contour.Skip(1)
                                                  : polygon.Contour);

                foreach (var point in skipFirst)
                {

                    double x = pixelSize.X * point.X;
                    double y = pixelSize.Y * point.Y;

                    sumX += x;
                    sumY += y;

                    sumX2 += x * x;
                    sumY2 += y * y;
                    sumXY += x * y;
                    n++;
                    double sumX2Y2 = x * x + y * y;

                    sumX3 += x * sumX2Y2;
                    sumY3 += y * sumX2Y2;
                    sumSquares += sumX2Y2;

                }

                if (n != 0)
                {
                    firstPoint = skipFirst.First();
                }
            }

            if (n != 0)
            {
                // With one point the sums equal its coordinates, so that point is the center, with
                // radius zero.
                if (n == 1)
                {
                    return new()
                    {
                        X = sumX,
                        Y = sumY,
                        Radius = 0
                    };
                }

                // For two points the center is their midpoint and the radius is the distance from
                // firstPoint to it: with unit pixel size, (0, 0) and (2, 0) give center (1, 0) and
                // radius 1.
                if (n == 2)
                {
                    double centerX = sumX / 2;
                    double centerY = sumY / 2;

                    double deltaX = pixelSize.X * firstPoint!.Value.X - centerX;
                    double deltaY = pixelSize.Y * firstPoint!.Value.Y - centerY;

                    return new()
                    {
                        X = centerX,
                        Y = centerY,
                        Radius = Math.Sqrt(deltaX * deltaX + deltaY * deltaY)
                    };
                }
            }
            else
            {
                return new()
                {
                    X = double.NaN,
                    Y = double.NaN,
                    Radius = double.NaN
                };
            }

            // The normal equations for (A, B, C) form a symmetric matrix, matching the symmetric
            // 3×3 solver.
            double[,] matrix =
            {
                { sumX2, sumXY, sumX },
                { sumXY, sumY2, sumY },
                { sumX, sumY, n }
            };

            double[] B = { sumX3, sumY3, sumSquares };

            Algebra.Solve3x3SymmetrixAXEqualsB(matrix, B, out var result);

            // When the solver gives no result, the fit is reported as NaN, as it is for empty
            // input.
            if (result == null)
            {
                return new()
                {
                    X = double.NaN,
                    Y = double.NaN,
                    Radius = double.NaN
                };
            }

            double centerXX = result[0] / 2;
            double centerYY = result[1] / 2;
            double radius = Math.Sqrt(result[2] + centerXX * centerXX + centerYY * centerYY);

            return new()
            {
                X = centerXX,
                Y = centerYY,
                Radius = radius
            };
        }
    }
}
