/*
 * Describes a single-input image-to-image filter and creates its filter object tagged with the
 * native id, converting the settings one by one for that id. IntermediateLayers defaults to
 * DefaultImageLayers unless the second constructor supplies its own.
 */
using System.Linq;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.processing.itk
{
    internal class ItkImageToImageDescriptor : ItkProcessingObjectDescriptor
    {
        ItkImageToImageFilterIds m_processingId;

        public ItkImageToImageDescriptor(
            string id,
            ItkImageToImageFilterIds processingId)
            : base(ProcessingObjectCategories.ImageToImageCategory, id)
        {
            m_processingId = processingId;
            IntermediateLayers = DefaultImageLayers;
        }

        public ItkImageToImageDescriptor(
            string id,
            ItkImageToImageFilterIds processingId,
            IntermediateLayerDescription[] intermediateLayers)
            : base(ProcessingObjectCategories.ImageToImageCategory, id)
        {
            m_processingId = processingId;
            // The supplied array replaces the defaults entirely and is stored by reference, so
            // later changes to it show through.
            IntermediateLayers = intermediateLayers;
        }

        public override ProcessingObject CreateInstance(IProcessingSettings[] settings)
        {
            return new ItkImageToImageFilter()
            {
                Id = m_processingId,
                Settings = settings.Select(s => ItkSettingsConverter.ConvertSettings(m_processingId, s)).ToArray()
            };
        }
    }
}
