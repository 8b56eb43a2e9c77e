/*
 * Gives process-wide access to the import/export registry and the media handler registry, and
 * creates both on first use. Initializing the media handler registry applies the ignore list from
 * the preferences and sets the zero-alignment preference on the CZI reader factories. It also
 * hooks the SIS reader so that it opens and locks browser documents. A document opened through the
 * SIS reader stays locked until the release callback runs for its file. Those locks are kept in a
 * shared list guarded by its own lock object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.browser.commands;
using calnera.browser.image;
using calnera.MediaHandler;
using static calnera.MediaHandler.Callbacks;
using Microsoft.Extensions.Logging;
using LogLevel = calnera.MediaHandler.LogLevel;

namespace calnera.browser.importexport
{
    public class AbortImportExportException : Exception
    {
        public AbortImportExportException() :
            base()
        {
        }
    }

    public static class ImportExportCore
    {
        public static ImportExportRegistry ImportExportRegistry
        {
            get
            {
                if (m_instance == null)
                    m_instance = new importcore.intern.ImportExportRegistryImpl();
                return m_instance;
            }
        }
        
        [MemberNotNull(nameof(m_mediaHandlerRegistry))]
        public static void InitializeMediaHandlerRegistry(calnera.MediaHandler.Callbacks.Log? log, Progress? progress)
        {
            // The lock and the null check make initialization run once. A later call, even with
            // other callbacks, returns without applying them.
            lock (m_registryLockObject)
            {
                if (m_mediaHandlerRegistry != null)
                    return;
                // When no log callback is given, messages go to Log, which forwards them to the
                // logging framework.
                log ??= Log;
                
                var reg = new MediaHandlerRegistry(log, progress);
                var list =
                    Browser
                        .PreferencesService
                        .getPreferencesRootNode("com.calnera.browser.importexport")
                        .getStringArray("mhrreaderignorelist", Array.Empty<string>());
                reg.SetIgnoreList(list);

                ConfigureCziReader(reg);
                ConfigureSisReader(reg);
                
                // The field is assigned after both readers are configured, so
                // IsMediaHandlerRegistryInitialized reports true only after that setup.
                m_mediaHandlerRegistry = reg;
            }
        }

        public static IMediaHandlerRegistry MediaHandlerRegistry
        {
            get
            {
                // The first access initializes the registry with the default log and no progress
                // callback.
                if (m_mediaHandlerRegistry == null)
                    InitializeMediaHandlerRegistry(Log, null);
                return m_mediaHandlerRegistry;
            }
        }

        public static bool IsMediaHandlerRegistryInitialized
        {
            get => m_mediaHandlerRegistry != null;
        }

        private static void Log(LogLevel level, string logger, string message)
        {
            // Trace maps to Debug, and any level outside the five listed maps to None.
            var logLevel = level switch 
            {
                LogLevel.LEVEL_TRACE => Microsoft.Extensions.Logging.LogLevel.Debug,
                LogLevel.LEVEL_INFO => Microsoft.Extensions.Logging.LogLevel.Information,
                LogLevel.LEVEL_WARNING => Microsoft.Extensions.Logging.LogLevel.Warning,
                LogLevel.LEVEL_ERROR => Microsoft.Extensions.Logging.LogLevel.Error,
                LogLevel.LEVEL_FAILURE => Microsoft.Extensions.Logging.LogLevel.Critical,
                _ => Microsoft.Extensions.Logging.LogLevel.None
            };
           LogManager.GetLogger(logger).Log(logLevel, message);
        }

        private static void ConfigureSisReader(MediaHandlerRegistry registry)
        {
            var sisReader = registry.GetMediaReaderFactoryId("calnera.browser.sisreader");
            if (sisReader == null)
                return;

            // Opening through the SIS reader returns the image stack handle of the browser
            // document for that file. A DocumentLock on that document, recorded in
            // m_documentLocks, keeps it locked until the release callback runs for the same file
            // path.
            sisReader.SetOpenCallback((string filename, bool readOnly) =>
            {
                var doc = Browser.DocumentHandler.getDocumentForFile(filename, readOnly);
                var stack = doc.TryGetImageStack();

                DocumentLock docLock = new DocumentLock(doc);
                docLock.Acquire();
                lock (docLocksAccessObj)
                {
                    m_documentLocks.Add(docLock);
                }

                return stack.Handle;
            });

            sisReader.SetReleaseCallback((string filename) =>
            {
                // This lookup runs under the lock. First throws if no lock is held for the
                // filename, and with two opens of the same file it picks the earliest one.
                DocumentLock docLock;
                lock (docLocksAccessObj)
                {
                    docLock = m_documentLocks.First(l => l.Document.getFilePath() == filename);
                    m_documentLocks.Remove(docLock);
                }

                // The document lock is released after leaving the list lock, so the list lock is
                // not held during Release.
                docLock.Release();
            });
        }

        private static void ConfigureCziReader(MediaHandlerRegistry registry)
        {
            var czi = new[]
            {
                registry.GetMediaReaderFactoryId("calnera.browser.czi_zisraw.reader"),
                registry.GetMediaReaderFactoryId("calnera.browser.lib_czi.reader"),
            }
                .Where(factory => factory != null)
                .Select(factory => factory!)
                .ToArray();
            // When neither reader factory is registered, the preference is neither read nor
            // written.
            if (!czi.Any())
                return;
            
            var preferenceNode = Browser.PreferencesService.getBrowserPreferences().getRootNode();
            // Reading with a default of true and writing the value back stores the effective
            // setting in the preferences, even when it was never set.
            var enableZeroAlignment = preferenceNode.getBoolean("CZIZeroAlignment", true);
            preferenceNode.setBoolean("CZIZeroAlignment", enableZeroAlignment);
            
            // Each factory found gets the same option value, as the string "true" or "false".
            foreach (var factory in czi)
                factory.SetOption(
                    OpenPropertyKey.ZERO_ALIGN,
                    enableZeroAlignment ? "true" : "false");
        }

        private static ImportExportRegistry m_instance = null;
        private static IMediaHandlerRegistry m_mediaHandlerRegistry = null;
        private static List<DocumentLock> m_documentLocks = new List<DocumentLock>();
        private static readonly object docLocksAccessObj = new object();
        private static readonly object m_registryLockObject = new object();
    }

}
