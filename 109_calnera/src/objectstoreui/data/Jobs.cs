using System;

using calnera.objectstore;

using calnera.browser;
using calnera.browser.jobs;

using Microsoft.Extensions.Logging;

namespace calnera.objectstoreui.data
{
    /// <summary>
    /// Conflicts only with the very same rule instance. Jobs that share one instance run one after
    /// another; jobs with separate instances can overlap.
    /// </summary>
    public class SelfConflictRule : ISchedulingRule {
        public bool isConflicting(ISchedulingRule rule) {
            return this == rule as SelfConflictRule;
        }
    }

    public class UIDocumentJob<TResult>: DocumentJob {
        private Func <ImageAbstraction.IProgressMonitor, TResult>?  m_backgroundAction;
        private Action<TResult>?                                    m_uiAction;

        private TResult?                                            m_result;

        private object                                              m_family;

        public UIDocumentJob(Func<ImageAbstraction.IProgressMonitor, TResult>? backgroundAction, Action<TResult>? uiAction, Document document, object jobFamily, SelfConflictRule rule): base(document, false) {
            Name                = "Objects background loader";
            Rule                = rule;

            m_family            = jobFamily;
            m_backgroundAction  = backgroundAction;
            m_uiAction          = uiAction;
            JobFinished        += On_JobFinished;
        }

        public override bool belongsTo(object family) {
            return m_family == family;
        }

        /// <summary>
        /// Runs on the job thread. The result is kept even when cancelled, but only SUCCESS passes
        /// it to the UI action.
        /// </summary>
        public override JobResult run(ImageAbstraction.IProgressMonitor monitor) {
            try {
                m_result = m_backgroundAction!(monitor);

                if (monitor.IsCanceled)
                    return JobResult.CANCELLED;
                return JobResult.SUCCESS;
            }
            catch (Exception e) {
                var logger = LogManager.GetLogger(typeof(UIDocumentJob<TResult>));
                logger.Error(e.Message, e);
                return JobResult.ERROR;
            }
        }

        void On_JobFinished(Job job) {
            if (job.Result == JobResult.SUCCESS) {
                var result = m_result!;
                // The UI action runs on the UI thread, not on the job thread that produced the
                // result.
                BrowserUI.RunAsync(m_uiAction!, result);
            }
        }
    }
}
