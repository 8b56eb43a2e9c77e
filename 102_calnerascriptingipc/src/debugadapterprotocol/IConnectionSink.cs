/*
 * Lets an owner observe a debug adapter connection starting, finishing normally, or failing with
 * an exception.
 */
namespace calnera.scripting.ipc.debugadapterprotocol {

    internal interface IConnectionSink {
        void ConnectionsStarts(DAPConnection conn);
        void ConnectionDone(DAPConnection conn);
        void OnConnectionError(DAPConnection conn, System.Exception ex);
    }
}
