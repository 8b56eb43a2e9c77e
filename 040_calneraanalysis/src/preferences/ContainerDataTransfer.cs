namespace calnera.analysis.preferences;

/// <summary>
/// Chooses how data moves between analysis and a container: by file or by streaming.
/// </summary>
public enum ContainerDataTransfer
{
    File,
    Streaming
}
