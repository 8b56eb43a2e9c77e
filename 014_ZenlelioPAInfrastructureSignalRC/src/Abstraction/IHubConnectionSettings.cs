/*
 * Scheme and host that are combined with a port to build the hub URL.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface IHubConnectionSettings
    {
        string Scheme { get; }

        string Host { get; }
    }
}
