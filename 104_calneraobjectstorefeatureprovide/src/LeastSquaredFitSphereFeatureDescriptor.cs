/*
 * Fits a sphere to a 3D segment's surface by algebraic least squares and reports its center and
 * radius. CreateInstance takes only segments with geometries, fills inclusions in the 3D region
 * mask without projecting it, and passes it with the context's pixel size to CalculateFeature.
 * That method walks the dilated border slice by slice and keeps each voxel corner whose 2×2×2
 * block mixes inside and outside voxels. It then sums the normal-equation terms and solves a 4×4
 * system. Empty input and a missing solver result both give NaN for every value.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;
using calnera.units;

namespace calnera.objectstore.featureprovider;

public class LeastSquaredFitSphereFeatureDescriptor : FeatureDescriptor<LeastSquaredFitSphereFeature>
{
    public const string ID = "calnera.analysis.features.least-squared-fit-sphere";

    public LeastSquaredFitSphereFeatureDescriptor() : base(ID, "Least Squared Fit Sphere")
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

    public override LeastSquaredFitSphereFeature? CreateInstance(IFeatureContext context,
        long objectId,
        CancellationToken token)
    {
        if (context.GetObject(objectId) is not SegmentObject segment)
        {
            return null;
        }

        if (segment.Geometries.Count == 0)
        {
            return null;
        }

        // Unlike the circle fit, the mask keeps all its slices, so every z plane contributes
        // points.
        RegionMask3D mask = segment.GetRegionMask().FillInclusions(false, token);
        PixelSize pixelSize = context.GetPixelSize(segment);

        LeastSquaredFitSphereFeature uomConverter = CalculateFeature(mask, pixelSize, token);

        return new LeastSquaredFitSphereFeature
        {
            X = Length.Micrometers(uomConverter.X).Value,
            Y = Length.Micrometers(uomConverter.Y).Value,
            Z = Length.Micrometers(uomConverter.Z).Value,
            Radius = Length.Micrometers(uomConverter.Radius).Value
        };
    }

    /// <summary>
    /// Fits x² + y² + z² = A·x + B·y + C·z + D; the center is (A/2, B/2, C/2) and the radius is
    /// sqrt(D + |center|²). For the sphere centred at (1, 2, 3) with radius 2: A = 2, B = 4, C = 6
    /// and D = 4 − 14 = −10, so the radius is sqrt(−10 + 1 + 4 + 9) = 2.
    /// </summary>
    internal static LeastSquaredFitSphereFeature CalculateFeature(
        RegionMask3D mask,
        PixelSize pixelSize,
        CancellationToken token)
    {
        double sumX = 0, sumY = 0, sumZ = 0,
               sumX2 = 0, sumY2 = 0, sumZ2 = 0, sumXY = 0, sumXZ = 0, sumYZ = 0,
               sumX3 = 0, sumY3 = 0, sumZ3 = 0,
               sumSquares = 0,
               n = 0;

        // Dilating by one voxel on each axis brings in outside voxels whose corner (x + 1, y + 1,
        // z + 1) touches the surface, so those corners are tested too.
        var border = mask.ExtractBorder(false, token).Dilation(1, 1, 1, token);

        // Slices run from Z1 up to but excluding Z2, and each slice's 2D mask supplies the rows
        // and scan lines.
        for (int z = border.Z1; z < border.Z2; z++)
        {
            double zpz = (z + 1) * pixelSize.Z;
            var line = border.GetRegionMask(z);

            for (int y = line.Bounds.Y1; y < line.Bounds.Y2; y++)
            {
                double ypy = (y + 1) * pixelSize.Y;

                foreach (int x in line.GetScanLineAt(y))
                {
                    // Each visited voxel stands for the corner (x + 1, y + 1, z + 1) shared by
                    // eight voxels. An inside voxel keeps the corner if any of the other seven is
                    // outside; an outside voxel keeps it if any of the seven is inside.
                    if (mask.Contains(x, y, z))
                    {
                        if (!mask.Contains(x + 1, y, z) || !mask.Contains(x + 1, y + 1, z) || !mask.Contains(x, y + 1, z) ||
                             !mask.Contains(x, y, z + 1) || !mask.Contains(x + 1, y, z + 1) || !mask.Contains(x + 1, y + 1, z + 1) || !mask.Contains(x, y + 1, z + 1))
                        {
                            // keep x, y, z
                        }
                        else
                        {
                            // skip x, y
                            continue;
                        }
                    }
                    else
                    {
                        if (!mask.Contains(x + 1, y, z) && !mask.Contains(x + 1, y + 1, z) && !mask.Contains(x, y + 1, z) &&
                            !mask.Contains(x, y, z + 1) && !mask.Contains(x + 1, y, z + 1) && !mask.Contains(x + 1, y + 1, z + 1) && !mask.Contains(x, y + 1, z + 1))
                        {
                            // skip x, y
                            continue;
                        }
                        // else keep x, y, z
                    }

                    // rechts vom punkt
                    double xpx = (x + 1) * pixelSize.X;

                    // x, y, z
                    sumX += xpx;
                    sumY += ypy;
                    sumZ += zpz;

                    sumX2 += xpx * xpx;
                    sumY2 += ypy * ypy;
                    sumZ2 += zpz * zpz;

                    sumXY += xpx * ypy;
                    sumXZ += xpx * zpz;
                    sumYZ += ypy * zpz;
                    n++;
                    // The value x² + y² + z² feeds the right-hand sums Σx·r², Σy·r², Σz·r² and
                    // Σr².
                    double sumX2Y2Z2 = xpx * xpx + ypy * ypy + zpz * zpz;
                    sumX3 += xpx * sumX2Y2Z2;
                    sumY3 += ypy * sumX2Y2Z2;
                    sumZ3 += zpz * sumX2Y2Z2;

                    sumSquares += sumX2Y2Z2;
                }
            }
        }

        if (n != 0)
        {
            // With one corner the sums are its coordinates, returned as the center with radius
            // zero. There is no separate two-point case; such input goes to the general solver.
            if (n == 1)
            {
                return new()
                {
                    X = sumX,
                    Y = sumY,
                    Z = sumZ,
                    Radius = 0
                };
            }
        }
        else
        {
            return new()
            {
                X = double.NaN,
                Y = double.NaN,
                Z = double.NaN,
                Radius = double.NaN
            };
        }

        // The normal equations for (A, B, C, D) are solved with the general square solver.
        double[,] matrix =
        {
            { sumX2, sumXY, sumXZ, sumX },
            { sumXY, sumY2, sumYZ, sumY },
            { sumXZ, sumYZ, sumZ2, sumZ },
            { sumX, sumY, sumZ, n }
        };

        double[] B = { sumX3, sumY3, sumZ3, sumSquares };

        Algebra.SolveSquareAXEqualsB(matrix, B, out var result);

        // A missing solver result gives NaN for every value, the same as empty input.
        if (result == null)
        {
            return new()
            {
                X = double.NaN,
                Y = double.NaN,
                Z = double.NaN,
                Radius = double.NaN
            };
        }

        double centerXX = result[0] / 2;
        double centerYY = result[1] / 2;
        double centerZZ = result[2] / 2;
        double radius = Math.Sqrt(result[3] + centerXX * centerXX + centerYY * centerYY + centerZZ * centerZZ);

        return new()
        {
            X = centerXX,
            Y = centerYY,
            Z = centerZZ,
            Radius = radius
        };
    }
}
