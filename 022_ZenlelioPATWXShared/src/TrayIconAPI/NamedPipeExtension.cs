/*
 * Waits for a client to connect to a named pipe, while letting a cancel event abort the wait.
 */
using System;
using System.IO.Pipes;
using System.Threading;

namespace Zenlelio.PA.TWX.Shared.TrayIconAPI
{
    public static class NamedPipeExtension
    {
        public static void WaitForConnectionEx(this NamedPipeServerStream stream, ManualResetEvent cancelEvent)
        {
            Exception exception = null;
            var connectEvent = new AutoResetEvent(false);

            // The callback records any failure from ending the wait and then signals connectEvent.
            // A recorded exception is rethrown on the calling thread after the wait.
            stream.BeginWaitForConnection(result =>
            {
                try
                {
                    stream.EndWaitForConnection(result);
                }
                catch (Exception e)
                {
                    exception = e;
                }

                connectEvent.Set();
            },null);

            // Index 0 means connected and 1 means cancelled. If both are signalled, WaitAny
            // reports the lower index, so the connection wins.
            var eventId = WaitHandle.WaitAny(new WaitHandle[] { connectEvent, cancelEvent });

            if (eventId == 1)
            {
                // Closing the stream aborts the pending asynchronous wait, and the stream cannot
                // be reused afterwards.
                stream.Close(); // we got a cancel 
            }

            if (exception != null)
                throw exception;
        }
    }
}
