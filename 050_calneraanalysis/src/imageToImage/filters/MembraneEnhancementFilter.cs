/*
 * Membrane enhancement filter that prepares each frame in up to two evaluation passes and turns
 * their results into processing settings, one entry per extrema entry. PrepareFrame first gets
 * data extrema from the extrema evaluator. Then, except for previews that are not tiled, it runs
 * the membrane enhancement evaluator to get global extrema. GetProcessingSettings joins the width
 * and gap values with both sets of extrema, pairing them by index, and falls back to the plain
 * settings before any preparation. The width and gap setters clear the processing properties
 * buffer only when a value actually changes.
 */
namespace calnera.analysis.imageToImage.filters
{
    using System;
    using System.Linq;
    using calnera.analysis.core;
    using calnera.analysis.design;
    using calnera.analysis.imageEvaluation;
    using calnera.analysis.imageProcessing.filters;
    using calnera.analysis.imageProcessing.processing;    
    using calnera.ImageAbstraction;
    using calnera.processing;
    using calnera.processing.data;
    using calnera.processing.settings;

  
    public class MembraneEnhancementFilter : FullIntensityRangeImageToImageFilter
    {
        #region members

        /// <summary>
        /// Result of the first preparation pass. It is reset to null at the start of every
        /// PrepareFrame and set only when that pass returns a result.
        /// </summary>
        private Extrema[] m_dataExtrema;

        /// <summary>
        /// Result of the membrane enhancement pass. It stays null for untiled previews, and the
        /// settings then carry NaN global limits.
        /// </summary>
        private Extrema[] m_globalExtrema;
        #endregion

        #region constructor

        public MembraneEnhancementFilter() 
            : base(ImageToImageIdentifiers.MembraneEnhancementFilterId)
        {
            // The global limits start as NaN, the same value GetProcessingSettings uses when no
            // global extrema exist.
            m_settings = new MembraneEnhancementSettings()
            {
                MembraneWidth = 1,
                MaxGapSize = 1,
                GlobalMinimum = double.NaN,
                GlobalMaximum = double.NaN
            };
        }

        #endregion

        #region properties
        public double MembraneWidth
        {
            get { return ((MembraneEnhancementSettings)m_settings).MembraneWidth; }
            set
            {
                // Only a real change clears the buffer, so assigning the current width again keeps
                // the buffered processing properties.
                if (MembraneWidth != value)
                {
                    ((MembraneEnhancementSettings)m_settings).MembraneWidth = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public double MaxGapSize
        {
            get { return ((MembraneEnhancementSettings)m_settings).MaxGapSize; }
            set
            {
                if (MaxGapSize != value)
                {
                    ((MembraneEnhancementSettings)m_settings).MaxGapSize = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        #endregion

        #region virtuals

        /// <summary>
        /// Work weights by step: step 2 counts 1.0, step 4 counts 10.0 and every other step counts
        /// 0.0, so step 4 weighs ten times as much as step 2.
        /// </summary>
        public override Double RequiredWorkAmount(Extent extent, int filterStep)
        {
            switch (filterStep)
            {
                case 2:
                    return 1.0;
                case 4:
                    return 10.0;
            }

            return 0.0;                       
        }

        public override OperationResult PrepareFrame(VoxelStorage storage, Extent extent, ChannelIdentifier channel, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // Progress is split into two units, one per evaluation pass, and each
            // SubProgressMonitor below takes 1.0 of them.
            monitor.BeginTask(2); // two main steps

            m_dataExtrema = null; // previous results could stem from a different frame, slice, or region
            m_globalExtrema = null;
            Extrema[] result;

            // obtain local extrema
            var request = new EvaluationRequest(storage, channel, frame, false);
            request.EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID;
            // The first pass uses the stored settings object as it is, not the per-entry settings
            // built by GetProcessingSettings.
            request.Settings = new IProcessingSettings[] { m_settings };
            result = ImageEvaluatorUtil.Evaluate<Extrema>(request, new SubProgressMonitor(monitor, 1.0));

            // check for issues after potentially taking a while
            if (monitor.IsCanceled) return OperationResult.Canceled();
            // On cancel or failure here both fields are still null from the reset above, so
            // GetProcessingSettings falls back to the plain settings.
            if (result == null) return OperationResult.Error("Could not prepare frame.");

            m_dataExtrema = result; // store preparation result

            // no global extrema for previews that are not tiled
            if (processingFlags.HasFlag(ProcessingFlags.Preview) && !processingFlags.HasFlag(ProcessingFlags.Tiled))
            {
                // The monitor is marked done even though only one of the two units has been used.
                monitor.Done();
                return OperationResult.Ok();
            }

            // obtain global extrema
            request = new EvaluationRequest(storage, channel, frame, false) 
            { 
                EvaluatorId = ImageEvaluationIdentifiers.MembraneEnhancementEvaluatorId,
                Settings = GetProcessingSettings(storage.GetPixelSize(), storage.GetPixelType()), 
                EvaluationFlags = processingFlags
            };

            // The settings for this request were built while m_globalExtrema was still null, so
            // each entry carries its data extrema with NaN global limits. The processing flags are
            // passed on as evaluation flags.
            result = ImageEvaluatorUtil.Evaluate<Extrema>(request, new SubProgressMonitor(monitor, 1.0));

            // check for issues after potentially taking a while
            if (monitor.IsCanceled) return OperationResult.Canceled();
            // If this pass fails, m_dataExtrema keeps the first pass result while m_globalExtrema
            // stays null.
            if (result == null) return OperationResult.Error("Could not prepare frame.");

            m_globalExtrema = result; // store preparation result

            return OperationResult.Ok();
        }

        protected override IProcessingSettings[] GetProcessingSettings(PixelSize pixelSize, PixelType pixelType)
        {
            // Before any preparation, or after a failed first pass, the stored settings go out
            // unchanged as a one-element array.
            if (m_dataExtrema == null) return new[] { m_settings };

            var settings = m_settings as MembraneEnhancementSettings;
            // Builds one settings object per data extrema entry, and entry i takes its global
            // limits from m_globalExtrema[i], so both arrays must line up by index. Example: data
            // extrema min 0 and max 255 with no globals give DataMinimum 0, DataMaximum 255, and
            // NaN for GlobalMinimum and GlobalMaximum.
            var mess = m_dataExtrema.Select((e, i) =>
                new MembraneEnhancementSettings()
                {
                    MembraneWidth = settings.MembraneWidth,
                    MaxGapSize = settings.MaxGapSize,
                    DataMaximum = e.Maximum,
                    DataMinimum = e.Minimum,
                    GlobalMinimum = (m_globalExtrema != null) ? m_globalExtrema[i].Minimum : Double.NaN,
                    GlobalMaximum = (m_globalExtrema != null) ? m_globalExtrema[i].Maximum : Double.NaN
                });
            var das = mess.ToArray();
            // This cast is allowed by reference array covariance, because the element type
            // implements IProcessingSettings.
            return (IProcessingSettings[])das;
        }
        #endregion
    }
}
