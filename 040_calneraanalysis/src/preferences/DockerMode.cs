namespace calnera.analysis.preferences;

/// <summary>
/// Selects whether Docker is reached on this machine or at a remote URL.
/// </summary>
public enum DockerMode
{
    Local,
    Remote
}
