/*
 * Creates a tray icon API client through an asynchronous call.
 */
using System.Threading.Tasks;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface ITrayIconApiClientFactory
    {
        Task<ITrayIconApiClient> CreateAsync();
    }
}
