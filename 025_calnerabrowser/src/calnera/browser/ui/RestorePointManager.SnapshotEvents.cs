using System;

namespace calnera.browser
{
    /// <summary>A restore point (snapshot) of a document is being restored.</summary>
    public class SnapshotEventArgs : EventArgs
    {
        public SnapshotEventArgs(Document document, long restorePointId)
        {
            Document = document;
            RestorePointId = restorePointId;
        }

        public Document Document { get; }

        public long RestorePointId { get; }
    }

    public partial class RestorePointManager
    {
        /// <summary>Raised before the document's stack goes back to a restore point.</summary>
        public event EventHandler<SnapshotEventArgs> SnapshotRestoring;

        /// <summary>Raised after the document's stack went back to a restore point and its parts were told.</summary>
        public event EventHandler<SnapshotEventArgs> SnapshotRestored;
    }
}
