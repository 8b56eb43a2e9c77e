/*
 * Defines result types derived from ImageEvaluation for extrema, statistics, shape fits, texture
 * sums and normalization ranges, plus two aggregators. The aggregators merge arrays of results
 * from successive Aggregate calls element by element, keeping the smallest minimum and the largest
 * maximum at each index. The first array passed in becomes the running state, and later calls
 * change its objects in place. GetEvaluation returns that array, or a single NaN-filled entry when
 * Aggregate was never called.
 */
namespace calnera.processing.data;

public class Extrema : ImageEvaluation
{
    public double Minimum;
    public double Maximum;
}

public class ExtremaAndThreshold : Extrema
{
    public double Threshold;
}

public class Statistics : Extrema
{
    public double Mean;
    public double Sum;
    public double StandardDeviation;
    public double Variance;
}

public class OrientedBoundingBox : ImageEvaluation
{
    public double OriginX;
    public double OriginY;
    public double OriginZ;

    public double LongestVectorX;
    public double LongestVectorY;
    public double LongestVectorZ;

    public double MiddleVectorX;
    public double MiddleVectorY;
    public double MiddleVectorZ;

    public double ShortestVectorX;
    public double ShortestVectorY;
    public double ShortestVectorZ;
}

public class Sphere : ImageEvaluation
{
    public double OriginX;
    public double OriginY;
    public double OriginZ;
    public double Radius;
}

/// <summary>
/// Each of the eight categories carries the same four fields: sum, squared sum, mean and standard
/// deviation.
/// </summary>
public class Texture2DStatistics : ImageEvaluation
{
    public double SpotSum;
    public double SpotSquaredSum;
    public double SpotMean;
    public double SpotSD;

    public double HoleSum;
    public double HoleSquaredSum;
    public double HoleMean;
    public double HoleSD;

    public double EdgeSum;
    public double EdgeSquaredSum;
    public double EdgeMean;
    public double EdgeSD;

    public double RidgeSum;
    public double RidgeSquaredSum;
    public double RidgeMean;
    public double RidgeSD;

    public double ValleySum;
    public double ValleySquaredSum;
    public double ValleyMean;
    public double ValleySD;

    public double SaddleSum;
    public double SaddleSquaredSum;
    public double SaddleMean;
    public double SaddleSD;

    public double BrightSum;
    public double BrightSquaredSum;
    public double BrightMean;
    public double BrightSD;

    public double DarkSum;
    public double DarkSquaredSum;
    public double DarkMean;
    public double DarkSD;
}

public class AdvancedNormalizationExtrema : ImageEvaluation
{
    public double DataMinimum;
    public double DataMaximum;
    public double LOGMinimum;
    public double LOGMaximum;
}

public class AdvancedNormalizationExtremaAggregator : ImageEvaluationAggregatorBase<AdvancedNormalizationExtrema>
{
    /// <summary>
    /// Null until the first Aggregate call; after that it is the caller's first array itself, not a
    /// copy.
    /// </summary>
    private AdvancedNormalizationExtrema[] m_evaluation;

    public override void Aggregate(AdvancedNormalizationExtrema[] evaluation, long voxelCount)
    {
        base.Aggregate(evaluation, voxelCount);

        // The first call adopts the incoming array and its objects as the accumulated result.
        if (m_evaluation == null)
        {
            m_evaluation = evaluation;
            return;
        }

        // Index i of the incoming array is merged into index i of the stored one, so the stored
        // array must be at least as long as every later input.
        for (int i = 0; i < evaluation.Length; i++)
        {
            // Math.Min and Math.Max return NaN when either operand is NaN, so a NaN from any call
            // persists in the merged result.
            m_evaluation[i].DataMinimum = Math.Min(m_evaluation[i].DataMinimum, evaluation[i].DataMinimum);
            m_evaluation[i].DataMaximum = Math.Max(m_evaluation[i].DataMaximum, evaluation[i].DataMaximum);
            m_evaluation[i].LOGMinimum = Math.Min(m_evaluation[i].LOGMinimum, evaluation[i].LOGMinimum);
            m_evaluation[i].LOGMaximum = Math.Max(m_evaluation[i].LOGMaximum, evaluation[i].LOGMaximum);
        }
    }

    public override AdvancedNormalizationExtrema[] GetEvaluation()
    {
        // With nothing aggregated, callers still get one entry, with every field set to NaN.
        if (m_evaluation == null)
            return new AdvancedNormalizationExtrema[] { new AdvancedNormalizationExtrema() { DataMinimum = double.NaN, DataMaximum = double.NaN, LOGMinimum = double.NaN, LOGMaximum = double.NaN } };

        return m_evaluation;
    }
}

public class ExtremaAggregator : ImageEvaluationAggregatorBase<Extrema>
{
    /// <summary>
    /// Same lifecycle as the other aggregator: null until the first call, then the caller's own
    /// array updated in place.
    /// </summary>
    private Extrema[] m_evaluation;

    public override void Aggregate(Extrema[] evaluation, long voxelCount)
    {
        base.Aggregate(evaluation, voxelCount);

        if (m_evaluation == null)
        {
            m_evaluation = evaluation;
            return;
        }

        // Merges by index, keeping the lowest Minimum and the highest Maximum seen at each
        // position.
        for (int i = 0; i < evaluation.Length; i++)
        {
            m_evaluation[i].Minimum = Math.Min(m_evaluation[i].Minimum, evaluation[i].Minimum);
            m_evaluation[i].Maximum = Math.Max(m_evaluation[i].Maximum, evaluation[i].Maximum);
        }
    }

    public override Extrema[] GetEvaluation()
    {
        // Returns one NaN entry rather than null when no data was aggregated.
        if (m_evaluation == null)
            return new Extrema[] { new Extrema() { Minimum = double.NaN, Maximum = double.NaN } };

        return m_evaluation;
    }
}
