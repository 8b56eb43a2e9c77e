namespace calnera.processing.settings;

/// <summary>
/// Base of every settings class handed to a processing object; the executor converts it to the
/// native settings struct of the filter id.
/// </summary>
public interface IProcessingSettings
{
}
