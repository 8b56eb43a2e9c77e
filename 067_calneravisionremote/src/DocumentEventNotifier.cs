/*
 * Forwards document open and close events, and the end of import/export jobs, from the browser to
 * every registered gRPC client stream as DocumentEvent messages. The constructor subscribes to the
 * browser's static handlers. RegisterClientStream adds a client and returns a task that completes
 * only when that client is released. Notify writes each message to a snapshot of the clients. A
 * client is dropped when a write throws InvalidOperationException or when the notifier is
 * disposed. streamLock guards the client list and writeLock serializes all writes.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using calnera.browser;
using calnera.browser.importexport;
using calnera.browser.jobs;
using calnera.vision.remote.v1;
using DocumentReference = calnera.vision.remote.v1.DocumentReference;

namespace calnera.vision.remote;

internal class DocumentEventNotifier : IDisposable
{
    private bool disposed;
    /// <summary>
    /// Registered clients; changed only while holding streamLock and iterated only through copies.
    /// </summary>
    private readonly List<DocumentEventStream> documentEventStreams = [];
    private readonly object streamLock = new();
    /// <summary>
    /// Held around every write so at most one write runs at a time across all clients, since a gRPC
    /// server stream writer accepts only one pending write.
    /// </summary>
    private readonly object writeLock = new();

    public DocumentEventNotifier()
    {
        Browser.DocumentHandler.DocumentOpened += DocumentHandler_DocumentOpened;
        Browser.DocumentHandler.DocumentClose += DocumentHandler_DocumentClose;
        Browser.JobManager.JobChanged += JobManager_JobChanged;
    }

    public Task<bool> RegisterClientStream(IServerStreamWriter<DocumentEvent> responseStream)
    {
        var eventStream = new DocumentEventStream(responseStream);

        lock (streamLock)
        {
            documentEventStreams.Add(eventStream);
        }

        // The task completes with true only when ReleaseClientStream runs for this stream. It does
        // not complete on its own when the client disconnects, only after a later write fails or
        // on dispose.
        return eventStream.Task;
    }

    private void JobManager_JobChanged(JobChangedEventArgs args)
    {
        if (args.Job is ImportExportJob job)
        {
            DocumentEventType eventType;
            switch (args.State)
            {
                // New, Running and any unlisted state produce no message.
                default:
                case JobState.New:
                case JobState.Running:
                    return;
                case JobState.Finished:
                    eventType = DocumentEventType.ExportFinished;
                    break;
                case JobState.Failed:
                    eventType = DocumentEventType.ExportFailed;
                    break;
                case JobState.Aborted:
                    eventType = DocumentEventType.ExportAborted;
                    break;
            }

            // One event per job output, each carrying that output's resource path; a finished job
            // with three outputs sends three ExportFinished events.
            foreach (OutputImageLocator locator in job.Definition.Outputs)
            {
                var message = new DocumentEvent
                {
                    EventType = eventType,
                    Document = new DocumentReference
                    {
                        FilePath = locator.ResourcePath,
                    },
                    Time = DateTime.UtcNow.ToTimestamp(),
                };
                Notify(message);
            }
        }
    }

    private void DocumentHandler_DocumentOpened(object sender, DocumentEventArgs e)
    {
        var message = new DocumentEvent
        {
            EventType = DocumentEventType.DocumentOpened,
            Document = new DocumentReference
            {
                FilePath = e.Document.getFilePath(),
            },
            Time = DateTime.UtcNow.ToTimestamp()
        };
        Notify(message);
    }

    private void DocumentHandler_DocumentClose(object sender, DocumentEventArgs e)
    {
        var message = new DocumentEvent
        {
            EventType = DocumentEventType.DocumentClosed,
            Document = new DocumentReference
            {
                FilePath = e.Document.getFilePath(),
            },
            Time = DateTime.UtcNow.ToTimestamp()
        };
        Notify(message);
    }

    private void Notify(DocumentEvent docEvent)
    {
        List<DocumentEventStream> documentStreams;
        lock (streamLock)
        {
            // Copy under the lock so that writes, which block until the client takes the message,
            // run without holding streamLock, and a release during the loop leaves the iterated
            // collection unchanged.
            documentStreams = [.. documentEventStreams];
        }

        foreach (DocumentEventStream currentClient in documentStreams)
        {
            try
            {
                lock (writeLock)
                {
                    currentClient.ClientStream.WriteAsync(docEvent).GetAwaiter().GetResult();
                }
            }
            catch (InvalidOperationException) // Happens if client closes connection or shuts down
            {
                // The remaining clients still get the message; this one is removed and its
                // registration task completes.
                ReleaseClientStream(currentClient);
            }
        }
    }

    private void ReleaseClientStream(DocumentEventStream eventStream)
    {
        lock (streamLock)
        {
            // The membership check makes release idempotent, so a stream released by a failed
            // write and again by Dispose completes once.
            if (documentEventStreams.Contains(eventStream))
            {
                documentEventStreams.Remove(eventStream);
                eventStream.Release();
            }
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                // Unsubscribe before releasing clients so no handler can start a new Notify on
                // streams being torn down.
                Browser.DocumentHandler.DocumentOpened -= DocumentHandler_DocumentOpened;
                Browser.DocumentHandler.DocumentClose -= DocumentHandler_DocumentClose;
                Browser.JobManager.JobChanged -= JobManager_JobChanged;

                List<DocumentEventStream> documentStreams;
                lock (streamLock)
                {
                    documentStreams = [.. documentEventStreams];
                }

                foreach (DocumentEventStream currentClient in documentStreams)
                {
                    ReleaseClientStream(currentClient);
                }

                documentEventStreams.Clear();
            }

            disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
