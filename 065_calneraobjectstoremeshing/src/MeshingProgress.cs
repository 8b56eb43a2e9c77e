/*
 * Adapts an IProgressMonitor to IProgress<double>: the constructor begins a task sized 1 plus
 * overheadWorkload, Report passes absolute work done through, and cancellation state comes from
 * the wrapped monitor.
 */
using calnera.ImageAbstraction;
using System;
using System.Threading;

namespace calnera.objectstore.meshing;

public class MeshingProgress : IProgress<double>
{
    IProgressMonitor m_baseMonitor;

    public bool IsCanceled => m_baseMonitor.IsCanceled;

    public MeshingProgress ( IProgressMonitor baseMonitor, double overheadWorkload = 0 )
    {
        m_baseMonitor = baseMonitor;
        m_baseMonitor.BeginTask ( "Extracting mesh...", 1+overheadWorkload );
    }

    public CancellationToken Token => m_baseMonitor.Token;

    public void Report ( double amount )
    {
        m_baseMonitor.SetWorkDone ( amount );
    }
}
