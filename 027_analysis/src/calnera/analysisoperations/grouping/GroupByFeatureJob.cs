/*
 * Wraps a group-by-feature run in a document job. The constructor rejects null arguments, builds a
 * feature context factory from the document and the two store factories, and hands it to a
 * GroupByFeatureRunner. Run later drives that runner with the job's progress monitor.
 */
using System;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.analysisoperations.grouping
{
    public class GroupByFeatureJob : DocumentJob
    {
        private readonly GroupByFeatureRunner m_runner;
        public GroupByFeatureRunner Runner { get { return m_runner; } }

        public GroupByFeatureJob(
            Document document,
            ScopeID scopeId,
            IObjectStoreFactory objectStoreFactory,
            IFeatureStoreFactory featureStoreFactory,
            long[] objectIds,
            GroupByFeatureJobSettings settings) : base(document, true)
        {
            // All reference arguments except scopeId are checked before the feature context
            // factory or runner is created, so a null argument fails before anything is built.
            if (document == null)
                throw new ArgumentNullException("document");
            if (objectStoreFactory == null)
                throw new ArgumentNullException("objectStoreFactory");
            if (featureStoreFactory == null)
                throw new ArgumentNullException("featureStoreFactory");
            if (objectIds == null)
                throw new ArgumentNullException("objectIds");

            if (settings == null)
                throw new ArgumentNullException("settings");

            var featureContextFactory =
                FeatureContextFactory.GetFactory(document, objectStoreFactory, featureStoreFactory);

            m_runner = new GroupByFeatureRunner(featureContextFactory, scopeId, objectIds, settings);
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            m_runner.Run(monitor);

            // Cancellation is read from the monitor after the runner returns, so a cancel
            // requested at any point during the run reports Canceled.
            return !monitor.IsCanceled ? JobResult.Succeeded : JobResult.Canceled;
        }
    }
}
