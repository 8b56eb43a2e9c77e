/*
 * Subtracts a background from an image using the subtraction processor with a data second input.
 * It also owns a discrete Gaussian denoising processor from the registry, configured by
 * BlurDiameter and LegacyMode, for a pre-smoothing pass. Pre-smoothing has its own lifecycle:
 * InitializePreSmoothing, then RunPreSmoothing per block, then ReleasePreSmoothing. That order is
 * required because RunPreSmoothing uses the processor that InitializePreSmoothing creates, and
 * ReleasePreSmoothing finishes it and returns its thread limit. The subtraction itself runs
 * through the base class with a processor per block, built from one settings entry per Shift
 * value.
 */
using calnera.processing.settings;
using calnera.processing;
using System;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.imageProcessing.filters;
using calnera.processing.execution;
using calnera.analysis.core;

namespace calnera.analysis.binaryImageToImage.filters
{
    class BackgroundVaryingCorrectionFilter : BinaryImageToImageFilter
    {
        protected override bool RequiresBlockWiseInitialization => true;

        public SubtractionType SubtractionType
        {
            get { return ((SubtractionSettings)m_settings).SubtractionType; }
            set
            {
                if (SubtractionType != value)
                {
                    ((SubtractionSettings)m_settings).SubtractionType = value;
                }
            }
        }

        public double[] Shift { get; set; }

        // pre-smoothing
        private calnera.processing.ImageToImageFilter m_preSmoothingProcessor;
        /// <summary>
        /// Resolved in the constructor, which throws if the denoising processor is not registered,
        /// so it is non-null in every other method.
        /// </summary>
        private ProcessingObjectDescriptor m_preSmoothingProcessorHandler;
        private DiameterLegacyProcessingSettings m_smoothingSettings;
        private bool m_legacyMode;
        /// <summary>
        /// Holds the thread limit taken in InitializePreSmoothing until ReleasePreSmoothing hands
        /// it back. ThreadLimit.None means no limit is held.
        /// </summary>
        private ThreadLimit m_preSmoothingThreadLimit = ThreadLimit.None;
        public bool MaintainColorRange { get; set; } = analysis.preferences.AnalysisPreferences.Get().VoxelOperationsMaintainColorRange;

        /// <summary>
        /// Stored directly in the smoothing settings. ProcessingPropertiesSmoothing reads it for
        /// the kernel, and InitializePreSmoothing passes it to the smoothing processor it creates.
        /// </summary>
        public double BlurDiameter
        {
            get { return m_smoothingSettings.Diameter; }
            set
            {
                if (m_smoothingSettings.Diameter != value)
                {
                    m_smoothingSettings.Diameter = value;
                }
            }
        }

        /// <summary>
        /// The flag lives both in m_legacyMode and in the smoothing settings' UseLegacyMode, and
        /// the setter keeps the two in step.
        /// </summary>
        public bool LegacyMode
        {
            get { return m_legacyMode; }
            set
            {
                if (m_legacyMode != value)
                {
                    m_legacyMode = value;
                    m_smoothingSettings.UseLegacyMode = m_legacyMode;
                }
            }
        }

        public override ColorRangeAdaptationMode ColorRangeAdaptation => MaintainColorRange ? ColorRangeAdaptationMode.None : ColorRangeAdaptationMode.Custom;

        public override analysis.preview.PreviewLayerDescription[] PreviewLayerDescriptions => new analysis.preview.PreviewLayerDescription[]
        { new analysis.preview.PreviewLayerDescription() { Id = "Background", Type = MaintainColorRange ? analysis.preview.PreviewLayerType.Z : analysis.preview.PreviewLayerType.Contrast, Description = "shows parts that will be subtracted from the image.", Name = "Background" } ,
          new analysis.preview.PreviewLayerDescription() { Id = "Result", Type = MaintainColorRange ? analysis.preview.PreviewLayerType.Z : analysis.preview.PreviewLayerType.Contrast, Description = "shows the image with the Background subtracted.", Name = "Result" }
        };

        public override bool NeedsSecondInput => false;
        public override bool CanPerformIn3D => false;

        public BackgroundVaryingCorrectionFilter() :
            base(BinaryImageToImageIdentifiers.SubtractionFilterID)
        {

            // The second input is image data rather than a constant. The stored Constant of 0 is
            // copied unchanged into every per-shift entry.
            m_settings = new SubtractionSettings()
            {
                SubtractionType = SubtractionType.PreserveBright,
                Input2Type = InputType.Data,
                Constant = 0,
                Shift = 0
            };

            // Default smoothing uses diameter 0.15 without legacy mode. It matches m_legacyMode,
            // which is set just below.
            m_smoothingSettings = new DiameterLegacyProcessingSettings()
            {
                Diameter = 0.15,
                UseLegacyMode = false
            };
            m_legacyMode = false;

            // Looked up eagerly so that a missing denoising processor fails at construction, not
            // when smoothing starts.
            m_preSmoothingProcessorHandler = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(ImageToImageIdentifiers.DiscreteGaussianDenoisingFilterID);
            if (m_preSmoothingProcessorHandler == null) { throw new Exception("Necessary processor could not be loaded"); }
        }

        public ProcessingProperties ProcessingPropertiesSmoothing(ImageAbstraction.PixelSize pixelSize,
            ImageAbstraction.PixelType pixelType)
        {
            // The voxel-size limits come from the denoising processor for the current smoothing
            // settings. The kernel is computed from the diameter at the given pixel size, and
            // Supports3D is reported as true regardless.
            var properties = m_preSmoothingProcessorHandler.DetermineProperties(m_smoothingSettings, pixelSize, pixelType);
            return new ProcessingProperties()
            {
                Kernel = KernelSize.FromDiameter(pixelSize, m_smoothingSettings.Diameter),
                MaximumVoxelSizeDuringProcessing = properties.MaximumVoxelSizeDuringProcessing,
                MinimumResolutionForDimension = properties.MinimumResolutionForDimension,
                OverallVoxelSizeDuringProcessing = properties.OverallVoxelSizeDuringProcessing,
                Supports3D = true,
            };
        }

        public void InitializePreSmoothing(PixelSize pixelSize, ImageAbstraction.PixelType pixelType)
        {
            // Caps the denoising processor at 2 threads. The returned limit must be handed back
            // through ReleasePreSmoothing.
            m_preSmoothingThreadLimit = m_preSmoothingProcessorHandler.LimitNumberOfThreads(2);
            // Creates the instance from the current smoothing settings. A result that is not an
            // ImageToImageFilter throws instead of leaving a null processor.
            m_preSmoothingProcessor = m_preSmoothingProcessorHandler.CreateInstance(new IProcessingSettings[] { m_smoothingSettings })
                                                                    as calnera.processing.ImageToImageFilter;
            if (m_preSmoothingProcessor == null) { throw new Exception("Necessary processor could not be loaded"); }
            m_preSmoothingProcessor.Initialize(
                pixelSize,
                pixelType
            );
        }

        public OperationResult RunPreSmoothing(ProcessingBlock inputBlock,
                          ProcessingBlock outputBlock,
                          IProgressMonitor monitor)
        {
            // Writes the smoothed block into outputBlock. Cancellation is only checked after the
            // block has been processed, and it turns the result into Canceled.
            m_preSmoothingProcessor.ProcessBlock(inputBlock, outputBlock, monitor);
            if (monitor.IsCanceled) { return OperationResult.Canceled(); }
            return OperationResult.Ok();
        }

        public void ReleasePreSmoothing()
        {
            // The null check skips Finish when the processor was never created or was already
            // released. Clearing the field afterwards keeps a repeated call from finishing it
            // twice.
            if (m_preSmoothingProcessor != null)
            {
                m_preSmoothingProcessor.Finish();
                m_preSmoothingProcessor = null;
            }

            m_preSmoothingProcessorHandler.ReleaseNumberOfThreadsLimit(m_preSmoothingThreadLimit);
            m_preSmoothingThreadLimit = ThreadLimit.None;
        }

        /// <summary>
        /// With no Shift array, the single stored settings object is passed as is.
        /// </summary>
        protected override IProcessingSettings[] GetProcessingSettings(ImageAbstraction.PixelSize pixelSize, ImageAbstraction.PixelType pixelType)
        {
            if (Shift == null) { return new IProcessingSettings[] { m_settings }; }
            var settings = m_settings as SubtractionSettings;
            // Constant, SubtractionType and Input2Type (Data) are copied from the stored settings.
            // For example, Shift {0, 4} yields two entries that differ only in Shift.
            var settingsArray = Shift.Select(s =>
            new SubtractionSettings()
            {
                Constant = settings.Constant,
                SubtractionType = settings.SubtractionType,
                Input2Type = settings.Input2Type,
                Shift = s,
            }).ToArray();
            return settingsArray;
        }
    }
}
