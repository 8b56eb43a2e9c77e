/*
 * A process-wide singleton that relays file transfer events to subscribers through an Rx subject.
 */
using System;
using com.quararex.communications.client.things.filetransfer;
using NLog;
using System.Reactive.Subjects;

namespace Zenlelio.PA.TWX.Shared.Workarounds
{
    public class FileTransmissionBroadcaster
    {
        private static readonly ILogger Log = LogManager.GetLogger("FileTransmissionBroadcaster");
        public static readonly FileTransmissionBroadcaster Instance = new FileTransmissionBroadcaster();

        private ISubject<FileTransferEventArgs> _whenNotified = new Subject<FileTransferEventArgs>();

        private FileTransmissionBroadcaster()
        {

        }

        /// <summary>
        /// Subscribers see only events notified after they subscribe, because a plain subject keeps
        /// no history.
        /// </summary>
        public IObservable<FileTransferEventArgs> WhenNotified => _whenNotified;

        public void Notify(FileTransferEventArgs args)
        {
            // Observers run synchronously on the caller's thread, before Notify returns.
            _whenNotified.OnNext(args);
        }
    }
}
