/*
 * Measures Feret extents of a convex outline and stores the results in a feature record. Feret
 * describes one orientation: it rotates the hull points by a given angle and takes the
 * axis-aligned extents, or it reads them from a dual rotating caliper rectangle. It then maps the
 * box centre back to unrotated coordinates. Its constructor normalizes so that Length is never
 * shorter than LengthPerpendicular. FeretProjectionZFeature holds the max, min and
 * min-bounding-box results plus roundness, with ratios and areas derived on read, and serves them
 * through index accessors numbered as in the member attributes.
 */
using System;

using calnera.objectstore.features;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;


namespace calnera.objectstore.featureprovider;

/// <summary>
/// Holds one measured orientation: the extent along Angle, the extent across it, and the centre of
/// the box they span.
/// </summary>
internal struct Feret
{
    public double Length;
    public double LengthPerpendicular;

    public double Angle;

    public double CenterX;
    public double CenterY;


    /// <summary>
    /// Angle turned back by 90 degrees, the direction of LengthPerpendicular after normalization.
    /// </summary>
    public double MinAngle => Angle - calnera.units.Angle.NinetyDegreeInRadians;


    public Feret()
    {
        Length = 0;
        LengthPerpendicular = 0;

        Angle = 0;

        CenterX = 0;
        CenterY = 0;
    }

    /// <summary>
    /// Swaps the sides when needed so that Length holds the larger one, and turns Angle back by 90
    /// degrees so it follows that side. Example: sizeX=3, sizeY=5, angle=0.5 gives Length=5,
    /// LengthPerpendicular=3, Angle=0.5 minus pi/2.
    /// </summary>
    public Feret(double centerX, double centerY, double sizeX, double sizeY, double angle)
    {
        CenterX = centerX;
        CenterY = centerY;

        if (sizeX >= sizeY)
        {
            Length = sizeX;
            LengthPerpendicular = sizeY;

            Angle = angle;
        }
        else
        {
            Length = sizeY;
            LengthPerpendicular = sizeX;

            Angle = angle - calnera.units.Angle.NinetyDegreeInRadians;
        }
    }

    /// <summary>
    /// Here cosinus holds sin(angle) and sinus holds cos(angle), so the loop turns each hull point
    /// by +angle and records its axis-aligned extremes. With an empty contour the extremes stay
    /// infinite, so the centre becomes NaN and both sizes become negative infinity.
    /// </summary>
    public static Feret FromRotation(ConvexHull2D convexHull, double angle)
    {
        double cosinus = Math.Sin(angle);
        double sinus = Math.Cos(angle);

        double minX = double.PositiveInfinity;
        double maxX = double.NegativeInfinity;

        double minY = double.PositiveInfinity;
        double maxY = double.NegativeInfinity;

        foreach (Point2D point in convexHull.Contour)
        {
            Double rotatedX = (point.X * sinus) - (point.Y * cosinus);
            Double rotatedY = (point.X * cosinus) + (point.Y * sinus);

            minX = Math.Min(minX, rotatedX);
            maxX = Math.Max(maxX, rotatedX);

            minY = Math.Min(minY, rotatedY);
            maxY = Math.Max(maxY, rotatedY);
        }

        double centerX = (minX + maxX) / 2;
        double centerY = (minY + maxY) / 2;

        // Applies the inverse rotation so the box centre is reported in the hull's original
        // coordinates.
        Double unrotatedX = centerX * sinus + centerY * cosinus;
        Double unrotatedY = centerY * sinus - centerX * cosinus;

        double sizeX = maxX - minX;
        double sizeY = maxY - minY;

        return new Feret(unrotatedX, unrotatedY, sizeX, sizeY, angle);
    }

    /// <summary>
    /// The centre is taken midway between the X coordinates of the extreme-X points and the Y
    /// coordinates of the extreme-Y points. It is then rotated by minus Rotation, while the
    /// rectangle's own Rotation and sizes are passed on unchanged.
    /// </summary>
    public static Feret FromRectangle(DualRotatingCaliperRectangle rectangle)
    {
        double angle = -rectangle.Rotation;

        double sinus = Math.Sin(angle);
        double cosinus = Math.Cos(angle);

        double centerX = (rectangle.PointMinX.X + rectangle.PointMaxX.X) / 2;
        double centerY = (rectangle.PointMinY.Y + rectangle.PointMaxY.Y) / 2;

        double unrotatedX = centerX * cosinus - centerY * sinus;
        double unrotatedY = centerX * sinus + centerY * cosinus;

        return new Feret(unrotatedX, unrotatedY, rectangle.SizeX, rectangle.SizeY, rectangle.Rotation);
    }
}

/// <summary>
/// Stores three Feret results (max, min and min bounding box) plus Roundness. Ratio, area and
/// circularity members are computed on each read from the stored values.
/// </summary>
[GenerateIndexAccessor]
public record FeretProjectionZFeature : IFeature
{
    [LengthFeatureMember("Feret (Max)", 0)]
    public required double FeretMax { get; init; }

    [LengthFeatureMember("Feret Perpendicular (Max)", 1)]
    public required double FeretPerpendicularMax { get; init; }

    /// <summary>
    /// This is plain double division, so a zero perpendicular extent gives Infinity, or NaN when
    /// both values are zero; the other ratios behave the same way.
    /// </summary>
    [UnitlessFeatureMember("Side Ratio (Max)", 2)]
    public double RatioMax => FeretMax / FeretPerpendicularMax;

    [UnitlessFeatureMember("Angle (Max)", 3)]
    public required double AngleMax { get; init; }


    [AreaFeatureMember("Area (Max)", 4)]
    public double AreaMax => FeretMax * FeretPerpendicularMax;


    [LengthFeatureMember("Center X (Max)", 5)]
    public required double CenterXMax { get; init; }

    [LengthFeatureMember("Center Y (Max)", 6)]
    public required double CenterYMax { get; init; }


    [LengthFeatureMember("Feret (Min)", 7)]
    public required double FeretMin { get; init; }

    [LengthFeatureMember("Feret Perpendicular (Min)", 8)]
    public required double FeretPerpendicularMin { get; init; }

    [UnitlessFeatureMember("Side Ratio (Min)", 9)]
    public double RatioMin => FeretMin / FeretPerpendicularMin;

    [UnitlessFeatureMember("Angle (Min)", 10)]
    public required double AngleMin { get; init; }


    [AreaFeatureMember("Area (Min)", 11)]
    public double AreaMin => FeretMin * FeretPerpendicularMin;


    [LengthFeatureMember("Center X (Min)", 12)]
    public required double CenterXMin { get; init; }

    [LengthFeatureMember("Center Y (Min)", 13)]
    public required double CenterYMin { get; init; }


    [LengthFeatureMember("Feret (Min Bounding Box)", 14)]
    public required double FeretMinBoundingBox { get; init; }

    [LengthFeatureMember("Feret Perpendicular (Min Bounding Box)", 15)]
    public required double FeretPerpendicularMinBoundingBox { get; init; }

    [UnitlessFeatureMember("Side Ratio (Min Bounding Box)", 16)]
    public double RatioMinBoundingBox => FeretMinBoundingBox / FeretPerpendicularMinBoundingBox;

    [UnitlessFeatureMember("Angle (Min Bounding Box)", 17)]
    public required double AngleMinBoundingBox { get; init; }


    [AreaFeatureMember("Area (Min Bounding Box)", 18)]
    public double AreaMinBoundingBox => FeretMinBoundingBox * FeretPerpendicularMinBoundingBox;


    [LengthFeatureMember("Center X (Min Bounding Box)", 19)]
    public required double CenterXMinBoundingBox { get; init; }

    [LengthFeatureMember("Center Y (Min Bounding Box)", 20)]
    public required double CenterYMinBoundingBox { get; init; }


    [UnitlessFeatureMember("Feret Ratio (Min/Max)", 21)]
    public double FeretRatioMinMax => FeretMin / FeretMax;

    [UnitlessFeatureMember("Roundness", 22)]
    public required double Roundness { get; init; }

    /// <summary>
    /// Circularity is the square root of Roundness; for example, Roundness 0.81 gives 0.9.
    /// </summary>
    [UnitlessFeatureMember("Circularity", 23)]
    public double Circularity => Math.Sqrt(Roundness);


    /// <summary>
    /// Every member is a double, so any index passed here throws.
    /// </summary>
    public Int64? GetInt64Value(int index) => throw new ArgumentOutOfRangeException(nameof(index));

    /// <summary>
    /// Each index matches the order number in that member's attribute; indices outside 0 to 23
    /// throw.
    /// </summary>
    public double GetDoubleValue(int index) => index switch
    {
        0 => FeretMax,
        1 => FeretPerpendicularMax,
        2 => RatioMax,
        3 => AngleMax,
        4 => AreaMax,
        5 => CenterXMax,
        6 => CenterYMax,
        7 => FeretMin,
        8 => FeretPerpendicularMin,
        9 => RatioMin,
        10 => AngleMin,
        11 => AreaMin,
        12 => CenterXMin,
        13 => CenterYMin,
        14 => FeretMinBoundingBox,
        15 => FeretPerpendicularMinBoundingBox,
        16 => RatioMinBoundingBox,
        17 => AngleMinBoundingBox,
        18 => AreaMinBoundingBox,
        19 => CenterXMinBoundingBox,
        20 => CenterYMinBoundingBox,
        21 => FeretRatioMinMax,
        22 => Roundness,
        23 => Circularity,
        _ => throw new ArgumentOutOfRangeException(nameof(index))
    };

    /// <summary>
    /// Invariant culture keeps the text format, including the decimal separator, the same
    /// regardless of the machine's locale.
    /// </summary>
    public string GetStringValue(int index) => index switch
    {
        0 => FeretMax.ToString(System.Globalization.CultureInfo.InvariantCulture),
        1 => FeretPerpendicularMax.ToString(System.Globalization.CultureInfo.InvariantCulture),
        2 => RatioMax.ToString(System.Globalization.CultureInfo.InvariantCulture),
        3 => AngleMax.ToString(System.Globalization.CultureInfo.InvariantCulture),
        4 => AreaMax.ToString(System.Globalization.CultureInfo.InvariantCulture),
        5 => CenterXMax.ToString(System.Globalization.CultureInfo.InvariantCulture),
        6 => CenterYMax.ToString(System.Globalization.CultureInfo.InvariantCulture),
        7 => FeretMin.ToString(System.Globalization.CultureInfo.InvariantCulture),
        8 => FeretPerpendicularMin.ToString(System.Globalization.CultureInfo.InvariantCulture),
        9 => RatioMin.ToString(System.Globalization.CultureInfo.InvariantCulture),
        10 => AngleMin.ToString(System.Globalization.CultureInfo.InvariantCulture),
        11 => AreaMin.ToString(System.Globalization.CultureInfo.InvariantCulture),
        12 => CenterXMin.ToString(System.Globalization.CultureInfo.InvariantCulture),
        13 => CenterYMin.ToString(System.Globalization.CultureInfo.InvariantCulture),
        14 => FeretMinBoundingBox.ToString(System.Globalization.CultureInfo.InvariantCulture),
        15 => FeretPerpendicularMinBoundingBox.ToString(System.Globalization.CultureInfo.InvariantCulture),
        16 => RatioMinBoundingBox.ToString(System.Globalization.CultureInfo.InvariantCulture),
        17 => AngleMinBoundingBox.ToString(System.Globalization.CultureInfo.InvariantCulture),
        18 => AreaMinBoundingBox.ToString(System.Globalization.CultureInfo.InvariantCulture),
        19 => CenterXMinBoundingBox.ToString(System.Globalization.CultureInfo.InvariantCulture),
        20 => CenterYMinBoundingBox.ToString(System.Globalization.CultureInfo.InvariantCulture),
        21 => FeretRatioMinMax.ToString(System.Globalization.CultureInfo.InvariantCulture),
        22 => Roundness.ToString(System.Globalization.CultureInfo.InvariantCulture),
        23 => Circularity.ToString(System.Globalization.CultureInfo.InvariantCulture),
        _ => throw new ArgumentOutOfRangeException(nameof(index))
    };
}
