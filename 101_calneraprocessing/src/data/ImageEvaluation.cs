namespace calnera.processing.data;

/// <summary>
/// Base of the results an image evaluation filter returns (extrema, statistics, histogram …).
/// </summary>
public interface ImageEvaluation
{
}
