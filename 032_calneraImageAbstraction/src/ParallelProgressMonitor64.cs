/*
 * A 64-bit version of the parallel progress wrapper that counts work in a long with Interlocked
 * and forwards each new total to its parent monitor. Unlike the int version, it stores the total
 * work itself, and TotalWork reads that field rather than the parent's. When no parent is given, a
 * NullProgressMonitor is used. Each BeginTask overload resets the count.
 */
using System.Threading;

namespace calnera.ImageAbstraction
{
    public class ParallelProgressMonitor64 : ICancelMonitor
    {
        private CancellationToken m_token;
        private IProgressMonitor m_parent;
        private long m_totalWork;
        private long m_workDone64;

        public ParallelProgressMonitor64()
        {
            m_parent = new NullProgressMonitor();
            m_token = m_parent.Token;
        }

        public ParallelProgressMonitor64(CancellationToken token)
        {
            m_parent = new NullProgressMonitor(token);
            m_token = token;
        }

        public ParallelProgressMonitor64(IProgressMonitor parent)
        {
            m_parent = parent ?? new NullProgressMonitor();
            m_token = m_parent.Token;
        }

        public CancellationToken Token => m_token;

        public bool IsCanceled => m_token.IsCancellationRequested;

        public void BeginTask(string task, long totalWork)
        {
            m_parent.BeginTask(task, totalWork);
            // The total is kept here as a long, so TotalWork does not depend on what the parent
            // stores.
            m_totalWork = totalWork;
            m_workDone64 = 0;
        }

        public void BeginTask(long totalWork)
        {
            m_parent.BeginTask(totalWork);
            m_totalWork = totalWork;
            // The reset is a plain write and is not ordered with respect to Worked calls already
            // running.
            m_workDone64 = 0;
        }

        public long TotalWork => m_totalWork;

        public long WorkDone => m_workDone64;

        public void Worked()
        {
            // Each call forwards the total that includes its own increment, and totals from
            // different threads may reach the parent out of order.
            long workDone = Interlocked.Increment(ref m_workDone64);
            m_parent.SetWorkDone(workDone);
        }

        public void Worked(long increment)
        {
            long workDone = Interlocked.Add(ref m_workDone64, increment);
            m_parent.SetWorkDone(workDone);
        }
    }
}
