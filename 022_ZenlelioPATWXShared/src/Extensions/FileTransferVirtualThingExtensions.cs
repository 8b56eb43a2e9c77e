/*
 * Wraps the callback-based SendFile of a FileTransferVirtualThing in an awaitable task.
 * SendFileAsync starts buffering the shared broadcaster's notifications and calls SendFile to get
 * a transfer id. It then completes with the first notification that has that id and that
 * IsUploadComplete accepts. Setup failures, including a throwing SendFile, are logged and surface
 * as the exception of the awaited task.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using com.quararex.communications.client.things.filetransfer;
using NLog;
using Zenlelio.PA.TWX.Shared.Workarounds;

namespace Zenlelio.PA.TWX.Shared.Extensions
{
    public static class FileTransferVirtualThingExtensions
    {
        private static readonly ILogger Log = LogManager.GetLogger("FileTransferVirtualThingExtensions");
        /// <summary>
        /// These states end the wait even when IsComplete is false; Contains compares them exactly,
        /// so case matters.
        /// </summary>
        private static readonly string[] UploadCompleteStates = { "ERROR", "VALIDATED", "CANCELLED" };

        public static async Task<FileTransferEventArgs> SendFileAsync(this FileTransferVirtualThing source,
            string sourcePath, string sourceFile, string targetRepository, string targetPath, string targetFile,
            TimeSpan timeout)
        {
            // Both the result and any setup exception go through this source, so the caller sees
            // either one at the final await.
            var tcs = new TaskCompletionSource<FileTransferEventArgs>();
            try
            {
                string transferId = null;
                // Buffers notifications from before SendFile so an early final event is not missed;
                // they are matched once transferId is assigned.
                var notifications = FileTransmissionBroadcaster.Instance.WhenNotified.Replay();
                // Connect starts the buffering; the connection is disposed once a match arrives or
                // when SendFile throws.
                var connection = notifications.Connect();

                Log.Debug("Transmitting file {Source} as {Destination} to repo : {Repo}", sourceFile, targetFile, targetRepository);
                try
                {
                    transferId = source.SendFile(sourcePath, sourceFile, targetRepository, targetPath, targetFile, (uint)timeout.TotalMilliseconds, true);
                }
                catch
                {
                    connection.Dispose();
                    throw;
                }
                Log.Trace("Transfer id {Id} was obtained.", transferId);

                // Ids are compared ignoring case. If the notification stream completes with no
                // match, FirstOrDefaultAsync yields null and the task completes with null; the
                // timeout argument is passed only to SendFile.
                notifications
                    .FirstOrDefaultAsync(args =>
                    {
                        bool isFinished = string.Equals(transferId, args.TransferId, StringComparison.OrdinalIgnoreCase) && IsUploadComplete(args);
                        Log.Debug("Verifying {ThisTransferId} with {Id} for completion; result: {Result}, state: {State}",
                            transferId, args.TransferId, isFinished, args.State);
                        return isFinished;
                    })
                    .Take(1)
                    .Subscribe(args =>
                    {
                        tcs.TrySetResult(args);
                        connection.Dispose();
                    });
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to upload file");
                tcs.TrySetException(e);
            }

            return await tcs.Task;
        }

        internal static bool IsUploadComplete(FileTransferEventArgs args)
        {
            return args.IsComplete || UploadCompleteStates.Contains(args.State);
        }
    }
}
