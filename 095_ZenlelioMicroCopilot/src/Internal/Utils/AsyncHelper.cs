using System;
using System.Threading.Tasks;

namespace Zenlelio.Micro.Copilot.Internal.Utils
{
    /// <summary>
    /// Runs asynchronous work from synchronous code (timer callbacks, event handlers).
    /// </summary>
    internal static class AsyncHelper
    {
        /// <summary>
        /// Runs the work on the thread pool and blocks until it ends, so a caller on the UI thread
        /// does not deadlock on its own synchronization context. Exceptions reach the caller as they are.
        /// </summary>
        public static T RunFromSync<T>(Func<Task<T>> func)
        {
            return Task.Run(func).GetAwaiter().GetResult();
        }
    }
}
