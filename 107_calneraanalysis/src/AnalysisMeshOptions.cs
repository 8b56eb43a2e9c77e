/*
 * Init-only settings for mesh smoothing, surface quality and simplification.
 */
namespace calnera.analysis;

public class AnalysisMeshOptions
{
    public int SmoothingIterations { get; init; }

    public AnalysisMeshQuality SurfaceQuality { get; init; }

    public bool UseMeshSimplification { get; init; }
}
