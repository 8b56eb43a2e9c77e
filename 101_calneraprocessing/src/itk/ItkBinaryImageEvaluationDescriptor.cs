/*
 * Registers a binary image evaluation filter under its category and creates filter instances that
 * carry the stored native filter id.
 */
using System.Linq;
using calnera.processing.settings;

namespace calnera.processing.itk
{
    internal class ItkBinaryImageEvaluationDescriptor : ItkProcessingObjectDescriptor
    {
        ItkBinaryImageEvaluationFilterIds m_processingId;

        public ItkBinaryImageEvaluationDescriptor(
            string id,
            ItkBinaryImageEvaluationFilterIds processingId)
            : base(ProcessingObjectCategories.BinaryImageEvaluationCategory, id)
        {
            m_processingId = processingId;
        }

        public override ProcessingObject CreateInstance(IProcessingSettings[] settings)
        {
            // Each settings entry is converted for this filter id, so the result has one converted
            // entry per input, in the same order.
            return new ItkBinaryImageEvalutationFilter()
            {
                Id = m_processingId,
                Settings = settings.Select(s => ItkSettingsConverter.ConvertSettings(m_processingId, s)).ToArray()
            };
        }
    }
}
