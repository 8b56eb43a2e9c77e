using System.Globalization;
using Zenlelio.Micro.Imaging.Metadata;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Data;

/// <summary>
/// Accessor class to retrieve PhotonConversion-related information for a specific ImageAccessor.
/// </summary>
public static class ImagePhotonConversionMetadataAccessor
{
    /// <summary>
    /// Key to access internal metadata that contain the PhotonConversionFactorMetadata.PhotonConversionCoeff.
    /// </summary>
    public const string PhotonConversionFactorMetadataPhotonConversionCoeff = "PhotonConversionFactorMetadata.PhotonConversionCoeff";
    /// <summary>
    /// Key to access internal metadata that contain the PhotonConversionFactorMetadata.PhotonFactorOffset.
    /// </summary>
    public const string PhotonConversionFactorMetadataPhotonFactorOffset = "PhotonConversionFactorMetadata.PhotonFactorOffset";

    /// <summary>
    /// Resolves a specified id by using information of an <see cref="Imaging.ImageAccessor"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This method resolves an id by using the channel and track information that is structured in the <see cref="Imaging.ImageAccessor"/> metadata.
    /// </para>
    /// <para>
    /// Only the photon conversion keys defined in this class are supported. For any other id null is returned.
    /// If a supported id cannot be resolved using this particular ImageAccessor metadata (e.g. because the image does not 
    /// contain this metadata), an empty string is returned.
    /// </para>
    /// <para>
    /// This method always uses the "InvariantCulture" formatting to convert data value to string representations.
    /// </para>
    /// </remarks>
    /// <param name="imageAccessor">The <see cref="Imaging.ImageAccessor"/> that contains information to resolve the specified id.</param>
    /// <param name="id">The id to be used to resolve information using the provided ImageAccessor.</param>
    /// <returns>The resolved string representation of the specified id using information extracted from the <see cref="Imaging.ImageAccessor"/>, 
    /// or null if the id is not supported.</returns>
    public static string? ResolvePhotonConversionId(this Imaging.ImageAccessor imageAccessor, string id)
    {
        // The switch matches only the two constants declared in this class; any other id,
        // including an empty one, falls through to null.
        var propValue = id switch
        {
            PhotonConversionFactorMetadataPhotonConversionCoeff => imageAccessor.GetPhotonConversionCoeff(),
            PhotonConversionFactorMetadataPhotonFactorOffset => imageAccessor.GetPhotonOffset(),
            _ => null
        };

        // An empty string from the helpers is a different result from null: the id is known but
        // this image has no value for it.
        return propValue;
    }

    #region helper methods
    /// <summary>
    /// Lookup order: the per-track coefficient from the container track wins, and the channel's
    /// photon conversion settings are only the fallback.
    /// </summary>
    private static string GetPhotonConversionCoeff(this Imaging.ImageAccessor imageAccessor)
    {
        var channel = ImageMetadataAccessor.GetDimensionChannelForImageAccessor(imageAccessor);
        if (channel != null)
        {
            var containerTrack = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
            if (containerTrack != null)
            {
                // A track without a stored coefficient yields null here, so the channel settings
                // are still tried.
                double? coeff = containerTrack.GetPhotonCoeff(imageAccessor.Metadata.Information.Image.Dimensions);
                if (coeff.HasValue)
                {
                    // Invariant culture keeps the decimal point fixed, so 0.5 is written as "0.5"
                    // and never "0,5".
                    return coeff.Value.ToString(CultureInfo.InvariantCulture);
                }
            }
            if (channel.TryGetPhotonConversionSettingsMetadata(out var photonConversionSettingsMetadata))
            {
                var factor = photonConversionSettingsMetadata!.PhotonConversionCoeff;
                // NaN marks an unset factor in the channel settings and must not be returned as
                // "NaN".
                if (!double.IsNaN(factor))
                {
                    return factor.ToString(CultureInfo.InvariantCulture);
                }
            }
        }
        // Reached when there is no channel, or when neither the track nor the channel settings
        // supply a value.
        return string.Empty;
    }

    /// <summary>
    /// Same lookup order as the coefficient helper: container track first, then the channel
    /// settings, then an empty string.
    /// </summary>
    private static string GetPhotonOffset(this Imaging.ImageAccessor imageAccessor)
    {
        var channel = ImageMetadataAccessor.GetDimensionChannelForImageAccessor(imageAccessor);
        if (channel != null)
        {
            var containerTrack = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
            if (containerTrack != null)
            {
                double? offsetValue = containerTrack.GetPhotonOffset(imageAccessor.Metadata.Information.Image.Dimensions);
                if (offsetValue.HasValue)
                {
                    return offsetValue.Value.ToString(CultureInfo.InvariantCulture);
                }
            }
            if (channel.TryGetPhotonConversionSettingsMetadata(out var photonConversionSettingsMetadata))
            {
                var factor = photonConversionSettingsMetadata!.PhotonFactorOffset;
                // NaN is treated as unset, just as in the coefficient helper.
                if (!double.IsNaN(factor))
                {
                    return factor.ToString(CultureInfo.InvariantCulture);
                }
            }
        }
        return string.Empty;
    }
    #endregion
}
