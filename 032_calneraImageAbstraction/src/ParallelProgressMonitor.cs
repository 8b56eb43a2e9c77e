/*
 * Wraps an IProgressMonitor so that parallel workers can report work through a shared int counter
 * updated with Interlocked. After each update, the new total is passed to the parent through
 * SetWorkDone. When no parent is given, a NullProgressMonitor takes its place, so the parent field
 * is never null. BeginTask resets the counter and should run before any worker calls Worked.
 */
using System;
using System.Threading;

namespace calnera.ImageAbstraction
{
    public class ParallelProgressMonitor : ICancelMonitor
    {
        private CancellationToken m_token;
        private IProgressMonitor m_parent;
        private int m_workDone;

        public ParallelProgressMonitor()
        {
            // The token comes from the placeholder monitor, so IsCanceled stays false here.
            m_parent = new NullProgressMonitor();
            m_token = m_parent.Token;
        }

        public ParallelProgressMonitor(CancellationToken token)
        {
            m_parent = new NullProgressMonitor(token);
            m_token = token;
        }

        public ParallelProgressMonitor(IProgressMonitor parent)
        {
            m_parent = parent ?? new NullProgressMonitor();
            m_token = m_parent.Token;
        }

        public bool IsCanceled => m_token.IsCancellationRequested;

        public CancellationToken Token => m_token;

        public string Task => m_parent.Task;

        public double Progress => m_parent.Progress;

        public void BeginTask(string task, int totalWork)
        {
            m_parent.BeginTask(task, totalWork);
            // This is a plain reset, not an atomic one, so a Worked call that runs at the same
            // time can be lost.
            m_workDone = 0;
        }

        public double TotalWork => m_parent.TotalWork;

        public int WorkDone => m_workDone;

        public void Worked()
        {
            // Interlocked.Increment returns the new total, so the call forwards a count that
            // includes its own step. Between threads, the parent may receive these totals out of
            // order, for example 6 before 5.
            int workDone = Interlocked.Increment(ref m_workDone);
            m_parent.SetWorkDone(workDone);
        }

        public void Worked(int increment)
        {
            // Adds the increment atomically and forwards the total it produced, so calls of 2 and
            // then 3 pass on 2 and then 5.
            int workDone = Interlocked.Add(ref m_workDone, increment);
            m_parent.SetWorkDone(workDone);
        }
    }
}
