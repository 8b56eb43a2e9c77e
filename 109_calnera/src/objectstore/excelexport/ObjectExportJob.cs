/*
 * Background document job that runs an export through a helper inside a feature context.
 * Afterwards it may open the exported file with the system's associated program. The job reports
 * Cancel or OK depending only on the progress monitor. A failure to open the file is logged and
 * does not change that result.
 */
using calnera.browser;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace calnera.objectstore.excelexport
{
    internal class ObjectExportJob : DocumentJob
    {
        private ILoggerFactory m_loggerFactory = null;

        private DocumentStorageType m_storageType;
        private ObjectExportJobHelper m_helper;


        private bool m_openAfterExport;

        public ObjectExportJob(ILoggerFactory loggerFactory, Document document, DocumentStorageType storageType, ObjectExportJobHelper helper, bool openAfterExport)
            : base(document)
        {
            base.Name = "Exporting object to file";
            m_loggerFactory = loggerFactory;
            m_storageType = storageType;
            m_helper = helper;
            m_openAfterExport = openAfterExport;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            // Features are loaded into the context only when the target storage type is
            // FastBinary.
            var shouldLoadFeatures = m_storageType == DocumentStorageType.FastBinary; //Hack: query if metadata is required by export strategy
            // The using block disposes the feature context before the exported file is opened.
            using (var ctx = FeatureContextFactory.ForDocument(base.Document, shouldLoadFeatures))
            {
                m_helper.RunExport(ctx, monitor);
            }

            if (m_openAfterExport)
            {
                try
                {
                    // UseShellExecute lets the operating system choose the program by the file's
                    // type instead of running the file directly.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = m_helper.FileName,
                        UseShellExecute = true
                    });
                }
                catch (global::System.Exception ex)
                {
                    // The error is logged and not rethrown, so the job still finishes normally.
                    // Nothing is logged when no logger factory was given.
                    m_loggerFactory?.CreateLogger<ObjectExportRunner>().LogError("Process.Start failed {ex}", ex);
                }
            }

            // Cancellation is read after the export returns, so a canceled export reports Cancel
            // even though it ran part of the way.
            return monitor.IsCanceled ? JobResult.Cancel : JobResult.OK;
        }
    }
}
