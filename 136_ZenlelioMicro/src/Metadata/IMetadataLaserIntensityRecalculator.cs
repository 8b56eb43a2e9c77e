/*
 * Service that tries to recompute an intensity from channel metadata, storage, wavelength and
 * input intensity, returning null when no value results.
 */
namespace Zenlelio.Micro.Metadata;

using Zenlelio.Micro.Interfaces;

public interface IMetadataLaserIntensityRecalculator : IService
{
    double? TryRecalculate(InformationApplicationMetadata metadataApplication, DimensionTrackMetadataCollection metadataTracks, DimensionChannelMetadataCollection metadataChannels, DimensionChannelMetadata channel, IXStorage experimentStorage, double wavelength, double intensity);
}
