/*
 * Describes a seeded image-to-label filter and builds ItkSeededImageToLabelFilter instances with
 * its native id and converted settings. It is filed under ImageToLabelCategory, the same category
 * ItkImageToLabelDescriptor uses, with DefaultLabelLayers unless the second constructor passes
 * other layers.
 */
using System.Linq;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.processing.itk
{
    internal class ItkSeededImageToLabelDescriptor : ItkProcessingObjectDescriptor
    {
        ItkSeededImageToLabelFilterIds m_processingId;

        /// <summary>
        /// The id argument becomes the descriptor id, while processingId selects the native seeded
        /// filter.
        /// </summary>
        public ItkSeededImageToLabelDescriptor(
            string id,
            ItkSeededImageToLabelFilterIds processingId)
            : base(ProcessingObjectCategories.ImageToLabelCategory, id)
        {
            m_processingId = processingId;
            IntermediateLayers = DefaultLabelLayers;
        }

        public ItkSeededImageToLabelDescriptor(
            string id,
            ItkSeededImageToLabelFilterIds processingId,
            IntermediateLayerDescription[] intermediateLayers)
            : base(ProcessingObjectCategories.ImageToLabelCategory, id)
        {
            m_processingId = processingId;
            IntermediateLayers = intermediateLayers;
        }

        public override ProcessingObject CreateInstance(IProcessingSettings[] settings)
        {
            return new ItkSeededImageToLabelFilter()
            {
                Id = m_processingId,
                Settings = settings.Select(s => ItkSettingsConverter.ConvertSettings(m_processingId, s)).ToArray()
            };
        }
    }
}
