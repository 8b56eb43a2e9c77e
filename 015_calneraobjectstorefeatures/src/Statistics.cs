/*
 * Accumulates count, sum, minimum, maximum, mean and the sum of squared deviations for a stream of
 * doubles, updating the mean and deviation sum incrementally so no values are stored. Partial
 * results can be merged with the pairwise combination formula, copied into aggregation records and
 * rebuilt from them. The deviation sum is kept in place of the variance, so rebuilt statistics can
 * still be merged further. Min, Max and Mean start as NaN and stay NaN until a first value
 * arrives.
 */
using System.Runtime.CompilerServices;
using calnera.objectstore.aggregation;

namespace calnera.objectstore.features;

public record Statistics
{
    private int m_count;

    private double m_max;

    private double m_min;

    private double m_sum;

    private double m_mean;

    /// <summary>
    /// This is the sum of squared deviations from the current mean; dividing it by Count - 1 gives
    /// the sample variance.
    /// </summary>
    private double m_sumVariance;

    public int Count => m_count;

    public double Max => m_max;

    public double Min => m_min;

    public double Sum => m_sum;

    public double SD => m_count <= 0 ? double.NaN : Math.Sqrt( Variance );

    public double Variance
    {
        get
        {
            // For example, the values 2, 4 and 6 leave a numerator of 8, so the variance is 8 / 2
            // = 4.
            return m_count switch
            {
                0 => double.NaN,
                1 => 0.0,
                _ => m_sumVariance / ( m_count - 1 )
            };
        }
    }

    public double Mean => m_mean;


    public Statistics()
    {
        m_max = double.NaN;
        m_min = double.NaN;
        m_mean = double.NaN;
    }

    public void AddValue( double value )
    {
        // NaN inputs are ignored and do not raise Count.
        if ( double.IsNaN( value ) )
            return;

        // The first value is set directly because Min and Max start as NaN, and comparisons with
        // NaN are false, so the later branch could never replace them.
        if ( m_count == 0 )
        {
            m_count = 1;
            m_mean = value;
            m_sumVariance = 0.0;
            m_sum = value;
            m_min = value;
            m_max = value;
        }
        else
        {
            double count = m_count;
            m_count++;
            // Welford update: the deviation from the old mean times the deviation from the new
            // mean is added to the squared-deviation sum. For example, adding 6 after 2 and 4
            // (mean 3) gives num 3, meanStep 1, and adds 3*1*2 = 6, while the mean becomes 4.
            double num = value - m_mean;
            double meanStep = num / m_count;
            m_mean += meanStep;
            m_sumVariance += num * meanStep * count;
            m_sum += value;
            if ( m_min > value )
                m_min = value;

            if ( m_max < value )
                m_max = value;
        }
    }

    public static double GetSD( double sum, double squaredSum, int count )
    {
        return Math.Sqrt( GetVariance( sum, squaredSum, count ) );
    }

    /// <summary>
    /// Works from a plain sum and sum of squares and clamps small negative rounding results at
    /// zero; for 2, 4 and 6, 56 - 144 / 3 = 8, and 8 / 2 = 4.
    /// </summary>
    public static double GetVariance( double sum, double squaredSum, int count )
    {
        return count switch
        {
            <= 0 => double.NaN,
            1 => 0.0,
            _ => Math.Max( 0.0, squaredSum - sum * sum / count ) / ( count - 1.0 )
        };
    }

    public AggregationStatistics ToAggregationStatistics(
        AggregationRun run,
        AggregationRegion region,
        AggregationFeature feature,
        string tag )
    {
        return new AggregationStatistics
        {
            Region = region,
            Feature = feature,
            Tag = tag,
            Count = m_count,
            Min = m_min,
            Max = m_max,
            Mean = m_mean,
            Sum = m_sum,
            VarianceNumerator = m_sumVariance,
        };
    }

    public AggregationStatisticsValues ToAggregationStatisticValues()
    {
        return new AggregationStatisticsValues
        {
            Count = m_count,
            Min = m_min,
            Max = m_max,
            Mean = m_mean,
            Sum = m_sum,
            VarianceNumerator = m_sumVariance,
        };
    }

    /// <summary>
    /// Restores the state written by ToAggregationStatisticValues, including the variance
    /// numerator, so reloaded statistics merge like live ones; Count is narrowed to int.
    /// </summary>
    public static Statistics FromAggregationStatistics(
        AggregationStatisticsValues values )
    {
        return new Statistics
        {
            m_count = (int) values.Count,
            m_min = values.Min,
            m_max = values.Max,
            m_mean = values.Mean,
            m_sum = values.Sum,
            m_sumVariance = values.VarianceNumerator,
        };
    }

    public static Statistics Merge( IEnumerable< Statistics > statistics )
    {
        using ( var enumerator = statistics.GetEnumerator() )
        {
            if ( !enumerator.MoveNext() )
            {
                throw new ArgumentException(
                    "Sequence must not be empty.",
                    nameof( statistics )
                );
            }

            // The first element is copied so that merging never changes the caller's instance.
            var merged = enumerator.Current with{};

            while ( enumerator.MoveNext() )
            {
                merged.MergeWith( enumerator.Current );
            }

            return merged;
        }
    }

    protected void MergeWith( Statistics statistics )
    {
        if (statistics == null)
        {
            return;
        }

        if ( statistics.Count == 0 )
        {
            return;
        }

        MergeCore( statistics );
    }

    protected void MergeCore( Statistics statistics )
    {
        // An empty target takes the other state whole, which avoids mixing in its own NaN mean.
        if ( m_count == 0 )
        {
            m_count = statistics.Count;
            m_sum = statistics.Sum;
            m_min = statistics.Min;
            m_max = statistics.Max;
            m_mean = statistics.m_mean;
            m_sumVariance = statistics.m_sumVariance;
            return;
        }

        if ( statistics.Count > 0 )
        {
            // https://www.geeksforgeeks.org/how-to-find-combined-mean-and-combined-variance-from-two-given-sets-of-data/
            int combined = m_count + statistics.Count;
            // The difference is taken before the mean changes, and the counts are updated last,
            // because the merged numerator needs both old means and both old counts. For example,
            // merging 2 and 4 (mean 3, numerator 2) with 6 (mean 6) gives mean 4 and numerator 2 +
            // 0 + 9 * 2 * 1 / 3 = 8.
            double d2 = m_mean - statistics.m_mean;
            double d2Squared = d2 * d2;
            m_mean = ( m_count * m_mean + statistics.Count * statistics.m_mean ) / combined;
            m_sumVariance = m_sumVariance + statistics.m_sumVariance
                + d2Squared * m_count * statistics.Count / combined;

            m_count = combined;
            m_sum += statistics.Sum;
            m_min = Math.Min( Min, statistics.Min );
            m_max = Math.Max( Max, statistics.Max );
        }
    }
}
