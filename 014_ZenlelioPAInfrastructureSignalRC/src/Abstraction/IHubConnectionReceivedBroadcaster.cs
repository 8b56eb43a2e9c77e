/*
 * Entry point for feeding raw text received on a connection onward.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface IHubConnectionReceivedBroadcaster
    {
        void Push(string message);
    }
}
