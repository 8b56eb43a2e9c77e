/*
 * Accumulates 3D vectors with their lengths, or plain numbers, and reduces them to a minimum,
 * maximum, mean or standard deviation. A caller feeds values through Aggregate, then calls Finish
 * once and reads the properties. Finish returns false when nothing was added.
 */
using calnera.objectstore.features;

namespace calnera.objectstore.featureprovider.utils;

abstract class LengthAggregator
{
    public double X { get; protected set; }
    public double Y { get; protected set; }
    public double Z { get; protected set; }
    public double Length { get; protected set; }

    /// <summary>
    /// The base class simply overwrites its fields, so on its own it keeps the last vector added.
    /// </summary>
    public virtual void Aggregate (double x, double y, double z, double length)
    {
        X = x;
        Y = y;
        Z = z;
        Length = length;
    }

    public virtual Boolean Finish ()
    {
        return true;
    }
}

class MinLengthAggregator : LengthAggregator
{
    public MinLengthAggregator ()
    {
        Length = Double.PositiveInfinity;
    }

    public override void Aggregate (Double x, Double y, Double z, Double length)
    {
        // A strict comparison means ties keep the earlier vector. For lengths 5, 3, 3, the first 3
        // and its coordinates are kept.
        if (length >= Length)
            return;

        base.Aggregate (x, y, z, length);
    }
}

class MaxLengthAggregator : LengthAggregator
{
    public MaxLengthAggregator ()
    {
        Length = Double.NegativeInfinity;
    }

    public override void Aggregate (Double x, Double y, Double z, Double length)
    {
        // The strict comparison keeps the first of several equal maxima.
        if (length <= Length)
            return;

        base.Aggregate (x, y, z, length);
    }
}

class AverageLengthAggregator : LengthAggregator
{
    public Double LengthSum { get; set; } = 0.0;

    public Int32 Count { get; set; } = 0;

    /// <summary>
    /// Coordinates and lengths are summed here, and Finish turns the sums into means.
    /// </summary>
    public override void Aggregate (Double x, Double y, Double z, Double length)
    {
        X += x;
        Y += y;
        Z += z;
        Length += length;
        Count++;
    }

    public override Boolean Finish ()
    {
        // LengthSum keeps the total before it is divided.
        LengthSum = Length;
        if (Count == 0)
        {
            // With no input, every value becomes NaN.
            Length = Y = X = Z = Double.NaN;
            return false;
        }
        else if (Count == 1)
        {
            return true;
        }
        else
        {
            Length /= Count;
            X /= Count;
            Y /= Count;
            Z /= Count;
            return true;
        }
    }
}

class NormalizedAverageLengthAggregator : AverageLengthAggregator
{
    /// <summary>
    /// LengthSum is not set here, and with zero input the fields stay at 0 rather than NaN.
    /// </summary>
    public override Boolean Finish ()
    {
        if (Count == 0)
        {
            return false;
        }
        else if (Count == 1)
        {
            // A single vector is kept as it is, with no rescaling.
            return true;
        }
        else
        {
            Length /= Count;

            // The summed vector keeps its direction and is scaled to the mean length. For example,
            // (2,0,0) with length 2 and (0,2,0) with length 4 give Length 3, norm 2.83 and result
            // (2.12, 2.12, 0).
            var norm = Math.Sqrt (X * X + Y * Y + Z * Z);
            // A zero norm (vectors that cancel out) leaves the coordinates at 0.
            if (norm > 0)
            {
                var factor = Length / norm;
                X *= factor;
                Y *= factor;
                Z *= factor;
            }

            return true;
        }
    }
}

class SDLengthAggregator : AverageLengthAggregator
{
    public Double SquareX { get; protected set; }

    public Double SquareY { get; protected set; }

    public Double SquareZ { get; protected set; }

    public Double SquareLength { get; protected set; }

    public override void Aggregate (double x, double y, double z, double length)
    {
        // The base Aggregate builds the plain sums, and Finish needs them alongside the squared
        // sums below.
        base.Aggregate (x, y, z, length);

        SquareX += x * x;
        SquareY += y * y;
        SquareZ += z * z;
        SquareLength += length * length;
    }

    public override Boolean Finish ()
    {
        if (Count == 0)
            return false;

        // Each sum is replaced in place by its standard deviation. LengthSum is not set on this
        // path.
        X = Statistics.GetSD (X, SquareX, Count);
        Y = Statistics.GetSD (Y, SquareY, Count);
        Z = Statistics.GetSD (Z, SquareZ, Count);
        Length = Statistics.GetSD (Length, SquareLength, Count);
        return true;
    }
}

class DoubleAggregator
{
    public Double Min { get; private set; } = Double.PositiveInfinity;
    public Double Max { get; private set; } = Double.NegativeInfinity;
    public Double Avg { get; private set; }
    public Double SD { get; private set; }
    public Double Sum { get; private set; }
    public Double SquaredSum { get; private set; }
    public Int32 Count { get; private set; }

    public void Aggregate (Double value)
    {
        // Starting at plus and minus infinity, the first value sets both Min and Max.
        Min = Math.Min (Min, value);
        Max = Math.Max (Max, value);
        Sum += value;
        SquaredSum += value * value;
        Count++;
    }

    public Boolean Finish ()
    {
        if (Count == 0)
        {
            // With no values, Min and Max are also reset to NaN instead of keeping the infinities.
            Avg = SD = Max = Min = Double.NaN;
            return false;
        }

        Avg = Sum / Count;
        SD = Statistics.GetSD (Sum, SquaredSum, Count);

        return true;
    }
}

class WeightedDoubleAggregator
{
    public Double Min { get; private set; } = Double.PositiveInfinity;
    public Double Max { get; private set; } = Double.NegativeInfinity;
    public Double Avg { get; private set; }
    public Double SD { get; private set; }
    public Double Sum { get; private set; }
    public Double SquaredSum { get; private set; }
    public Double WeightSum { get; private set; }

    public void Aggregate (Double value, Double weight)
    {
        Min = Math.Min (Min, value);
        Max = Math.Max (Max, value);
        // Min and Max ignore the weight, so a value with zero weight still affects them.
        Sum += weight * value;
        SquaredSum += weight * value * value;
        WeightSum += weight;
    }

    public Boolean Finish ()
    {
        if (WeightSum == 0)
        {
            Avg = SD = Max = Min = Double.NaN;
            return false;
        }

        Avg = Sum / WeightSum;
        SD = GetSD (Sum, SquaredSum, WeightSum);
        return true;
    }

    /// <summary>
    /// The variance is E[v²] − E[v]². For value 1 with weight 1 and value 3 with weight 3: sum 10,
    /// squared sum 28, weight 4, giving mean 2.5, E[v²] 7, variance 0.75 and SD 0.866.
    /// </summary>
    public static double GetSD (double sum, double squaredSum, double weightSum)
    {
        if (weightSum == 0)
        {
            return Double.NaN;
        }

        squaredSum /= weightSum;
        sum /= weightSum;
        var result = squaredSum - sum * sum;

        // Rounding can make the variance slightly negative, so it is clamped to 0 before the
        // square root.
        if (result <= 0)
        {
            return 0;
        }
        return Math.Sqrt (result);
    }
}

class IntAggregator
{
    public Int32 Min { get; private set; } = Int32.MaxValue;
    public Int32 Max { get; private set; } = Int32.MinValue;
    public Double Avg { get; private set; }
    public Double SD { get; private set; }
    public Int64 Sum { get; private set; }
    public Int64 SquaredSum { get; private set; }
    public Int32 Count { get; private set; }

    public void Aggregate (Int32 value)
    {
        Min = Math.Min (Min, value);
        Max = Math.Max (Max, value);
        Sum += value;
        // The cast avoids Int32 overflow: 50000 × 50000 = 2.5e9 exceeds Int32.MaxValue.
        SquaredSum += (Int64)value * value;
        Count++;
    }

    public Boolean Finish ()
    {
        if (Count == 0)
        {
            // With no values, Min and Max keep their Int32.MaxValue and Int32.MinValue starting
            // values.
            Avg = SD = Double.NaN;
            return false;
        }

        Avg = (Double)Sum / Count;
        SD = Statistics.GetSD (Sum, SquaredSum, Count);
        return true;
    }
}
