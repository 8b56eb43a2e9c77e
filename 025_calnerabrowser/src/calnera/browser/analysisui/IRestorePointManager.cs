using System;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    /// <summary>
    /// The restore points (snapshots) of a document. Listeners learn when the document is about to
    /// be, and has been, set back to a restore point.
    /// </summary>
    public interface IRestorePointManager
    {
        event EventHandler<SnapshotEventArgs> SnapshotRestoring;

        event EventHandler<SnapshotEventArgs> SnapshotRestored;

        RestorePoint Create(string name, string description);

        RestorePoint[] GetRestorePoints();

        void Restore(long id);

        void Delete(long id);
    }
}
