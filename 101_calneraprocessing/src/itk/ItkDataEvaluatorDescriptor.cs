/*
 * Describes a single-image evaluation filter in the image-evaluation category; CreateInstance
 * builds that filter with the stored native id and each setting converted for it.
 */
using System.Linq;
using calnera.processing.settings;

namespace calnera.processing.itk
{
    internal class ItkDataEvaluatorDescriptor : ItkProcessingObjectDescriptor
    {
        ItkImageEvaluationFilterIds m_processingId;

        public ItkDataEvaluatorDescriptor(
            string id,
            ItkImageEvaluationFilterIds processingId)
            : base(ProcessingObjectCategories.ImageEvaluationCategory, id)
        {
            // Unlike the image-producing descriptors, this one assigns no IntermediateLayers.
            m_processingId = processingId;
        }

        public override ProcessingObject CreateInstance(IProcessingSettings[] settings)
        {
            return new ItkImageEvalutationFilter()
            {
                Id = m_processingId,
                Settings = settings.Select(s => ItkSettingsConverter.ConvertSettings(m_processingId, s)).ToArray()
            };
        }
    }
}
