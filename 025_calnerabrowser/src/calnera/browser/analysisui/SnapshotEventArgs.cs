using System;

namespace calnera.browser
{
    /// <summary>
    /// Event data of a document snapshot (restore point) being restored.
    /// </summary>
    public class SnapshotEventArgs : EventArgs
    {
    }
}
