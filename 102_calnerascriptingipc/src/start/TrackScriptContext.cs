/*
 * Tracks, per thread, the cancellation token and user context of the script currently running on
 * that thread. RegisterScriptStart creates an ActiveScriptSession, which owns a cancellation
 * source and registers the calling thread at once. Other threads can join the same session through
 * RegisterCurrentThreadForCurrentScript. Each thread registration saves the thread's previous
 * token and context and restores them on Dispose, so registrations nest on one thread like a stack
 * and must be disposed in reverse order, on the thread that created them.
 */
using System;
using System.Threading;

using Microsoft.Extensions.Logging;

namespace calnera.scripting.ipc.start
{
    internal sealed class TrackScriptContext
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(TrackScriptContext));

        // capture the token to indicate we need to cancel the script
        private static readonly ThreadLocal<CancellationToken> currentTokenForThread = new ThreadLocal<CancellationToken>();
        private static readonly ThreadLocal<object> currentUserScriptContextForThread = new ThreadLocal<object>();
        
        /// <summary>
        /// Reads only the calling thread's slot; a thread that was never registered gets
        /// CancellationToken.None, which never cancels.
        /// </summary>
        public static CancellationToken TokenToDetectStopOfScript { get => currentTokenForThread.Value; private set => currentTokenForThread.Value = value; }
        public static object CurrentUserScriptContextForThread { get => currentUserScriptContextForThread.Value; private set => currentUserScriptContextForThread.Value = value; }

        public static ActiveScriptSession RegisterScriptStart(object userContext)
        {
            return new ActiveScriptSession(userContext);
        }

        public class ActiveScriptSession : callvision4d.IScriptThreadTracker, IDisposable
        {
            private CancellationTokenSource cts;
            private CancellationTokenSource linkedWithPrevious;
            private IDisposable registerCurrentThread;

            public object UserContext { get; }

            /// <summary>
            /// When the constructing thread already runs a script, the new token is linked to the
            /// outer one, so stopping either the outer script or this session cancels the token
            /// this session hands to threads.
            /// </summary>
            public ActiveScriptSession(object userContext)
            {
                this.cts = new CancellationTokenSource();
                this.UserContext = userContext;
                if(TrackScriptContext.TokenToDetectStopOfScript != CancellationToken.None)
                {
                    this.linkedWithPrevious = CancellationTokenSource.CreateLinkedTokenSource(TrackScriptContext.TokenToDetectStopOfScript, this.cts.Token);
                }

                // The constructing thread is registered before the constructor returns, so this
                // session's token and context are already in effect on it.
                this.registerCurrentThread = this.RegisterCurrentThreadForCurrentScript();
            }

            public IDisposable RegisterCurrentThreadForCurrentScript()
            {
                // Prefers the linked token so that nested scripts also observe the outer script's
                // stop.
                var useTheToken = this.linkedWithPrevious?.Token ?? this.cts.Token;
                return new ActiveScriptSessionForThread(useTheToken, this.UserContext);
            }

            /// <summary>
            /// Cancelling cts also cancels the linked token, so every thread holding this session's
            /// token sees the stop; thread registrations stay in place until Dispose.
            /// </summary>
            public void SignalScriptStopped()
            {
                this.cts.Cancel();
            }

            public void Dispose()
            {
                // Cancels first so code still holding the token sees the stop, then undoes the
                // thread registration, and only then disposes the sources; the restore only takes
                // effect if this runs on the constructing thread.
                this.cts.Cancel();
                this.registerCurrentThread.Dispose();
                this.linkedWithPrevious?.Dispose();
                this.cts.Dispose();
            }
        }

        private class ActiveScriptSessionForThread : IDisposable
        {
            /// <summary>
            /// Captured at construction; a ThreadLocal slot belongs to one thread, so restoring is
            /// only meaningful on this thread.
            /// </summary>
            private readonly Thread started = Thread.CurrentThread;
            private readonly CancellationToken ourToken;

            private readonly CancellationToken previousToken;
            private readonly object previousUserContext;

            public ActiveScriptSessionForThread(CancellationToken tokenForScript, object userContext)
            {
                this.ourToken = tokenForScript;
                this.previousToken = TrackScriptContext.TokenToDetectStopOfScript;
                this.previousUserContext = TrackScriptContext.CurrentUserScriptContextForThread;
                // A previous token other than None means this registration nests inside another
                // one on the same thread.
                if(previousToken != CancellationToken.None)
                {
                    Log.Info("Script session for a thread that's already registered for a script - nesting tokens and context");
                }

                TrackScriptContext.TokenToDetectStopOfScript = tokenForScript;
                TrackScriptContext.CurrentUserScriptContextForThread = userContext;
            }

            public void Dispose()
            {
                if(Thread.CurrentThread == this.started)
                {
                    // A different current token means an inner registration was not disposed
                    // first; the saved values are restored anyway.
                    if(TrackScriptContext.TokenToDetectStopOfScript != this.ourToken)
                    {
                        Log.WarnFormat("Unregistering script session finds changed environment (nesting={0}).", this.previousToken == CancellationToken.None);
                    }

                    TrackScriptContext.TokenToDetectStopOfScript = this.previousToken;
                    TrackScriptContext.CurrentUserScriptContextForThread = this.previousUserContext;
                }
                else
                {
                    // On another thread the thread-local values are left untouched, since setting
                    // them there would change that other thread's slot.
                    Log.Warn("Internal error, script stop notified from different thread than started");
                }
            }
        }

    }
}
