/*
 * Collects analysis services through chained Use* calls, each of which stores its argument and
 * returns the same builder, and assembles them into an AnalysisCoreImpl when Build is called. Only
 * the site is mandatory; without it Build throws an InvalidOperationException. Missing providers,
 * logger factory and preferences are replaced by empty or no-op defaults, while meshing is passed
 * through as given, possibly null. Calling a Use* method again overwrites the earlier value.
 */
using calnera.analysis.intern;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis;

public class AnalysisBuilder : IAnalysisBuilder
{
    private IAnalysisSite m_analysisSite;
    private ILoggerFactory m_loggerFactory;
    private IEnumerable<AnalysisExtensionProvider> m_providers;
    private IAnalysisMeshing m_meshing;
    private IAnalysisPreferences m_preferences;

    public IAnalysisCore Build() => BuildInternal();

    public IAnalysisBuilder UseAnalysisHost(IAnalysisSite site)
    {
        m_analysisSite = site;
        return this;
    }

    public IAnalysisBuilder UseLoggerFactory(ILoggerFactory loggerFactory)
    {
        m_loggerFactory = loggerFactory;
        return this;
    }

    public IAnalysisBuilder UseMeshing(IAnalysisMeshing meshing)
    {
        m_meshing = meshing;
        return this;
    }

    public IAnalysisBuilder UseOperationProviders(IEnumerable<AnalysisExtensionProvider> providers)
    {
        m_providers = providers;
        return this;
    }

    public IAnalysisBuilder UsePreferences(IAnalysisPreferences preferences)
    {
        m_preferences = preferences;
        return this;
    }

    private AnalysisCoreImpl BuildInternal()
    {
        // The site check runs first, so a missing site fails before any provider is registered.
        var analysisSite = m_analysisSite ?? throw NoAnalysisSite();
        var providers = m_providers ?? Enumerable.Empty<AnalysisExtensionProvider>();

        var extensionRegistry = new AnalysisExtensionRegistryImpl();
        // The registry is filled from the providers before it is handed to the core, so
        // registrations are complete once the core exists.
        extensionRegistry.Initialize(providers);

        return new AnalysisCoreImpl
        {
            ExtensionRegistry = extensionRegistry,
            Site = analysisSite,
            Meshing = m_meshing,
            LoggerFactory = m_loggerFactory ?? NullLoggerFactory.Instance,
            Preferences = m_preferences ?? new NullAnalysisPreferences(),
        };
    }

    private static Exception NoAnalysisSite()
    {
        var message = $"{typeof(AnalysisBuilder)}: You must provide an {nameof(IAnalysisSite)} by calling {nameof(UseAnalysisHost)}, before you can call {nameof(Build)}.";
        // If the process started with Environment.ProcessPath's file name == calneraPro.exe add additional troubleshooting information
        if (Environment.ProcessPath?.EndsWith("calneraPro.exe", StringComparison.OrdinalIgnoreCase) is true)
        {
            // Extra troubleshooting text is appended only when the running executable's file name
            // matches, compared case-insensitively.
            message +=
                "In CalneraPro this should usually happen in Analysis.Integration\\AnalysisCoreService.\r\n" +
                "If this has not happened this might indicate that the Analysis.Integration.dll is missing,\r\n" +
                "or that the AnalysisCoreService has not been registered.";
        }

        return new InvalidOperationException(message);
    }
}
