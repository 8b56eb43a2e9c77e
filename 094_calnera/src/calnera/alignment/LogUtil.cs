/*
 * Creates two loggers by category name once, when the type is initialized, and exposes them
 * through read-only properties.
 */
using Microsoft.Extensions.Logging;

namespace calnera.alignment;

internal class LogUtil
{
    static ILogger s_alignmentLogger = LogManager.GetLogger("calnera.browser.alignment");

    public static ILogger AlignmentLogger
    {
        get { return s_alignmentLogger; }
    }

    static ILogger s_optimizationLogger = LogManager.GetLogger("calnera.browser.optimizer");

    public static ILogger OptimizationLogger
    {
        get { return s_optimizationLogger; }
    }
}
