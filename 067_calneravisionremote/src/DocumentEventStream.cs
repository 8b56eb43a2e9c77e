/*
 * Pairs one client's server stream writer with a task that completes with true on the first
 * Release; later Release calls leave it unchanged.
 */
using Grpc.Core;
using calnera.vision.remote.v1;

namespace calnera.vision.remote;

internal class DocumentEventStream
{
    private TaskCompletionSource<bool> tcs;

    public DocumentEventStream(IServerStreamWriter<DocumentEvent> clientStream)
    {
        ClientStream = clientStream;
        tcs = new TaskCompletionSource<bool>();
        Task = tcs.Task;
    }

    public IServerStreamWriter<DocumentEvent> ClientStream { get; }
    public Task<bool> Task { get; }

    public void Release()
    {
        tcs.TrySetResult(true);
    }
}
