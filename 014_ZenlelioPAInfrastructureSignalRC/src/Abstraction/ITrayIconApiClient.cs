/*
 * Hub client for the tray icon side. On top of the base invoke operations, it sends proxy
 * settings, proxy credentials, session responses, customer information and legal permissions. It
 * also requests proxy settings and customer information back. Its Events property holds a
 * replaceable AgentEvents object.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;

namespace Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction
{
    public interface ITrayIconApiClient : IApiClient, IDisposable
    {
        TrayIconApiClient.AgentEvents Events { get; set; }

        Task<ProxySettings> RequestProxySettingsAsync();

        Task<bool> SendAsync(ProxySettings settings);

        Task<bool> SendAsync(Response response);

        Task<bool> SendProxyCredentialsAsync(string user, string password);

        Task<bool> SendAsync(CustomerInformation information);

        Task<bool> SendAsync(LegalPermissions permissions);

        Task<CustomerInformation> GetCustomerInformationAsync();
    }
}
