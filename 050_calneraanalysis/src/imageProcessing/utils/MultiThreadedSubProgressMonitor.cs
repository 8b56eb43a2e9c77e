/*
 * Tracks the progress of one parallel loop iteration and forwards it to a shared parent monitor in
 * chunks. Cancellation follows both the parent and the loop state. Progress gains above 0.05 are
 * scaled by the parent work share and reported under a lock shared between iterations.
 */
using calnera.ImageAbstraction;
using System.Threading.Tasks;

namespace calnera.analysis.imageProcessing.utils
{
    public class MultiThreadedSubProgressMonitor : ProgressMonitor
    {
        private object m_lockTarget;
        private IProgressMonitor m_parent;
        private ParallelLoopState m_loopState;
        private double m_progressReported;
        private readonly double m_parentWork;

        public MultiThreadedSubProgressMonitor(object lockTarget, IProgressMonitor parent, ParallelLoopState loopState, double parentWork)
            : base(parent.Token)
        {
            this.m_lockTarget = lockTarget;
            m_parent = parent;
            this.m_loopState = loopState;
            m_parentWork = parentWork;

            m_progressReported = 0;
        }

        public override bool IsCanceled => m_parent.IsCanceled || m_loopState.IsStopped;

        protected override bool InternalSetWorkDone(double value)
        {
            bool changed = base.InternalSetWorkDone(value); // Progress has changed

            if (changed)
            {
                // With parentWork 10, a move from 0 to 0.06 reports 0.6 to the parent, while
                // smaller steps build up until the gap passes 0.05.
                var tic = Progress - m_progressReported;
                if (tic > 0.05 )
                {
                    lock (m_lockTarget)
                    {
                        m_parent.Worked(tic * m_parentWork);
                        m_progressReported = Progress;
                    }
                }
            }

            return changed;
        }
    }
}
