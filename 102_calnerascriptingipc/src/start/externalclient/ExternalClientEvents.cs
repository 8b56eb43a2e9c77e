/*
 * Delegate taking client, transport type and connection string strings, returning a bool.
 */
namespace calnera.scripting.ipc.start.externalclient 
{
    public delegate bool NotifyExternalWaitingClientHandler(string externalClientWaiting, string transportTypeForClient, string connectionString);
}
