using System.ComponentModel;

namespace calnera.geometry.transformation
{
    /// <summary>
    /// Interpolation of resampled voxels. The second names are the spellings other callers use;
    /// they are hidden from value lists so each mode is offered once.
    /// </summary>
    public enum InterpolationMode
    {
        [Description("Nearest Neighbour")]
        NEAREST_NEIGHBOUR = 0,
        [Description("Linear")]
        LINEAR = 1,
        [Browsable(false)]
        [Description("Nearest Neighbour")]
        NearestNeighbour = NEAREST_NEIGHBOUR,
        [Browsable(false)]
        [Description("Linear")]
        INTER_LINEAR = LINEAR
    }
}
