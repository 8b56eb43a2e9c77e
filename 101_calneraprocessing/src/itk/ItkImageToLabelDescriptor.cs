/*
 * Describes an image-to-label filter in the image-to-label category. It holds the native filter
 * id, sets the intermediate layers either to DefaultLabelLayers or to layers passed in, and builds
 * ItkImageToLabelFilter instances with settings converted for that id.
 */
using System.Linq;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.processing.itk
{
    internal class ItkImageToLabelDescriptor : ItkProcessingObjectDescriptor
    {
        ItkImageToLabelFilterIds m_processingId;

        public ItkImageToLabelDescriptor(
            string id,
            ItkImageToLabelFilterIds processingId)
            : base(ProcessingObjectCategories.ImageToLabelCategory, id)
        {
            m_processingId = processingId;
            IntermediateLayers = DefaultLabelLayers;
        }

        public ItkImageToLabelDescriptor(
            string id,
            ItkImageToLabelFilterIds processingId,
            IntermediateLayerDescription[] intermediateLayers)
            : base(ProcessingObjectCategories.ImageToLabelCategory, id)
        {
            m_processingId = processingId;
            IntermediateLayers = intermediateLayers;
        }

        public override ProcessingObject CreateInstance(IProcessingSettings[] settings)
        {
            // Each call returns a new filter object, and the descriptor keeps no reference to it.
            return new ItkImageToLabelFilter()
            {
                Id = m_processingId,
                Settings = settings.Select(s => ItkSettingsConverter.ConvertSettings(m_processingId, s)).ToArray()
            };
        }
    }
}
