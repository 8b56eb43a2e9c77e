/*
 * Converts between ITK evaluation filter ids and the native result structs the evaluators fill,
 * then turns those structs into managed ImageEvaluation objects. CreateResult allocates an
 * UnmanagedSettings<T> whose T depends on the id. EvaluateResult casts that same object back to
 * the matching T and copies its fields out through one of the private ConvertResult overloads.
 * DeleteResult hands histogram results to a native delete call. The id-to-type mapping in
 * CreateResult and EvaluateResult must stay identical, and conversion, which reads the native bins
 * pointer, has to run before DeleteResult.
 */
using System;
using calnera.processing.data;

namespace calnera.processing.itk;

internal class ITKEvaluationsConverter
{
    /// <summary>
    /// Picks the result struct the native evaluator for this id writes into. Several unrelated ids
    /// share a type: MembraneEnhancementEvaluator, ObjectnessMeasureEvaluator, Canny,
    /// GradientMagnitude and GradientMagnitudeQuantileEvaluator all get a plain min/max Extrema,
    /// and NucleusSeeding gets a Histogram. A new id needs a case here and the same type in
    /// EvaluateResult.
    /// </summary>
    public static IUnmanagedSettings CreateResult(ItkImageEvaluationFilterIds evaluatorId)
    {

        switch (evaluatorId)
        {
            case ItkImageEvaluationFilterIds.Extrema: return new UnmanagedSettings<ItkImageEvaluations.Extrema>();
            case ItkImageEvaluationFilterIds.Statistics: return new UnmanagedSettings<ItkImageEvaluations.Statistics>();
            case ItkImageEvaluationFilterIds.Histogram: return new UnmanagedSettings<ItkImageEvaluations.Histogram>();
            case ItkImageEvaluationFilterIds.OrientedBoundingBoxEvaluator: return new UnmanagedSettings<ItkImageEvaluations.OrientedBoundingBox>();
            case ItkImageEvaluationFilterIds.InnerSphereEvaluator: return new UnmanagedSettings<ItkImageEvaluations.Sphere>();
            case ItkImageEvaluationFilterIds.Texture2DEvaluator: return new UnmanagedSettings<ItkImageEvaluations.Texture2DStatistics>();
            case ItkImageEvaluationFilterIds.MembraneEnhancementEvaluator: return new UnmanagedSettings<ItkImageEvaluations.Extrema>();
            case ItkImageEvaluationFilterIds.ObjectnessMeasureEvaluator: return new UnmanagedSettings<ItkImageEvaluations.Extrema>();
            case ItkImageEvaluationFilterIds.Canny: return new UnmanagedSettings<ItkImageEvaluations.Extrema>();
            case ItkImageEvaluationFilterIds.GradientMagnitude: return new UnmanagedSettings<ItkImageEvaluations.Extrema>();
            case ItkImageEvaluationFilterIds.AdvancedNormalization: return new UnmanagedSettings<ItkImageEvaluations.AdvancedNormalizationExtrema>();
            case ItkImageEvaluationFilterIds.LOGRangeAndThreshold: return new UnmanagedSettings<ItkImageEvaluations.ExtremaAndThreshold>();
            case ItkImageEvaluationFilterIds.NucleusSeeding: return new UnmanagedSettings<ItkImageEvaluations.Histogram>();
            case ItkImageEvaluationFilterIds.GradientMagnitudeQuantileEvaluator: return new UnmanagedSettings<ItkImageEvaluations.Extrema>();
            default:
                // Any id without a case ends here, so adding an enum member without a mapping
                // fails at run time rather than compile time.
                throw new NotImplementedException($"EvaluationsConverter.CreateResult: Unknown evaluator type: {evaluatorId}");
        }
    }
    /// <summary>
    /// Binary-image evaluators have their own id enum; only ChannelMathEvaluator is mapped, to
    /// Extrema, and every other value throws.
    /// </summary>
    public static IUnmanagedSettings CreateResult(ItkBinaryImageEvaluationFilterIds evaluatorId)
    {

        switch (evaluatorId)
        {
            case ItkBinaryImageEvaluationFilterIds.ChannelMathEvaluator: return new UnmanagedSettings<ItkImageEvaluations.Extrema>();
            default:
                throw new NotImplementedException($"EvaluationsConverter.CreateResult: Unknown evaluator type: {evaluatorId}");
        }
    }
    /// <summary>
    /// Must be given the object CreateResult made for the same id. The explicit cast in each case
    /// throws InvalidCastException if the result was created for an id with a different struct
    /// type, for example a Statistics result passed in with id Extrema.
    /// </summary>
    public static ImageEvaluation EvaluateResult(ItkImageEvaluationFilterIds evaluatorId, IUnmanagedSettings result)
    {
        switch (evaluatorId)
        {
            // The cast fixes the generic argument, which is what makes the compiler pick the
            // matching private ConvertResult overload.
            case ItkImageEvaluationFilterIds.Extrema: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.Extrema>)result);
            case ItkImageEvaluationFilterIds.Statistics: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.Statistics>)result);
            case ItkImageEvaluationFilterIds.Histogram: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.Histogram>)result);
            case ItkImageEvaluationFilterIds.OrientedBoundingBoxEvaluator: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.OrientedBoundingBox>)result);
            case ItkImageEvaluationFilterIds.InnerSphereEvaluator: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.Sphere>)result);
            case ItkImageEvaluationFilterIds.Texture2DEvaluator: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.Texture2DStatistics>)result);
            case ItkImageEvaluationFilterIds.MembraneEnhancementEvaluator: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.Extrema>)result);
            case ItkImageEvaluationFilterIds.ObjectnessMeasureEvaluator: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.Extrema>)result);
            case ItkImageEvaluationFilterIds.Canny: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.Extrema>)result);
            case ItkImageEvaluationFilterIds.GradientMagnitude: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.Extrema>)result);
            case ItkImageEvaluationFilterIds.AdvancedNormalization: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.AdvancedNormalizationExtrema>)result);
            case ItkImageEvaluationFilterIds.LOGRangeAndThreshold: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.ExtremaAndThreshold>)result);
            case ItkImageEvaluationFilterIds.NucleusSeeding: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.Histogram>)result);
            case ItkImageEvaluationFilterIds.GradientMagnitudeQuantileEvaluator: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.Extrema>)result);
            default:
                throw new NotImplementedException($"EvaluationsConverter.EvaluateResult: Unknown evaluator type: {evaluatorId}");
        }
    }
    /// <summary>
    /// Counterpart of the binary CreateResult overload; the cast to Extrema must match what that
    /// overload allocated for ChannelMathEvaluator.
    /// </summary>
    public static ImageEvaluation EvaluateResult(ItkBinaryImageEvaluationFilterIds evaluatorId, IUnmanagedSettings result)
    {
        switch (evaluatorId)
        {
            case ItkBinaryImageEvaluationFilterIds.ChannelMathEvaluator: return ConvertResult((UnmanagedSettings<ItkImageEvaluations.Extrema>)result);
            default:
                throw new NotImplementedException($"EvaluationsConverter.EvaluateResult: Unknown evaluator type: {evaluatorId}");
        }
    }

    /// <summary>
    /// Only a result that is an UnmanagedSettings&lt;Histogram&gt; triggers a native call; every
    /// other result type is left alone here.
    /// </summary>
    internal static void DeleteResult(ItkBinaryImageEvaluationFilterIds id, IUnmanagedSettings result)
    {
        // If you're looking for ChannelMath -- it currently does not reserve anything on the Heap :))
        if (result is UnmanagedSettings<ItkImageEvaluations.Histogram> histogramSettings)
        {
            // Passes the struct by reference, so the native side works on the stored struct itself
            // rather than a copy.
            NativeMethods.ITKDeleteEvaluationHistogram(ref histogramSettings.Value);
        }
    }

    /// <summary>
    /// Same rule as the binary overload: because NucleusSeeding and Histogram both get a Histogram
    /// result in CreateResult, both are released here, and all other ids need no native cleanup.
    /// </summary>
    internal static void DeleteResult(ItkImageEvaluationFilterIds id, IUnmanagedSettings result)
    {
        if (result is UnmanagedSettings<ItkImageEvaluations.Histogram> histogramSettings)
        {
            NativeMethods.ITKDeleteEvaluationHistogram(ref histogramSettings.Value);
        }
    }

    /// <summary>
    /// Takes a ref to the stored struct instead of copying it, then copies only the minimum and
    /// maximum into the managed Extrema.
    /// </summary>
    private static Extrema ConvertResult(UnmanagedSettings<ItkImageEvaluations.Extrema> statistics)
    {
        ref var settings = ref statistics.Value;

        return new Extrema()
        {
            Minimum = settings.minimum,
            Maximum = settings.maximum,
        };
    }
    /// <summary>
    /// Same as the Extrema conversion plus the threshold field, used for LOGRangeAndThreshold
    /// results.
    /// </summary>
    private static ExtremaAndThreshold ConvertResult(UnmanagedSettings<ItkImageEvaluations.ExtremaAndThreshold> statistics)
    {
        ref var settings = ref statistics.Value;

        return new ExtremaAndThreshold()
        {
            Minimum = settings.minimum,
            Maximum = settings.maximum,
            Threshold = settings.threshold,
        };
    }
    /// <summary>
    /// Copies all six statistics; the native field standarddeviation becomes StandardDeviation.
    /// </summary>
    private static Statistics ConvertResult(UnmanagedSettings<ItkImageEvaluations.Statistics> statistics)
    {
        ref var settings = ref statistics.Value;

        return new Statistics()
        {
            Minimum = settings.minimum,
            Maximum = settings.maximum,
            Mean = settings.mean,
            Sum = settings.sum,
            StandardDeviation = settings.standarddeviation,
            Variance = settings.variance,
        };
    }
    /// <summary>
    /// Marked unsafe because it dereferences the native bins pointer. The counts are copied into a
    /// new managed long array sized by binCount, so the returned Histogram no longer depends on
    /// native memory once DeleteResult runs. A binCount of 0 gives an empty array, and a negative
    /// binCount makes the array allocation throw OverflowException.
    /// </summary>
    private static unsafe Histogram ConvertResult(UnmanagedSettings<ItkImageEvaluations.Histogram> histogram)
    {
        ref var settings = ref histogram.Value;

        var native = new Histogram()
        {
            Minimum = settings.minimum,
            Maximum = settings.maximum,
            NumberOfBins = settings.binCount,
            Frequencies = new long[settings.binCount]
        };

        // Copies element by element with no check on the pointer; it relies on the native side
        // having written at least binCount longs. Example: binCount 4 copies bins[0] to bins[3]
        // into Frequencies[0..3].
        for (int i = 0; i < settings.binCount; i++)
        {
            native.Frequencies[i] = settings.bins[i];
        }

        return native;
    }
    /// <summary>
    /// Copies the origin and the three axis vectors (longest, middle, shortest) component by
    /// component into the managed box.
    /// </summary>
    private static OrientedBoundingBox ConvertResult(UnmanagedSettings<ItkImageEvaluations.OrientedBoundingBox> statistics)
    {
        ref var settings = ref statistics.Value;

        return
        new OrientedBoundingBox()
        {
            OriginX = settings.originX,
            OriginY = settings.originY,
            OriginZ = settings.originZ,
            LongestVectorX = settings.longestVectorX,
            LongestVectorY = settings.longestVectorY,
            LongestVectorZ = settings.longestVectorZ,
            MiddleVectorX = settings.middleVectorX,
            MiddleVectorY = settings.middleVectorY,
            MiddleVectorZ = settings.middleVectorZ,
            ShortestVectorX = settings.shortestVectorX,
            ShortestVectorY = settings.shortestVectorY,
            ShortestVectorZ = settings.shortestVectorZ,
        };
    }
    /// <summary>
    /// Copies the sphere centre and radius one to one.
    /// </summary>
    private static Sphere ConvertResult(UnmanagedSettings<ItkImageEvaluations.Sphere> statistics)
    {
        ref var settings = ref statistics.Value;

        return new Sphere()
        {
            OriginX = settings.originX,
            OriginY = settings.originY,
            OriginZ = settings.originZ,
            Radius = settings.radius,
        };
    }
    /// <summary>
    /// Copies a sum and a squared sum for each of the eight texture features, matching fields by
    /// name, so the native field order does not matter here.
    /// </summary>
    private static Texture2DStatistics ConvertResult(UnmanagedSettings<ItkImageEvaluations.Texture2DStatistics> statistics)
    {
        ref var settings = ref statistics.Value;

        return new Texture2DStatistics()
        {
            SpotSum = settings.SpotSum,
            SpotSquaredSum = settings.SpotSquaredSum,
            HoleSum = settings.HoleSum,
            HoleSquaredSum = settings.HoleSquaredSum,
            EdgeSum = settings.EdgeSum,
            EdgeSquaredSum = settings.EdgeSquaredSum,
            RidgeSum = settings.RidgeSum,
            RidgeSquaredSum = settings.RidgeSquaredSum,
            ValleySum = settings.ValleySum,
            ValleySquaredSum = settings.ValleySquaredSum,
            SaddleSum = settings.SaddleSum,
            SaddleSquaredSum = settings.SaddleSquaredSum,
            BrightSum = settings.BrightSum,
            BrightSquaredSum = settings.BrightSquaredSum,
            DarkSum = settings.DarkSum,
            DarkSquaredSum = settings.DarkSquaredSum,
        };
    }
    /// <summary>
    /// Copies the data range and the LOG range; the native field prefix lOG maps to the managed LOG
    /// names.
    /// </summary>
    private static AdvancedNormalizationExtrema ConvertResult(UnmanagedSettings<ItkImageEvaluations.AdvancedNormalizationExtrema> statistics)
    {
        ref var settings = ref statistics.Value;

        return new AdvancedNormalizationExtrema()
        {
            DataMinimum = settings.dataMinimum,
            DataMaximum = settings.dataMaximum,
            LOGMinimum = settings.lOGMinimum,
            LOGMaximum = settings.lOGMaximum,
        };
    }
}
