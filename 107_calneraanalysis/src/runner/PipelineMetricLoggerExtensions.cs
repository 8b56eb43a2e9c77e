using Microsoft.Extensions.Logging;

namespace calnera.analysis.runner;

public static class PipelineMetricLoggerExtensions
{
  /// <summary>
  /// Logs the operation metric data. Escapes curly brackets.
  /// </summary>
  public static void LogMetric(this ILogger logger, IPipelineMetric? metric)
  {
    // The IsEnabled check skips building the JSON string when Information logging is off.
    if (metric is not null && logger.IsEnabled(LogLevel.Information))
    {
      // Passing the JSON as an argument to the "{metric}" template keeps its braces from being
      // read as placeholders.
      logger.LogInformation("{metric}", metric.ToJsonString());
    }
  }
}
