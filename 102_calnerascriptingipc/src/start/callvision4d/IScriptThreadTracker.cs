/*
 * Registers the calling thread for the running script and returns a disposable registration
 * handle.
 */
using System;

namespace calnera.scripting.ipc.start.callvision4d
{

    public interface IScriptThreadTracker
    {
        IDisposable RegisterCurrentThreadForCurrentScript();
    }
}
