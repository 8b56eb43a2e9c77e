namespace calnera.analysis.utils;

/// <summary>
/// Event data reporting whether a model download finished successfully, set once at creation.
/// </summary>
public class ModelDownloadEventArgs : EventArgs
{
    public bool IsSuccessful { get; init; }
}
