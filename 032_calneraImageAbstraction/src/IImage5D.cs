using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace calnera.ImageAbstraction;

public interface IImage5D
{
    string Id { get; }

    string Name { get; }

    // pixel definitions
    PixelBounds Bounds { get; }

    int ResolutionCount { get; }

    PixelType PixelType { get; }

    double[] ResolutionScalings { get; }

    PixelSize PixelSize { get; }

    // spatial calibration
    double VoxelSize2UmX { get; }

    double VoxelSize2UmY { get; }

    double VoxelSize2UmZ { get; }

    IReaderWriterMetric Metric { get; }

    /// <summary>
    /// Gets channel settings for channel at index.
    /// <strong><u>Careful!</u></strong>
    /// Throws if channel is out of range <![CDATA[ [0, SizeC - 1] ]]>.
    /// </summary>
    /// <exception cref="ArgumentOutOfRangeException"></exception>
    IChannelSerie GetChannelSettings(int index);

    /// <summary>
    /// Querries the file for the preferred resolution level for read/write operations
    /// </summary>
    int GetBestResolution();

    /// <summary>
    /// Computes pixel rectangle for a scaled unit rectangle
    /// </summary>
    PixelBounds Map(RectangleD scaledUnitBounds, int resolution);

    /// <summary>
    /// Computes scaled bounds for a specific resolution level.
    ///
    /// E.g. imaga at resolution 0 with bounds (0,0,1,1) has scaled bounds (0,0,n,m)
    /// at resolution 1 (one reduction step) the scaled bounds are (0,0,n/2, m/2).
    ///
    /// The bounds are manipulated only by the increase/decrease value which is derived from
    /// ResolutionScalings arrar:
    ///
    /// increase / decrease = ResolutionScaling[resolution].
    /// The scaling array implies that resolution 0 is the NO-REDUCTION level.
    /// </summary>
    PixelBounds ScaledBoundsForRes(int resolution);

    string? GetMetadata(string key);

    void SetMetadata(string key, string value);

    void RemoveMetadata(string key);

    /// <summary>
    /// Default implementation built on GetMetadata: a null value counts as absent, while an empty
    /// string counts as present.
    /// </summary>
    public bool TryGetMetaData(string key, [MaybeNullWhen(false)] out string value)
    {
        value = GetMetadata(key);
        return value != null;
    }

    #region Open and close the image

    /// <summary>
    /// Open de image
    /// </summary>
    void Open();

    void Close();

    /// <summary>
    /// Load the lower (reduced) resolutions of the image.
    /// These are loaded on demand during runtime
    /// </summary>
    void LoadLowerResolutions(int upToLevel);

    #endregion

    #region Pixel type conversion

    /// <summary>
    /// Admits conversion routine for pixels to spear
    /// - expensive PixelType.Int8..
    /// or
    /// - when ValueRange is set
    /// </summary>
    ScaleConversion PixelConversion { get; set; }

    #endregion

    IPixelReader2D Reader { get; }
}

public interface IPixelSerie
{
    PixelBounds Bounds { get; }

    PixelType PixelType { get; }

    IEnumerable<IMetaField> Metadata { get; }

    long ChangeTime { get; }
}

/// <summary>
/// The colors enumerable is used for the LUT coefficients during blending for micro viewers colors.
/// If the enumerable is not used all channel are blended with equal parts (1/numChannels) where numChannels is
/// from Bounds.SizeC.
/// </summary>
public interface IChannelSerie
{
    bool Selected { get; set; }

    string Name { get; set; }

    double? IOMin { get; set; }

    double? IOMax { get; set; }
}
