/*
 * Passes Copilot's usage reports to the product usage log. Each call is logged with the fixed
 * CopilotIntegration and CopilotUsage identifiers, plus its times and parameters.
 */
using Vision.ProductUsage;
using Zenlelio.Micro.Copilot.Interfaces;

namespace calnera.CopilotIntegration;

/// <summary>
/// Logs usage of Copilot
/// </summary>
internal class CopilotUsageLoggingService(IProductUsageLog? logger = null) : IUsageLoggingService
{
    /// <summary>
    /// If no log is injected, DefaultProductUsageLog is used, so logger is never null.
    /// </summary>
    private readonly IProductUsageLog logger = logger ?? new DefaultProductUsageLog();

    public void LogUsage(DateTime startTimeUtc, DateTime? endTimeUtc = null, Dictionary<string, object>? parameters = null)
    {
        logger.LogEvent(startTimeUtc, endTimeUtc, "CopilotIntegration", "CopilotUsage", "CopilotIntegration", parameters);
    }
}
