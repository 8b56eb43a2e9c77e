/*
 * Holds the services the builder assembles; every property is init-only and required except
 * Meshing, which the builder may leave null.
 */
using calnera.analysis.impl;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Logging;

namespace calnera.analysis;

internal class AnalysisCoreImpl : IAnalysisCore
{
    public required IAnalysisSite Site { get; init; }

    public required AnalysisExtensionRegistry ExtensionRegistry { get; init; }

    public required ILoggerFactory LoggerFactory { get; init; }

    public IAnalysisMeshing Meshing { get; init; }

    public required IAnalysisPreferences Preferences { get; init; }
}
