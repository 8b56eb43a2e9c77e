namespace calnera.ipl;

/// <summary>
/// Represents options for APP2.
/// </summary>
public class App2Options {
    /// <summary>
    /// Gets or sets the initial root coordinates. This is used for specifying seeds explicitly instead of automatic seeds.
    /// </summary>
    public Soma[] Somas { get; set; }

    /// <summary>
    /// Gets or sets the cost threshold where all tubularity cost values greater than the specified value will be clamped to the value before computing traces inside the minimum spanning tree (MST). If 0 (the default), then it will be automatically computed by the algorithm.
    /// </summary>
    public double Threshold { get; set; }

    /// <summary>
    /// Gets or sets the minimum length of a traced arbor inside the minimum spanning tree (MST). Is given as a percentage of the total number of vertices.
    /// </summary>
    public double MinLength { get; set; } = 10;

    /// <summary>
    /// Gets or sets the maximum distance between consecutive traced nodes along leaf traces inside the minimum spanning tree (MST). Is relative the image diagonal, e.g. 0.05 means that nodes inside the MST will
    /// only connect if their distance is less than 5% of the diagonal of the image.
    /// </summary>
    public double SRRatio { get; set; } = 1 / 9D;

    /// <summary>
    /// Gets or sets the maximum percentage of the volume of an APP2 sphere that can contain nodes of another APP2 sphere before the algorithm
    /// excludes this node and doesn't generate an APP2 sphere for it.
    /// </summary>
    public double MaxCoverageRatio { get; set; } = 0.10;

    /// <summary>
    /// Gets or sets the standard deviation for Gaussian smoothing of the image before computing the tubularity.
    /// </summary>
    public double SmoothStdDev { get; set; } = 2;

    /// <summary>
    /// Gets or sets a value indicating whether to enable leaf pruning. During pruning, the backbone of the APP2 saliency tree is cleaned of staircasing defects and other enlongations in
    /// the inter-node region.
    /// </summary>
    public bool LeafNodePruning { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether to enable inter-node pruning.
    /// </summary>
    public bool InterNodePruning { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether to enable breaks in neuron tracing results.
    /// </summary>
    public bool AcceptBreaks { get; set; } = true;
}
