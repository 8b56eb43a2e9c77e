/*
 * Turns fractional progress reports into whole-percent increments for a ParallelProgressMonitor
 * and exposes that parent's cancellation state; a bare token is wrapped in a
 * NullParallelProgressMonitor.
 */
using calnera.ImageAbstraction;
using System;
using System.Threading;

namespace calnera.objectstore.meshing;

public class MeshingProgressMonitor : ICancelMonitor, IProgress<double>
{
    ParallelProgressMonitor m_parent;
    double m_workDone;

    public MeshingProgressMonitor(ParallelProgressMonitor parent)
    {
        m_parent = parent;
        m_workDone = 0;
    }

    public MeshingProgressMonitor(CancellationToken token)
    {
        m_parent = new NullParallelProgressMonitor(token);
        m_workDone = 0;
    }

    public bool IsCanceled => m_parent.IsCanceled;

    public CancellationToken Token => m_parent.Token;

    public void Report(double workDone)
    {
        // workDone is a fraction, and only whole-percent gains beyond those already sent are
        // forwarded: 0.237 sends 23, then 0.239 sends nothing, then 0.5 sends 27. Lower values are
        // ignored.
        var progress = (int)(Math.Floor(workDone * 100) - m_workDone);
        if (progress > 0)
        {
            m_workDone += progress;
            m_parent.Worked(progress);
        }
    }

    class NullParallelProgressMonitor : ParallelProgressMonitor
    {
        public NullParallelProgressMonitor(CancellationToken token) : base(token) { }
        public void Worked() { }
        public void Worked(int increment) { }
    }
}
