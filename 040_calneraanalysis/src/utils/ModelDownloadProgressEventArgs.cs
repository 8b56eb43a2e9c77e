namespace calnera.analysis.utils;

/// <summary>
/// Event data carrying model download progress as a whole-number percentage, set at creation.
/// </summary>
public class ModelDownloadProgressEventArgs : EventArgs
{
    public int Percentage { get; init; }
}
