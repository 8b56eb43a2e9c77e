/*
 * Computes an objectness measure on images by exposing ObjectnessMeasureSettings through typed
 * properties and by gathering the frame's extrema before each frame is processed, so the settings
 * can carry global bounds. PrepareFrame runs the objectness evaluator over the whole frame and
 * stores its Extrema in m_extrema. GetProcessingSettings then turns each stored Extrema into its
 * own settings copy, so PrepareFrame has to run first for those bounds to be used. In a non-tiled
 * preview the evaluation is skipped, and the single base settings object is passed on with NaN
 * bounds.
 */
using System.Linq;

using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.analysis.imageToImage.filters;

public class ObjectnessMeasureFilter :
    FullIntensityRangeImageToImageFilter
{
    /// <summary>
    /// Holds the Extrema from the last PrepareFrame, or null after a non-tiled preview. It keeps
    /// its value until the next PrepareFrame call. It decides whether GetProcessingSettings returns
    /// one shared settings object or one object per entry.
    /// </summary>
    private Extrema[] m_extrema;
    
    public ObjectnessMeasureFilter() :
        base(ImageToImageIdentifiers.ObjectnessMeasureFilterId)
    {
        // The global bounds start as NaN. Shown code only writes real values into the copies built
        // in GetProcessingSettings once extrema are known.
        m_settings = new ObjectnessMeasureSettings
        {
            Alpha = 0.75,
            Beta = 0.75,
            Gamma = 5,
            MinSigma = 5,
            MaxSigma = 10,
            NumSigmaSteps = 10,
            UseLogarithmicStepMethod = true,
            ObjectDimension = 1,
            BrightObjects = true,
            InvertMask = false,
            MaskInput = false,
            MaskThreshold = SeedLoadingComplexity,
            GlobalMaximum = double.NaN,
            GlobalMinimum = double.NaN
        };
    }
    
    public double Alpha
    {
        get => (m_settings as ObjectnessMeasureSettings)!.Alpha;
        set
        {
            // Each setter here writes the setting and clears the processing buffer only when the
            // value actually changes, so assigning the current value keeps cached results.
            if (Alpha != value)
            {
                (m_settings as ObjectnessMeasureSettings)!.Alpha = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    public double Beta
    {
        get => (m_settings as ObjectnessMeasureSettings)!.Beta;
        set
        {
            if (Beta != value)
            {
                (m_settings as ObjectnessMeasureSettings)!.Beta = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// Sensitivity is stored as the Gamma field of the settings.
    /// </summary>
    public double Sensitivity
    {
        get => (m_settings as ObjectnessMeasureSettings)!.Gamma;
        set
        {
            if (Sensitivity != value)
            {
                (m_settings as ObjectnessMeasureSettings)!.Gamma = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// MinObjectSize and MaxObjectSize are stored as MinSigma and MaxSigma.
    /// </summary>
    public double MinObjectSize
    {
        get => (m_settings as ObjectnessMeasureSettings)!.MinSigma;
        set
        {
            if (MinObjectSize != value)
            {
                (m_settings as ObjectnessMeasureSettings)!.MinSigma = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    public double MaxObjectSize
    {
        get => (m_settings as ObjectnessMeasureSettings)!.MaxSigma;
        set
        {
            if (MaxObjectSize != value)
            {
                (m_settings as ObjectnessMeasureSettings)!.MaxSigma = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// NumIterations is stored as NumSigmaSteps.
    /// </summary>
    public int NumIterations
    {
        get => (m_settings as ObjectnessMeasureSettings)!.NumSigmaSteps;
        set
        {
            if (NumIterations != value)
            {
                (m_settings as ObjectnessMeasureSettings)!.NumSigmaSteps = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    public bool UseLogarithmicSteps
    {
        get => (m_settings as ObjectnessMeasureSettings)!.UseLogarithmicStepMethod;
        set
        {
            if (UseLogarithmicSteps != value)
            {
                (m_settings as ObjectnessMeasureSettings)!.UseLogarithmicStepMethod = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }
    
    public int ObjectDimension
    {
        get => (m_settings as ObjectnessMeasureSettings)!.ObjectDimension;
        set
        {
            if (ObjectDimension != value)
            {
                (m_settings as ObjectnessMeasureSettings)!.ObjectDimension = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    public bool BrightObjects
    {
        get => (m_settings as ObjectnessMeasureSettings)!.BrightObjects;
        set
        {
            if (BrightObjects != value)
            {
                (m_settings as ObjectnessMeasureSettings)!.BrightObjects = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }
    
    public bool InvertMask
    {
        get => (m_settings as ObjectnessMeasureSettings)!.InvertMask;
        set
        {
            if (InvertMask != value)
            {
                (m_settings as ObjectnessMeasureSettings)!.InvertMask = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }
    
    public bool MaskInput
    {
        get => (m_settings as ObjectnessMeasureSettings)!.MaskInput;
        set
        {
            if (MaskInput != value)
            {
                (m_settings as ObjectnessMeasureSettings)!.MaskInput = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }
    
    public double MaskThreshold
    {
        get => (m_settings as ObjectnessMeasureSettings)!.MaskThreshold;
        set
        {
            if (MaskThreshold != value)
            {
                (m_settings as ObjectnessMeasureSettings)!.MaskThreshold = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// Work weights per filter step: step 2 counts 1, step 4 counts 10 and every other step counts
    /// 0, so step 4 weighs ten times as much as step 2.
    /// </summary>
    public override double RequiredWorkAmount(Extent extent, int filterStep)
    {
        return filterStep switch
        {
            2 => 1,
            4 => 10,
            _ => 0
        };
    }

    public override OperationResult PrepareFrame(
        VoxelStorage storage,
        Extent extent,
        ChannelIdentifier channel,
        int frame,
        ProcessingFlags processingFlags,
        IProgressMonitor monitor)
    {
        // A preview that is not tiled skips the full-frame evaluation. The global bounds go back
        // to NaN, and stale extrema are dropped so GetProcessingSettings falls back to the single
        // base settings. The monitor is then marked done.
        if (processingFlags.HasFlag(ProcessingFlags.Preview) &&
            !processingFlags.HasFlag(ProcessingFlags.Tiled))
        {
            (m_settings as ObjectnessMeasureSettings)!.GlobalMinimum = double.NaN;
            (m_settings as ObjectnessMeasureSettings)!.GlobalMaximum = double.NaN;
            m_extrema = null;
            monitor.Done();
            return OperationResult.Ok();
        }
        
        // Evaluates the whole frame rather than the cropped bounds, and passes the current
        // settings to the evaluator.
        var extrema = ImageEvaluatorUtil.Evaluate<Extrema>(
            new EvaluationRequest(
                storage,
                channel,
                frame,
                useCroppedBounds: false)
            {
                EvaluatorId = ImageEvaluationIdentifiers.ObjectnessMeasureEvaluatorId,
                Settings = [m_settings],
                EvaluationFlags = processingFlags
            },
            monitor);
        
        // Cancellation is checked first, so a canceled run reports Canceled rather than the error
        // a null result would give.
        if (monitor.IsCanceled)
            return OperationResult.Canceled();

        if (extrema == null)
            return OperationResult.Error("Could not prepare frame.");
        
        // The extrema are stored only on success; on cancel or error, m_extrema keeps its previous
        // value.
        m_extrema = extrema;
        return OperationResult.Ok();
    }

    protected override IProcessingSettings[] GetProcessingSettings(
        PixelSize pixelSize,
        PixelType pixelType)
    {
        // Without extrema, the base settings object itself is returned with whatever global bounds
        // it holds, which are NaN after construction or after a preview.
        if (m_extrema == null)
            return [m_settings];

        var settings = m_settings as ObjectnessMeasureSettings;

        // Builds one independent copy per Extrema entry, each carrying that entry's Minimum and
        // Maximum as global bounds. For example, two entries give two settings objects that differ
        // only in those bounds. Copying leaves m_settings unchanged.
        return m_extrema.Select(e => new ObjectnessMeasureSettings
        {
            Alpha = settings!.Alpha,
            Beta = settings!.Beta,
            Gamma = settings!.Gamma,
            MinSigma = settings!.MinSigma,
            MaxSigma = settings!.MaxSigma,
            NumSigmaSteps = settings!.NumSigmaSteps,
            UseLogarithmicStepMethod = settings!.UseLogarithmicStepMethod,
            ObjectDimension = settings!.ObjectDimension,
            BrightObjects = settings!.BrightObjects,
            InvertMask = settings!.InvertMask,
            MaskInput = settings!.MaskInput,
            MaskThreshold = settings!.MaskThreshold,
            GlobalMinimum = e.Minimum,
            GlobalMaximum = e.Maximum
        }).ToArray();
    }
}
