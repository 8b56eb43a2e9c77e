/*
 * Describes a two-input image-to-image filter in the binary-image-to-image category and creates
 * its filter object with the native id and the settings converted for that id. Both constructors
 * set IntermediateLayers: the first uses DefaultImageLayers, the second uses layers the caller
 * supplies.
 */
using System.Linq;
using calnera.processing.settings;
using calnera.processing.data;

namespace calnera.processing.itk
{
    internal class ItkBinaryImageToImageDescriptor : ItkProcessingObjectDescriptor
    {
        ItkBinaryImageToImageFilterIds m_processingId;

        public ItkBinaryImageToImageDescriptor(
            string id,
            ItkBinaryImageToImageFilterIds processingId)
            : base(ProcessingObjectCategories.BinaryImageToImageCategory, id)
        {
            m_processingId = processingId;
            IntermediateLayers = DefaultImageLayers;
        }

        /// <summary>
        /// Use this overload when the filter exposes layers other than the defaults; the array is
        /// stored by reference, not copied.
        /// </summary>
        public ItkBinaryImageToImageDescriptor(
            string id,
            ItkBinaryImageToImageFilterIds processingId,
            IntermediateLayerDescription[] intermediateLayers)
            : base(ProcessingObjectCategories.BinaryImageToImageCategory, id)
        {
            m_processingId = processingId;
            IntermediateLayers = intermediateLayers;
        }

        public override ProcessingObject CreateInstance(IProcessingSettings[] settings)
        {
            return new ItkBinaryImageToImageFilter()
            {
                Id = m_processingId,
                Settings = settings.Select(s => ItkSettingsConverter.ConvertSettings(m_processingId, s)).ToArray()
            };
        }
    }
}
