/*
 * Combines two channels, or a channel and a constant, using a CalculationType through the channel
 * math processor, with optional rescaling of the result. When RescaleType is Automatically and the
 * pixel type is not UInt8, PrepareFrame runs an evaluator over the frame and keeps its extrema.
 * GetProcessingSettings then emits one settings entry per extrema element, with RescaleMinimum and
 * RescaleMaximum taken from it. Every property setter writes into the shared ChannelMathSettings
 * and clears the processing properties buffer, so cached properties are recomputed.
 */
using calnera.analysis.binaryImageEvaluation;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.filters;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;
using System.Linq;

namespace calnera.analysis.binaryImageToImage.filters
{
    public class ChannelMathImageToImageFilter : BinaryImageToImageFilter
    {
        public ChannelMathImageToImageFilter() : base(BinaryImageToImageIdentifiers.ChannelMathFilterID)
        {
            // Defaults to summing the two channels with no rescaling. RescaleMinimum 0 and
            // RescaleMaximum 255 are the range used whenever no extrema are available.
            m_settings = new ChannelMathSettings() 
            {
                Input2Type = InputType.Data,
                Constant = 1,
                CalculationType = CalculationType.Sum,
                RescaleType = RescaleType.None,
                RescaleOffset = 0,
                RescaleFactor = 1,
                RescaleMinimum = 0,
                RescaleMaximum = 255,
            };        
        }

        public CalculationType CalculationType
        {
            get { return (this.m_settings as ChannelMathSettings).CalculationType; }
            set
            {
                // Only a real change clears the buffer, so setting the same value keeps the cached
                // properties.
                if (this.CalculationType != value)
                {
                    (this.m_settings as ChannelMathSettings).CalculationType = value;
                    this.CleanProcessingPropertiesBuffer();
                }
            }
        }

        public InputType Input2Type
        {
            get { return (this.m_settings as ChannelMathSettings).Input2Type; }
            set
            {
                if (this.Input2Type != value)
                {
                    (this.m_settings as ChannelMathSettings).Input2Type = value;
                    this.CleanProcessingPropertiesBuffer();
                }
            }
        }

        public double Constant
        {
            get { return (this.m_settings as ChannelMathSettings).Constant; }
            set
            {
                if (this.Constant != value)
                {
                    (this.m_settings as ChannelMathSettings).Constant = value;
                    this.CleanProcessingPropertiesBuffer();
                }
            }
        }

        public RescaleType RescaleType
        {
            get { return (this.m_settings as ChannelMathSettings).RescaleType; }
            set
            {
                if (this.RescaleType != value)
                {
                    (this.m_settings as ChannelMathSettings).RescaleType = value;
                    this.CleanProcessingPropertiesBuffer();
                }
            }
        }

        public bool MaintainColorRange { get; set; } = analysis.preferences.AnalysisPreferences.Get().VoxelOperationsMaintainColorRange;

        /// <summary>
        /// MaintainColorRange takes precedence. Otherwise automatic rescaling gives Maximized and
        /// every other rescale type gives Custom. For example, MaintainColorRange false with
        /// Automatically gives Maximized.
        /// </summary>
        public override ColorRangeAdaptationMode ColorRangeAdaptation => MaintainColorRange ? ColorRangeAdaptationMode.None :
            (RescaleType == RescaleType.Automatically) ? ColorRangeAdaptationMode.Maximized : ColorRangeAdaptationMode.Custom;

        public override analysis.preview.PreviewLayerDescription[] PreviewLayerDescriptions
        {
            get
            {
                // Only the last layer from the base list is changed to Z or Contrast, and Last()
                // requires at least one layer.
                var descriptors = base.PreviewLayerDescriptions;
                descriptors.Last().Type = MaintainColorRange ? analysis.preview.PreviewLayerType.Z : analysis.preview.PreviewLayerType.Contrast;
                return descriptors;
            }
        }

        public double RescaleFactor
        {
            get { return (this.m_settings as ChannelMathSettings).RescaleFactor; }
            set
            {
                if (this.RescaleFactor != value)
                {
                    (this.m_settings as ChannelMathSettings).RescaleFactor = value;
                    this.CleanProcessingPropertiesBuffer();
                }
            }
        }

        public double RescaleOffset
        {
            get { return (this.m_settings as ChannelMathSettings).RescaleOffset; }
            set
            {
                if (this.RescaleOffset != value)
                {
                    (this.m_settings as ChannelMathSettings).RescaleOffset = value;
                    this.CleanProcessingPropertiesBuffer();
                }
            }
        }

        /// <summary>
        /// With a constant as second input, no second channel is needed.
        /// </summary>
        public override bool NeedsSecondInput => Input2Type == InputType.Data;

        /// <summary>
        /// Filled by PrepareFrame. When it is non-null, each element produces one settings entry in
        /// GetProcessingSettings.
        /// </summary>
        private Extrema[] m_extrema;

        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            var settings = m_settings as ChannelMathSettings;
            // For step 2 with automatic rescaling on non-UInt8 data, the work amount is
            // SeedLoadingComplexity instead of the base estimate. This is the same condition under
            // which PrepareFrame runs its evaluation.
            if (step == 2 && settings.RescaleType == RescaleType.Automatically && extent.PixelType != ImageAbstraction.PixelType.UInt8)
            {
                return SeedLoadingComplexity;
            }
            return base.RequiredWorkAmount(extent, step);
        }

        public override OperationResult PrepareFrame(VoxelStorage storage,
            Extent extent,
            ChannelIdentifier channel1,
            ChannelIdentifier channel2,
            int frame,
            analysis.imageProcessing.processing.ProcessingFlags processingFlags,
            ImageAbstraction.IProgressMonitor monitor)
        {
            var settings = m_settings as ChannelMathSettings;
            // Without automatic rescaling, or on UInt8 data, no evaluation runs and m_extrema
            // keeps whatever value it had.
            if (settings.RescaleType != RescaleType.Automatically || extent.PixelType == ImageAbstraction.PixelType.UInt8)
            {
                return OperationResult.Ok();
            }

            Extrema[] extrema;
            // The request covers the given frame of both channels, using the current settings and
            // processing flags. Its result is read as an Extrema array.
            var evaluationRequest = new BinaryEvaluationRequest(storage, channel1, channel2, frame);
            evaluationRequest.EvaluatorId = BinaryImageEvaluationIdentifiers.ChannelMathEvaluatorID;
            evaluationRequest.Settings = new IProcessingSettings[] { m_settings };
            evaluationRequest.EvaluationFlags = processingFlags;
            extrema = BinaryImageEvaluatorUtil.Evaluate<Extrema>(evaluationRequest, monitor);

            // Cancellation is checked before the null test, so a cancelled evaluation reports
            // Canceled even when it returned nothing.
            if (monitor.IsCanceled) { return OperationResult.Canceled(); }
            if (extrema == null) { return OperationResult.Error("Could not prepare frame."); }
            this.m_extrema = extrema;
            return OperationResult.Ok();
        }

        protected override IProcessingSettings[] GetProcessingSettings(ImageAbstraction.PixelSize pixelSize, ImageAbstraction.PixelType pixelType)
        {
            // With no extrema, the stored settings are used, carrying the constructor's rescale
            // range of 0 to 255. This class keeps the base default of a single processor created
            // in Initialize, so extrema reach that processor only if PrepareFrame ran before
            // Initialize.
            if (this.m_extrema == null) { return new IProcessingSettings[] { m_settings }; }
            var settings = m_settings as ChannelMathSettings;
            // All fields are copied except the rescale range. For example, extrema {Minimum -5,
            // Maximum 1200} give one entry with RescaleMinimum -5 and RescaleMaximum 1200.
            var settingsArray = this.m_extrema.Select(e =>
            new ChannelMathSettings()
            {
                Input2Type = settings.Input2Type,
                CalculationType = settings.CalculationType,
                Constant = settings.Constant,
                RescaleType = settings.RescaleType,
                RescaleOffset = settings.RescaleOffset,
                RescaleFactor = settings.RescaleFactor,
                RescaleMinimum = e.Minimum,
                RescaleMaximum = e.Maximum,
            }).ToArray();
            return settingsArray;
        }
    }
}
