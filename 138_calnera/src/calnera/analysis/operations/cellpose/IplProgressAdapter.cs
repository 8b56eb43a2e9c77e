using calnera.ImageAbstraction;

namespace calnera.analysis.operations.cellpose
{
    // This class exists to map the IPL way of reporting progress to the mass miner progress monitors.
    internal class IplProgressAdapter : IProgress<double>
    {
        public IplProgressAdapter(IProgressMonitor monitor, double progressFaction)
        {
            Monitor = monitor;
            ProgressFaction = progressFaction;
            CurrentProgress = 0;
        }

        public IProgressMonitor Monitor { get; }

        public double CurrentProgress { get; private set; }

        public double ProgressFaction { get; }

        public void Report(double value)
        {
            lock (this.Monitor)
            {
                // Value is scaled to this operation's share and only the increase is forwarded.
                // With fraction 0.5, reports 0.2 then 0.6 give Worked(0.1) then Worked(0.2).
                double pos = value * ProgressFaction;
                double delta = pos - CurrentProgress;
                CurrentProgress = pos;
                Monitor.Worked(delta);
            }
        }
    }
}
