/*
 * Runs a ColocFilter over its ColocalizationInfo as a document job and returns OK whether or not
 * the run was canceled.
 */
using calnera.ImageAbstraction;
using calnera.browser.jobs;

using Colocalization.data;

namespace Colocalization.filter
{
    internal class ColocJob : DocumentJob
    {
        private ColocalizationInfo m_info;

        public ColocJob(ColocalizationInfo info) : base(info.SourceRegion.Document, false)
        {
            m_info = info;
        }

        public override JobResult run(IProgressMonitor progressMonitor)
        {
            var colocfilter = new ColocFilter(m_info);
            colocfilter.Run(progressMonitor);

            return JobResult.OK;
        }

        /// <summary>
        /// A family query matches only the job created for this exact ColocalizationInfo instance,
        /// because the check compares references rather than testing equality.
        /// </summary>
        public override bool belongsTo(object family)
        {
            return (object)m_info == family;
        }
    }
}
