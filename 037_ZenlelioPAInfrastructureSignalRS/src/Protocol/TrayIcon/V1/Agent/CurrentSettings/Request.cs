/*
 * Tray icon message carrying ProxySettings. Incoming data with path
 * v1/agent/currentsettings/request is deserialized into this class.
 */
using Zenlelio.PA.TWX.Shared.Domain.Configuration;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.CurrentSettings;
public class Request : AbstractTrayIconMessage
{
    private ProxySettings _ProxySettings;

    public Request(ProxySettings ProxySettings)
    {
        _ProxySettings = ProxySettings;
    }

    public ProxySettings ProxySettings { get => _ProxySettings; set => _ProxySettings = value; }
}
