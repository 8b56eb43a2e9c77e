/*
 * Holds the copilot's settings: configuration, frontend and backend URLs default to empty, the
 * environment to "prod", and the temp path to the system temp folder.
 */
namespace Zenlelio.Micro.Copilot
{
    public class CopilotOptions
    {
        public string CopilotConfigurationUrl { get; set; } = string.Empty;

        public string CopilotFrontendUrl { get; set; } = string.Empty;

        public string CopilotBackendUrl { get; set; } = string.Empty;

        public string CopilotEnvironment { get; set; } = "prod";

        public string TempPath { get; set; } = Path.GetTempPath();

        public bool IsDevelopmentMode { get; set; }
    }
}
