/*
 * Describes an RGB image-to-label filter in its own category, always with DefaultLabelLayers as
 * its intermediate layers, and creates the matching filter with the stored native id and settings
 * converted for that id.
 */
using System.Linq;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.processing.itk
{
    internal class ItkRGBImageToLabelDescriptor : ItkProcessingObjectDescriptor
    {
        ItkRGBImageToLabelFilterIds m_processingId;

        public ItkRGBImageToLabelDescriptor(
            string id,
            ItkRGBImageToLabelFilterIds processingId)
            : base(ProcessingObjectCategories.RGBImageToLabelCategory, id)
        {
            m_processingId = processingId;
            IntermediateLayers = DefaultLabelLayers;
        }

        public override ProcessingObject CreateInstance(IProcessingSettings[] settings)
        {
            // Settings order is kept, so entry i of the result comes from settings[i].
            return new ItkRGBImageToLabelFilter()
            {
                Id = m_processingId,
                Settings = settings.Select(s => ItkSettingsConverter.ConvertSettings(m_processingId, s)).ToArray()
            };
        }
    }
}
