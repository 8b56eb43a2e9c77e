/*
 * Exposes a flat list of objects as a one-page export source. Create resolves the export features,
 * builds a loader over the ids and wraps it in one page, optionally with the summary rows.
 * Initialize hands the monitor's cancellation token to that loader, which then uses it while
 * loading features.
 */
using System;
using System.Collections.Generic;



using ExcelExport;
using calnera.units;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.ImageAbstraction;

namespace calnera.objectstore.excelexport
{

    internal class ObjectExportDataSource : IDataSource
    {

        private readonly ObjectExportDataPageFlags m_flags;
        private readonly ObjectExportFeatureLoader m_featureLoader;
        private readonly IDataPage m_page;


        public static ObjectExportDataSource Create(IFeatureContext featureContext, long[] objectIds, IEnumerable<ExportFeature> exportFeatures, bool includeSummary)
        {
            // Shorthand that uses an empty page name.
            return Create(string.Empty, featureContext, objectIds, exportFeatures, includeSummary);
        }


        public static ObjectExportDataSource Create(string pageName, IFeatureContext featureContext, long[] objectIds, IEnumerable<ExportFeature> exportFeatures, bool includeSummary)
        {
            var features = ExportFeature.Resolve(exportFeatures);
            var featureLoader = new ObjectExportFeatureLoader(featureContext, objectIds, features);
            var flags = includeSummary ? ObjectExportDataPageFlags.IncludeSummary : ObjectExportDataPageFlags.None;
            return new ObjectExportDataSource(pageName, featureLoader, features, flags);
        }


        /// <summary>
        /// The loader is required, and a null page name becomes empty. The page is built once and
        /// returned by every GetPage call.
        /// </summary>
        protected ObjectExportDataSource(string pageName, ObjectExportFeatureLoader featureLoader, ExportFeature[] exportFeatures, ObjectExportDataPageFlags flags)
        {
            // Safecheck parameters
            if (featureLoader == null) throw new ArgumentNullException(nameof(featureLoader));

            m_featureLoader = featureLoader;
            m_flags = flags;
            pageName = pageName ?? string.Empty;
            m_page = new ObjectExportDataPage(pageName, featureLoader, exportFeatures, m_flags);
        }


        public virtual int PageCount
        {
            get { return 1; }
        }


        /// <summary>
        /// Ignores index, since PageCount is always 1.
        /// </summary>
        public virtual IDataPage GetPage(int index)
        {
            // ObjectExportFeatureLoader.SetCancellationToken(CancellationToken token) must be called before this method
            // is called by ExcelExport.Runner.Run()
            return m_page;
        }


        /// <summary>
        /// Takes only the token from the monitor and reports no progress here.
        /// </summary>
        public virtual void Initialize(IProgressMonitor monitor)
        {
            m_featureLoader.SetCancellationToken(monitor.Token);
        }

    }
}
