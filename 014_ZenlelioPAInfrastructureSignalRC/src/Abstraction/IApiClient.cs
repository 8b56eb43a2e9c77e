/*
 * Contract for a disposable client tied to one named hub: it reports whether it is connected,
 * attaches handlers to a hub proxy, and invokes hub methods.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface IApiClient: IDisposable
    {
        bool IsConnected { get; }

        string GetHubName();

        void Subscribe(IHubProxy hubProxy);

        Task<bool> InvokeAsync(string methodName, params object[] arguments);

        Task<object> InvokeWithResultAsync(string methodName, params object[] arguments);
    }
}
