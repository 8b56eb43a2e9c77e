/*
 * Event payload carrying a finished MeshEntry plus a sequence number drawn from one atomic counter
 * shared by all instances.
 */
using System;
using System.Threading;

namespace calnera.objectstore.meshing.Service;

public class MeshEventArgs: EventArgs
{
    private static Int64 recordSource;

    public Int64 RecordNumber { get; }

    public MeshEntry Entry { get; }

    internal MeshEventArgs(MeshEntry entry)
    {
        this.RecordNumber = Interlocked.Increment(ref recordSource);
        this.Entry = entry;
    }
}
