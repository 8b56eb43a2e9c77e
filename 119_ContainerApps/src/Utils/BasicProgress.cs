namespace ContainerApps.Utils;

/// <summary>A simple progress notification</summary>
public class BasicProgress
{
    /// <summary>Creates a new progress notification instance</summary>
    /// <param name="progress">The progress (0..1]</param>
    /// <param name="message">The progress message</param>
    public BasicProgress(double progress, string message)
    {
        // The value is stored as given; the (0..1] range is not checked here.
        Progress = progress;
        // A null message becomes empty so consumers never need a null check.
        Message = message ?? string.Empty;
    }

    #region Properties
    /// <summary>Gets the progress</summary>
    public double Progress { get; }

    /// <summary>Gets the progress message</summary>
    public string Message { get; }
    #endregion
}
