namespace calnera.ipl;

using calnera.ipl;

/// <summary>
/// Represents options for VoxelScooping algorithm.
/// </summary>
public class VoxelScoopingOptions
{
    /// <summary>
    /// Gets or sets the start point for the neuron tracing.
    /// </summary>
    public Int3 StartPoint { get; set; } = new Int3(0, 0, 0);

    /// <summary>
    /// Gets or sets the pixel size of the image.
    /// </summary>
    public PixelSize PixelSize { get; set; } = new PixelSize(1);

    /// <summary>
    /// Gets or sets the pruning threshold ratio.
    /// </summary>
    public float PruningThresholdRatio { get; set; } = 1f;

    /// <summary>
    /// Gets or sets the minimum branch length for pruning.
    /// </summary>
    public float PruningMinimumBranchLength { get; set; } = 1f;

    /// <summary>
    /// Gets or sets the minimum node count for pruning.
    /// </summary>
    public int PruningMinimumNodeCount { get; set; } = 1;

    /// <summary>
    /// Gets or sets a value indicating whether to use multi-tree mode.
    /// </summary>
    public bool MultiTree { get; set; }

    // Converts to the C struct
    internal Interop.IplVoxelScoopingOptions ToNativeOptions()
    {
        // PixelSize is dereferenced without a null check. The default new PixelSize(1) covers the
        // normal case. A caller who sets PixelSize to null gets a NullReferenceException here,
        // before any native call runs.
        return new Interop.IplVoxelScoopingOptions
        {
            StartPointX = StartPoint.X,
            StartPointY = StartPoint.Y,
            StartPointZ = StartPoint.Z,
            PixelSizeX = PixelSize.X,
            PixelSizeY = PixelSize.Y,
            PixelSizeZ = PixelSize.Z,
            PruningThresholdRatio = PruningThresholdRatio,
            PruningMinimumBranchLength = PruningMinimumBranchLength,
            PruningMinimumNodeCount = PruningMinimumNodeCount,
            MultiTree = MultiTree,
        };
    }
}
