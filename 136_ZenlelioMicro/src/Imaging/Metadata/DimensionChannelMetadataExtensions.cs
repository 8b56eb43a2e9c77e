/*
 * Extension helpers that expose a channel's lattice SIM settings and its detector's photon
 * conversion settings, either through the Try pattern or as a nullable result. Each helper checks
 * the matching Has flag first and only then reads the property, trusting the flag to mean a value
 * is there and suppressing the nullable warning with the null-forgiving operator.
 */
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.Metadata;

public static class DimensionChannelMetadataExtensions
{
    public static bool TryGetChannelLatticeSimSettingsMetadata(this DimensionChannelMetadata metadata, out ChannelLatticeSimSettingsMetadata channelLatticeSIMSettingsMetadata)
    {
        if (metadata.HasLatticeSimSettings)
        {
            channelLatticeSIMSettingsMetadata = metadata.LatticeSimSettings!;
            return true;
        }
        else
        {
            // The out value is null whenever false is returned, so callers must check the result
            // before using it.
            channelLatticeSIMSettingsMetadata = null;
            return false;
        }
    }

    public static ChannelLatticeSimSettingsMetadata? GetChannelLatticeSimSettingsMetadataOrNull(this DimensionChannelMetadata metadata)
    {
        if (!metadata.HasLatticeSimSettings)
        {
            return null;
        }

        return metadata.LatticeSimSettings!;
    }

    public static bool TryGetPhotonConversionSettingsMetadata(this DimensionChannelMetadata metadata, out PhotonConversionFactorMetadata channelPhotonConversionFactorMetadata)
    {
        if (metadata.DetectorSettings.HasPhotonConversionFactorSettings)
        {
            channelPhotonConversionFactorMetadata = metadata.DetectorSettings.PhotonConversionSettings!;
            return true;
        }
        else
        {
            channelPhotonConversionFactorMetadata = null;
            return false;
        }
    }

    /// <summary>
    /// Same check as the Try variant, but it returns null instead of false when no photon
    /// conversion settings are present.
    /// </summary>
    public static PhotonConversionFactorMetadata? GetPhotonConversionSettingsOrNull(this DimensionChannelMetadata metadata)
    {
        if (!metadata.DetectorSettings.HasPhotonConversionFactorSettings)
        {
            return null;
        }

        return metadata.DetectorSettings.PhotonConversionSettings!;
    }
}
