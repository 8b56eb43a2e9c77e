using System;

namespace calnera.browser
{
    /// <summary>
    /// A document's restore points. This host keeps none yet, so a document is never set back and
    /// the events stay quiet; listeners (analysis pipelines, histograms) subscribe all the same.
    /// </summary>
    public class RestorePointManager : IRestorePointManager
    {
        public event EventHandler<SnapshotEventArgs> SnapshotRestoring;

        public event EventHandler<SnapshotEventArgs> SnapshotRestored;
    }
}
