namespace calnera.ipl;

/// <summary>
/// Represents options for finding seeds in an image.
/// </summary>
public class FindSeedOptions {
    /// <summary>
    /// Gets or sets the alpha value used in the Gaussian second derivative laplacian convolution filter. Default is 0.5.
    /// </summary>
    public double Alpha { get; set; } = 0.5;

    /// <summary>
    /// Gets or sets the beta value used in the Gaussian second derivative laplacian convolution filter. Default is 0.5.
    /// </summary>
    public double Beta { get; set; } = 0.5;

    /// <summary>
    /// Gets or sets the constant value 'c' used in the Gaussian second derivative laplacian convolution filter. Default is 500.
    /// </summary>
    public double C { get; set; } = 500;

    /// <summary>
    /// Gets or sets the sigma value used in the Gaussian second derivative laplacian convolution filter. Default is 1.4.
    /// </summary>
    public double Sigma { get; set; } = 1.4;

    /// <summary>
    /// Gets or sets the threshold value used in the Gaussian second derivative laplacian convolution filter. Default is 0.1.
    /// </summary>
    public double Threshold { get; set; } = 0.1;

    /// <summary>
    /// Gets or sets the threshold value used to group potential seeds. Default is 0.5.
    /// </summary>
    public double CorrelationThreshold { get; set; } = 0.5;
}
