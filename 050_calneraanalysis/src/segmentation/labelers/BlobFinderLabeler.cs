/*
 * Configures blob-finder segmentation and, before labeling, fills the LoG minimum and maximum in
 * the shared BlobFinderSegmentationSettings according to the normalization mode. Manual mode
 * copies the user Minimum and Maximum. The global mode evaluates one time point once, in Prepare.
 * Per-time-point mode evaluates each frame, in PrepareFrame. The range comes from raw intensity
 * extrema when exponential normalization is on, otherwise from a LoG range evaluation that depends
 * on Diameter. Results are cached in m_bufferedExtrema and m_bufferedIndex; setters that change
 * what that range would be clear the cache, and every changing setter drops the cached processing
 * properties.
 */
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preferences;
using calnera.analysis.preview;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;
using System;
using System.Linq;

namespace calnera.analysis.segmentation.labelers
{
  /// <summary>
  /// BlobFinder based labeler implementation
  /// </summary>
  public class BlobFinderLabeler : IntensityBasedLabeler
  {
    /// <summary>
    /// The normalization to apply
    /// </summary>
    private BlobFinderNormalization m_normalization;

    /// <summary>
    /// The minimum to apply during entire processing (if needed)
    /// </summary>
    private double m_minimum;

    /// <summary>
    /// The maximum to apply during entire processing (if needed)
    /// </summary>
    private double m_maximum;

    /// <summary>
    /// The buffered extrema from given parameters
    /// </summary>
    private Extrema? m_bufferedExtrema;

    /// <summary>
    /// The buffered index if necessary
    /// </summary>
    private int m_bufferedIndex;

    /// <summary>
    /// The diameter when parsing mode is manual
    /// </summary>
    public double Diameter
    {
      get
      {
        // Each settings-backed property casts m_settings, which the constructor sets to a
        // BlobFinderSegmentationSettings instance.
        return (m_settings as BlobFinderSegmentationSettings).Diameter;
      }
      set
      {
        // Assigning an equal value does nothing, so caches survive repeated identical assignments.
        if (Diameter != value)
        {
          (m_settings as BlobFinderSegmentationSettings).Diameter = value;
          CleanProcessingPropertiesBuffer();
          // A new diameter only changes the LoG-based range, so the cache is dropped only in that
          // mode; raw intensity extrema used by exponential normalization do not depend on the
          // diameter and stay valid.
          if (!UseExponentialNormalization)
          {
            ClearBuffer();
          }
        }
      }
    }

    /// <summary>
    /// The normalization to apply
    /// </summary>
    public BlobFinderNormalization Normalization
    {
      get
      {
        return m_normalization;
      }
      set
      {
        // Switching mode discards the cache, so a range evaluated globally is not reused as a
        // per-frame range or the reverse.
        if (m_normalization != value)
        {
          m_normalization = value;
          CleanProcessingPropertiesBuffer();
          ClearBuffer();
        }
      }
    }

    /// <summary>
    /// A flag to determine if inner values between 0 and 1 shall be applied as exponential function to the LoG
    /// </summary>
    public bool UseExponentialNormalization
    {
      get
      {
        return (m_settings as BlobFinderSegmentationSettings).UseExponentialNormalization;
      }
      set
      {
        // Toggling switches between raw intensity extrema and LoG range evaluation, so any cached
        // range is of the wrong kind and is cleared.
        if (UseExponentialNormalization != value)
        {
          (m_settings as BlobFinderSegmentationSettings).UseExponentialNormalization = value;
          CleanProcessingPropertiesBuffer();
          ClearBuffer();
        }
      }
    }

    /// <summary>
    /// The minimum to apply during entire processing (if needed)
    /// </summary>
    public double Minimum
    {
      get
      {
        return m_minimum;
      }
      set
      {
        // Only Manual mode reads this bound; clearing the cache here also makes the other modes
        // evaluate again on their next preparation.
        if (m_minimum != value)
        {
          m_minimum = value;
          CleanProcessingPropertiesBuffer();
          ClearBuffer();
        }
      }
    }

    /// <summary>
    /// The maximum to apply during entire processing (if needed)
    /// </summary>
    public double Maximum
    {
      get
      {
        return m_maximum;
      }
      set
      {
        // Same handling as Minimum: a changed bound clears the cache and the processing
        // properties.
        if (m_maximum != value)
        {
          m_maximum = value;
          CleanProcessingPropertiesBuffer();
          ClearBuffer();
        }
      }
    }

    /// <summary>
    /// Value between 0% and 100% describing how much z stacks shall differ
    /// </summary>
    public double Threshold
    {
      get
      {
        return (m_settings as BlobFinderSegmentationSettings).Threshold;
      }
      set
      {
        // Threshold is not an input to the range evaluation, so the extrema cache survives and
        // only the processing properties are refreshed.
        if (Threshold != value)
        {
          (m_settings as BlobFinderSegmentationSettings).Threshold = value;
          CleanProcessingPropertiesBuffer();
        }
      }
    }

    /// <summary>
    /// Value between 0 and 1 that assigns the intensity level to the threshold
    /// </summary>
    public double Level
    {
      get
      {
        return (m_settings as BlobFinderSegmentationSettings).Level;
      }
      set
      {
        // Like Threshold, Level leaves the evaluated range untouched and only invalidates the
        // processing properties.
        if (Level != value)
        {
          (m_settings as BlobFinderSegmentationSettings).Level = value;
          CleanProcessingPropertiesBuffer();
        }
      }
    }

    /// <summary>
    /// Provides an overview of layers that can be filled by <see cref="M:calnera.processing.ImageToLabelFilter.ProcessBlockWithIntermediateSteps(calnera.processing.data.ProcessingBlock,calnera.processing.data.IntermediateBlock,System.Int64@,calnera.ImageAbstraction.IProgressMonitor)" />
    /// </summary>
    public override PreviewLayerDescription[] PreviewLayerDescriptions
    {
      get
      {
        // Expects the base layers to contain at least one entry, since the first one is rewritten
        // below.
        PreviewLayerDescription[] layers = base.PreviewLayerDescriptions;
        layers[0].Type = PreviewLayerType.Thresholded;
        // The threshold is reported as a percentage, e.g. Threshold 0.2 gives LowerThreshold 20.
        layers[0].AdditionalInformation = new ThresholdInformation()
        {
          LowerThreshold = (float)Threshold * 100f
        };
        return layers;
      }
    }

    /// <summary>
    /// Default constructor
    /// </summary>
    public BlobFinderLabeler()
      : base(ImageSegmentationIdentifiers.BlobFinderSegmentationFilterID)
    {
      // Init from preferences
      m_settings = new BlobFinderSegmentationSettings()
                   {
                     Diameter = 8,
                     Level = 0.04,
                     Threshold = 0.2,
                     LOGMinimum = double.NaN,
                     LOGMaximum = double.NaN,
                     Connectivity = (calnera.processing.settings.ConnectivityType)AnalysisPreferences.Get().Connectivity,
                     UseExponentialNormalization = true
                   };

      // By default the range comes from the first available time point; Manual mode starts from
      // the bounds 0 to 255.
      m_normalization = BlobFinderNormalization.FirstTimePointGlobal;
      m_minimum = 0;
      m_maximum = 255;
    }

    #region processing buffer

    /// <summary>
    /// Forgets the cached range; an index of -1 marks that no frame is cached, so PrepareFrame
    /// evaluates again for the next frame it is given.
    /// </summary>
    public void ClearBuffer()
    {
      m_bufferedExtrema = null;
      m_bufferedIndex = -1;
    }

    #endregion processing buffer

    #region implemented abstract members of Labeler

    /// <summary>
    /// Returns the required work amount for a pixelmap of the give size when running the labeler on the whole pixelmap at once
    /// </summary>
    /// <param name="input"></param>
    /// <param name="extent"></param>
    /// <param name="step"></param>
    /// <returns></returns>
    public override double RequiredWorkAmount(VoxelStorage input, Extent extent, int step = 0)
    {
      // Only one step per mode carries the evaluation cost: step 1 for the global mode and any
      // unlisted mode, step 2 for per-time-point mode, none for Manual.
      switch (m_normalization)
      {
        case BlobFinderNormalization.FirstTimePointGlobal:
        default:
          if (step == 1)
          {
            return RequiredPreparationAmount(input, extent, false);
          }
          break;

        case BlobFinderNormalization.PerTimePoint:
          if (step == 2)
          {
            return RequiredPreparationAmount(input, extent, true);
          }
          break;

        case BlobFinderNormalization.Manual:
          break;
      }
      // Step 4 costs 1 in every mode; every other step costs 0.
      if (step == 4)
      {
        return 1;
      }
      return 0;
    }

    /// <summary>
    /// Gets the required preparation amount if required at all regarding given parameters
    /// </summary>
    /// <param name="input"></param>
    /// <param name="extent"></param>
    /// <param name="perFrame"></param>
    /// <returns></returns>
    private double RequiredPreparationAmount(VoxelStorage input, Extent extent, bool perFrame)
    {
      // A cached range makes preparation free: always in global mode, and in per-frame mode only
      // when the extent is the single time point that was cached.
      if (m_bufferedExtrema != null)
      {
        if (perFrame)
        {
          if (extent.CroppedBounds.SizeT == 1 && (extent.CroppedBounds.T1 == m_bufferedIndex))
          {
            return 0;
          }
        }
        else
        {
          return 0;
        }
      }
      // Without a channel there is nothing to evaluate, so no cost is reported.
      if (input?.Extent?.Channels == null)
      {
        return 0;
      }
      ChannelIdentifier? channel = input.Extent.Channels.FirstOrDefault();
      if (channel == null)
      {
        return 0;
      }
      long volume = extent.CroppedBounds.Volume;
      // Global preparation is measured against every time point of the extent, per-frame
      // preparation against one.
      if (!perFrame)
      {
        volume *= extent.CroppedBounds.SizeT;
      }

      // The evaluation amount is how many voxels the evaluator will sample for this channel.
      EvaluationRequest.DetermineEvaluationSettings(input.GetAvailableExtent(channel), AnalysisPreferences.Get().DefaultEvaluationAmount, out long evaluationAmount, out _, out _);

      // The raw extrema evaluation is weighted at a hundredth of the LoG evaluation, e.g.
      // 1,000,000 sampled voxels of a 10,000,000 volume give 0.001 here and 0.1 otherwise.
      if (UseExponentialNormalization)
      {
        return 0.01 * evaluationAmount / volume;
      }
      else
      {
        return (double)evaluationAmount / volume;
      }
    }

    /// <summary>
    /// Prepares depending on given parameters
    /// </summary>
    /// <returns></returns>
    public override OperationResult Prepare(VoxelStorage storage, Extent extent,
                                            ChannelIdentifierWithComponent[]? channels, ProcessingFlags processingFlags,
                                            IProgressMonitor monitor)
    {
      switch (m_normalization)
      {
        // Per-time-point mode does its evaluation in PrepareFrame, so Prepare only reports
        // completion.
        case BlobFinderNormalization.PerTimePoint:
          monitor.Done();
          return OperationResult.Ok();

        // Manual mode needs no evaluation: the user bounds become the LoG range directly.
        case BlobFinderNormalization.Manual:
          (m_settings as BlobFinderSegmentationSettings).LOGMinimum = m_minimum;
          (m_settings as BlobFinderSegmentationSettings).LOGMaximum = m_maximum;
          monitor.Done();
          return OperationResult.Ok();

        default:
          // Global mode evaluates once and reuses m_bufferedExtrema across later Prepare calls
          // until a setter or ClearBuffer empties it.
          if (m_bufferedExtrema == null)
          {
            ChannelIdentifierWithComponent? channel = channels?.FirstOrDefault();
            if (channel == null)
            {
              return OperationResult.Error("Missing channel");
            }

            // The time point defaults to the first cropped time point of the storage;
            // first-time-point mode uses the first time point available for the channel instead.
            int time = storage.Extent.CroppedBounds.T1;
            if (m_normalization == BlobFinderNormalization.FirstTimePointGlobal)
            {
              time = storage.GetAvailableExtent(channel.Channel).CroppedBounds.T1;
            }
            Extrema? extrema;
            // Exponential normalization needs plain intensity extrema, so the extrema evaluator
            // runs with empty settings.
            if (UseExponentialNormalization)
            {
              EvaluationRequest request = new(storage, channel.Channel, time)
              {
                EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID,
                Settings = new IProcessingSettings[] { calnera.processing.settings.ProcessingSettings.Empty },
                EvaluationFlags = processingFlags,
                Component = channel.Component
              };
              extrema = ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor)?.FirstOrDefault();

              // Checked before caching, so a canceled evaluation is never stored and the next call
              // evaluates again.
              if (monitor.IsCanceled)
              {
                return OperationResult.Canceled();
              }

              m_bufferedExtrema = extrema;
            }
            else
            {
              // Otherwise the LoG response range is evaluated with the current diameter, range
              // only and without exponential normalization; this is why a diameter change clears
              // the cache in this mode.
              EvaluationRequest request = new(storage, channel.Channel, time)
              {
                EvaluatorId = ImageEvaluationIdentifiers.LOGRangeAndThresholdEvaluatorID,
                Settings = new IProcessingSettings[] { new LOGRangeAndEvaluatorSettings() { Diameter = (m_settings as BlobFinderSegmentationSettings).Diameter, EvaluateRangeOnly = true, UseExponentialNormalization = false} },
                EvaluationFlags = processingFlags,
                Component = channel.Component
              };
              extrema = ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor)?.FirstOrDefault();

              if (monitor.IsCanceled)
              {
                return OperationResult.Canceled();
              }

              m_bufferedExtrema = extrema;
            }
          }

          // Also reached when the evaluator returned no result.
          if (m_bufferedExtrema == null)
          {
            return OperationResult.Error("Could not prepare frame.");
          }

          // adopt
          (m_settings as BlobFinderSegmentationSettings).LOGMinimum = m_bufferedExtrema.Minimum;
          (m_settings as BlobFinderSegmentationSettings).LOGMaximum = m_bufferedExtrema.Maximum;
          monitor.Done();
          return monitor.Result();
      }
    }

    public override OperationResult PrepareFrame(VoxelStorage storage, Extent extent,
                                                 ChannelIdentifierWithComponent[]? channels,
                                                 int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
    {
      // Only per-time-point mode works per frame; the other modes were fully handled in Prepare.
      if (m_normalization != BlobFinderNormalization.PerTimePoint)
      {
        monitor.Done();
        return OperationResult.Ok(); ;
      }

      // Evaluates only when nothing is cached or the cache belongs to another frame, e.g. frames
      // 3, 3, 4 lead to two evaluations.
      if (m_bufferedExtrema == null || m_bufferedIndex != frame)
      {
        ChannelIdentifierWithComponent? channel = channels?.FirstOrDefault();
        if (channel == null)
        {
          return OperationResult.Error("Missing channel");
        }

        Extrema? extrema;
        if (UseExponentialNormalization)
        {
          EvaluationRequest request = new(storage, channel.Channel, frame)
          {
            EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID,
            Settings = new IProcessingSettings[] { calnera.processing.settings.ProcessingSettings.Empty },
            EvaluationFlags = processingFlags,
            Component = channel.Component
          };
          extrema = ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor)?.FirstOrDefault();

          if (monitor.IsCanceled)
          {
            return OperationResult.Canceled();
          }

          m_bufferedExtrema = extrema;
        }
        else
        {
          EvaluationRequest request = new(storage, channel.Channel, frame)
          {
            EvaluatorId = ImageEvaluationIdentifiers.LOGRangeAndThresholdEvaluatorID,
            Settings = new IProcessingSettings[] { new LOGRangeAndEvaluatorSettings() { Diameter = (m_settings as BlobFinderSegmentationSettings).Diameter, EvaluateRangeOnly = true, UseExponentialNormalization = false } },
            EvaluationFlags = processingFlags,
            Component = channel.Component
          };
          extrema = ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor)?.FirstOrDefault();

          if (monitor.IsCanceled)
          {
            return OperationResult.Canceled();
          }

          m_bufferedExtrema = extrema;
        }

        // Recorded even when the evaluator returned nothing; the null check above still forces a
        // new evaluation for the same frame.
        m_bufferedIndex = frame;
      }

      // The frame's range is written into the settings on every call, including when it came from
      // the cache.
      if (m_bufferedExtrema != null)
      {
        // adopt on a per time point basis
        (m_settings as BlobFinderSegmentationSettings).LOGMinimum = m_bufferedExtrema.Minimum;
        (m_settings as BlobFinderSegmentationSettings).LOGMaximum = m_bufferedExtrema.Maximum;

        monitor.Done();
        return monitor.Result();
      }

      return OperationResult.Error("Could not prepare frame.");
    }

    #endregion implemented abstract members of Labeler
  }
}
