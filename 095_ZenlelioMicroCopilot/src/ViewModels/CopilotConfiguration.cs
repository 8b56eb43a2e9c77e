namespace Zenlelio.Micro.Copilot.ViewModels;

/// <summary>
/// The addresses of the copilot front end and back end.
/// </summary>
public record CopilotConfiguration
{
    /// <summary>
    /// When filled by CopilotConfigurationService, this already ends in "/api".
    /// </summary>
    public string? CopilotBackendUrl { get; set; }

    public string? CopilotFrontendUrl { get; set; }
}
