/*
 * Exposes one process-wide analysis core through static properties, built lazily on first access
 * by running the stored configuration callback on a fresh AnalysisBuilder. UseConfiguration must
 * therefore come before any property is read, and throws afterwards. Reset disposes the current
 * core and installs a new lazy instance, so configuration can be supplied again.
 */
using System;
using System.Threading;
using Microsoft.Extensions.Logging;


namespace calnera.analysis
{
    public static class AnalysisCore
    {
        public const string ExtensionPointID = "analysis";

        private static Lazy<IAnalysisCore> NewLazyCore()
        {
            return new Lazy<IAnalysisCore>(() =>
            {
                var builder = new AnalysisBuilder();
                // The callback runs at most once per lazy instance and is then cleared; with no
                // callback set, Build throws because no site was given.
                m_configure?.Invoke(builder);
                m_configure = null;

                return builder.Build();
            });
        }

        public static AnalysisExtensionRegistry AnalysisExtensionRegistry => Instance.ExtensionRegistry;

        public static IAnalysisSite Site => Instance.Site;

        public static IAnalysisMeshing Meshing => Instance.Meshing;

        public static ILoggerFactory LoggerFactory => Instance.LoggerFactory;

        public static IAnalysisPreferences Preferences => Instance.Preferences;

        private static IAnalysisCore Instance => m_instance.Value;

        private static Lazy<IAnalysisCore> m_instance = NewLazyCore();
        private static Action<IAnalysisBuilder> m_configure;

        public static void Dispose()
        {
            m_configure = null;
            if (m_instance.IsValueCreated)
            {
                (m_instance.Value as IDisposable)?.Dispose();
            }
        }

        public static void Reset()
        {
            Dispose();
            m_instance = NewLazyCore();
        }

        public static void UseConfiguration(Action<IAnalysisBuilder> configure)
        {
            if (m_instance.IsValueCreated)
            {
                throw new InvalidOperationException($"{nameof(IAnalysisCore)} instance has already been built. Call {nameof(UseConfiguration)} before accessing any of the {nameof(AnalysisCore)} properties.");
            }
            m_configure = configure;
            // The barrier keeps the stored callback visible to whichever thread later runs the
            // lazy factory.
            Thread.MemoryBarrier();
        }
    }
}
