/*
 * Subtracts constant background values from one image through the registry subtraction processor,
 * with a constant as its second input. RequiresBlockWiseInitialization is true, so the base class
 * builds a new processor for every block from GetProcessingSettings. That method turns the
 * Threshold and Shift arrays into one SubtractionSettings entry per element. MaintainColorRange
 * decides both the color range adaptation and the layer type of the two preview layers.
 */
using calnera.processing.settings;
using calnera.processing;
using calnera.analysis.imageProcessing.filters;
using System;
using System.Linq;

namespace calnera.analysis.binaryImageToImage.filters
{
    class BackgroundConstantCorrectionFilter : BinaryImageToImageFilter
    {
        /// <summary>
        /// Makes the base Run and RunPreview create and finish a processor for each block, so
        /// Threshold and Shift are read when each block is processed rather than once in
        /// Initialize.
        /// </summary>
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

        public double[] Threshold { get; set; }
        public double[] Shift { get; set; }

        /// <summary>
        /// The default comes from the analysis preferences at construction. When it is true, no
        /// color range adaptation is applied and both preview layers use the Z type instead of
        /// Contrast.
        /// </summary>
        public bool MaintainColorRange { get; set; } = analysis.preferences.AnalysisPreferences.Get().VoxelOperationsMaintainColorRange;

        public override ColorRangeAdaptationMode ColorRangeAdaptation => MaintainColorRange ? ColorRangeAdaptationMode.None : ColorRangeAdaptationMode.Custom;

        public override analysis.preview.PreviewLayerDescription[] PreviewLayerDescriptions => new analysis.preview.PreviewLayerDescription[]
        { new analysis.preview.PreviewLayerDescription() { Id = "Background", Type = MaintainColorRange ? analysis.preview.PreviewLayerType.Z : analysis.preview.PreviewLayerType.Contrast, Description = "shows parts that will be subtracted from the image.", Name = "Background" } ,
          new analysis.preview.PreviewLayerDescription() { Id = "Result", Type = MaintainColorRange ? analysis.preview.PreviewLayerType.Z : analysis.preview.PreviewLayerType.Contrast, Description = "shows the image with the Background subtracted.", Name = "Result" }
        };

        public override bool CanPerformIn3D => false;
        public override bool NeedsSecondInput => false;

        public BackgroundConstantCorrectionFilter() :
            base(BinaryImageToImageIdentifiers.SubtractionFilterID)
        {
            // Used unchanged when neither Threshold nor Shift is set, so the defaults subtract a
            // constant of 0 with no shift.
            m_settings = new SubtractionSettings()
            {
                SubtractionType = SubtractionType.PreserveBright,
                Input2Type = InputType.Constant,
                Constant = 0,
                Shift = 0
            };
        }

        protected override IProcessingSettings[] GetProcessingSettings(ImageAbstraction.PixelSize pixelSize, ImageAbstraction.PixelType pixelType)
        {
            // The number of settings entries is the longer of the two arrays, and a null array
            // counts as length 0.
            int loopSize = Math.Max(Threshold?.Length ?? 0, Shift?.Length ?? 0);
            if (loopSize == 0)
            {
                return new IProcessingSettings[] {
                    m_settings,
                };
            }
            bool useThreshold = Threshold != null && Threshold.Length > 0;
            bool useShift = Shift != null && Shift.Length > 0;

            var settings = m_settings as SubtractionSettings;
            // The shorter array repeats its last value, and a missing array gives 0. For example,
            // Threshold {10, 20, 30} and Shift {5} give constants 10, 20, 30 with shifts 5, 5, 5.
            // Only SubtractionType is taken from the stored settings.
            var settingsArray = Enumerable.Range(0, loopSize).Select(i =>
            new SubtractionSettings()
            {
                SubtractionType = settings.SubtractionType,
                Input2Type = InputType.Constant,
                Constant = useThreshold ? Threshold[Math.Min(i, Threshold.Length - 1)] : 0,
                Shift = useShift ? Shift[Math.Min(i, Shift.Length - 1)] : 0,
            }).ToArray();

            return settingsArray;
        }
    }
}
