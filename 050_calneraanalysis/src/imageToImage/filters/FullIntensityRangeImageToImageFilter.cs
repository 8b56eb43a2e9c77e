/*
 * Two abstract filter bases, one plain and one with a preparation evaluation type, apply the same
 * rule through a per-instance MaintainColorRange flag. The flag chooses both the colour range
 * adaptation and the type of the last preview layer. When the flag is set, the input range is kept
 * and the last layer is marked Contrast. When it is cleared, the range is maximized and the last
 * layer is marked Z.
 */
namespace calnera.analysis.imageToImage.filters
{
    using calnera.analysis.core;
    using calnera.analysis.imageProcessing.filters;
    using calnera.analysis.imageProcessing.processing;
    using calnera.analysis.preferences;
    using calnera.analysis.preview;
    using System.Linq;

    
    public abstract class FullIntensityRangeImageToImageFilter : ImageToImageFilter
    {
        public override ColorRangeAdaptationMode ColorRangeAdaptation
        {
            get
            {
                // True gives None and false gives Maximized; the second class repeats the same
                // mapping.
                return (MaintainColorRange) ? ColorRangeAdaptationMode.None : ColorRangeAdaptationMode.Maximized;
            }
        }

        public override PreviewLayerDescription[] PreviewLayerDescriptions
        {
            get
            {
                var descriptions = base.PreviewLayerDescriptions;
                // Last() throws on an empty sequence, so the base must return at least one
                // description. The type is written onto the object the base returned before the
                // array is handed on.
                descriptions.Last().Type = (MaintainColorRange) ? PreviewLayerType.Contrast : PreviewLayerType.Z;
                return descriptions;
            }
        }
        /// <summary>
        /// The default is read from the analysis preferences once per instance, at creation, so
        /// later preference changes leave existing filters as they are.
        /// </summary>
        public bool MaintainColorRange { get; set; } = AnalysisPreferences.Get().VoxelOperationsMaintainColorRange;

        protected FullIntensityRangeImageToImageFilter(string filterID) : base(filterID)
        {
        }
    }


    public abstract class FullIntensityRangePreparationImageToImageFilter<PreparationEvaluation>: PreparationImageToImageFilter<PreparationEvaluation> 
        where PreparationEvaluation : ImageEvaluation
    {
        public override ColorRangeAdaptationMode ColorRangeAdaptation
        {
            get
            {
                return (MaintainColorRange) ? ColorRangeAdaptationMode.None : ColorRangeAdaptationMode.Maximized;
            }
        }

        public override PreviewLayerDescription[] PreviewLayerDescriptions
        {
            get
            {
                var descriptions = base.PreviewLayerDescriptions;
                descriptions.Last().Type = (MaintainColorRange) ? PreviewLayerType.Contrast : PreviewLayerType.Z;
                return descriptions;
            }
        }

        public bool MaintainColorRange { get; set; } = AnalysisPreferences.Get().VoxelOperationsMaintainColorRange;

        protected FullIntensityRangePreparationImageToImageFilter(string filterID) : base(filterID)
        {
        }
    }
}
