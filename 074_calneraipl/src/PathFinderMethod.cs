namespace calnera.ipl;

/// <summary>The type of path finder to use. See documentation of individual member for details.</summary>
public enum PathFinderMethod
{
    /// <summary>Performs a threshold-based segmentation.</summary>
    Threshold = 0,

    /// <summary>Performs a vesselness-based filtering. Be sure to provide meaningful <see cref="AdvancedPathFinderOptions.Sigmas"/> and <see cref="AdvancedPathFinderOptions.Gamma"/> values!</summary>
    Vesselness,
}
