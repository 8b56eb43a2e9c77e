/*
 * Describes an image-to-distance-map filter. The constructor files it under its category with
 * DefaultDistanceLayers as its intermediate layers, and CreateInstance builds the filter with the
 * native id and settings converted for that id.
 */
using System.Linq;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.processing.itk
{
    internal class ItkImageToDistanceMapDescriptor : ItkProcessingObjectDescriptor
    {
        ItkImageToDistanceMapFilterIds m_processingId;

        public ItkImageToDistanceMapDescriptor(
            string id,
            ItkImageToDistanceMapFilterIds processingId)
            : base(ProcessingObjectCategories.ImageToDistanceMapCategory, id)
        {
            m_processingId = processingId;
            // There is only one constructor, so these default layers cannot be replaced at
            // construction.
            IntermediateLayers = DefaultDistanceLayers;
        }

        public override ProcessingObject CreateInstance(IProcessingSettings[] settings)
        {
            return new ItkImageToDistanceMapFilter()
            {
                Id = m_processingId,
                Settings = settings.Select(s => ItkSettingsConverter.ConvertSettings(m_processingId, s)).ToArray()
            };
        }
    }
}
