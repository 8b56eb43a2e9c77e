/*
 * Forwards values reported by the path finder to a monitor as work done.
 */
using System;

using calnera.ImageAbstraction;

namespace calnera.objectstoreui.traces
{
    class Progress : IProgress<double>
    {
        public IProgressMonitor Monitor;

        public void Report(double value)
        {
            Monitor.SetWorkDone(value);
        }
    }
}
