namespace calnera.ipl;

using calnera.ipl;

/// <summary>
/// Represents options for Particle Filtering with Multiple Clean Paths and Soma Detection.
/// </summary>
public class AdvantraOptions {
    /// <summary>
    /// Gets or sets the start pixel from which the bounding box grows and simulation reading is done.
    /// </summary>
    public Int3 Offset { get; set; }

    /// <summary>
    /// Gets or sets the size of one pixel in micrometer.
    /// </summary>
    public PixelSize? PixelSize { get; set; }

    /// <summary>
    /// Gets or sets the number of steps that particles will move towards sensors in each cycle. This is an inverse description of velocity of particles.
    /// 1 means that each predict step leads to an observation. High numbers indicate a high skip rate, which is suitable for noisy images.
    /// </summary>
    public int PredictSteps { get; set; } = 2;

    /// <summary>
    /// Gets or sets the number of particle cycles for each node tracing. Usually 10-50 cycles are enough to produce satisfactory results. It depends
    /// on the size of the neuron.
    /// </summary>
    public int ParticleCount { get; set; } = 20;

    /// <summary>
    /// Gets or sets the number of iterations.
    /// </summary>
    public int IterationCount { get; set; } = 100;

    /// <summary>
    /// Gets or sets the cost threshold that determines all potential seeds (above the threshold). The higher the threshold, the more strict and restrictive the filter becomes.
    /// </summary>
    public double CorrelationThreshold { get; set; } = 0.5;

    /// <summary>
    /// Gets or sets the maximum allowed number of coverage of voxels by particles. Increasing number yields to a wider propagation of particles in the image.
    /// </summary>
    public int MaxNodeCoverage { get; set; } = 16;

    /// <summary>
    /// Gets or sets the Kc factor in form of an integer number as percentage of the correlation threshold. E.g. 20
    /// means that the correlation threshold is multiplied by 0.2. Decreasing Kc will reduce the sensitivity of the algorithm especially in complex branches.
    /// </summary>
    public double Kc { get; set; } = 20;

    /// <summary>
    /// Gets or sets a value indicating whether to cover nearest neighbours with the same value as the current voxel. This is useful for covering voxels that are not directly reachable by particles.
    /// </summary>
    public bool CoverNeighbors { get; set; } = true;

    /// <summary>
    /// Gets or sets the number of threads used for multithreaded computing. 0 for default behavior, which starts 1 thread per core.
    /// </summary>
    public int ThreadCount { get; set; }

    /// <summary>
    /// Gets or sets the sigmas for multiresolution filtering. This is a list of multiple sigma values, so every value will result in a separate tracing on the same data.
    /// Each tracing is calculated in its own thread, so this method is very performance efficient when ThreadCount is set to 0.
    /// </summary>
    public double[] Sigmas { get; set; }
    
    // Converts to the C struct
    internal Interop.IplAdvantraOptions ToNativeOptions()
    {
        // Only scalar settings reach the native struct. Sigmas is not copied by this method, so
        // multiresolution values must be passed some other way. When PixelSize is null, each axis
        // falls back to 1, which means a unit voxel. Kc is copied as the percentage itself, for
        // example 20, and is not converted to 0.2. IterationCount, ParticleCount and PredictSteps
        // are renamed to the NIterations, NParticles and NPredictSteps fields. Offset is split
        // into three separate integers.
        return new Interop.IplAdvantraOptions
        {
            CorrelationThreshold = CorrelationThreshold,
            CoverNeighbors = CoverNeighbors,
            Kc = Kc,
            MaxNodeCoverage = MaxNodeCoverage,
            NIterations = IterationCount,
            NParticles = ParticleCount,
            NPredictSteps = PredictSteps,
            NThreads = ThreadCount,
            OffsetX = Offset.X,
            OffsetY = Offset.Y,
            OffsetZ = Offset.Z,
            PixelSizeX = PixelSize != null? PixelSize.X : 1,
            PixelSizeY = PixelSize != null? PixelSize.Y: 1,
            PixelSizeZ = PixelSize != null? PixelSize.Z: 1,
        };
    }
}
