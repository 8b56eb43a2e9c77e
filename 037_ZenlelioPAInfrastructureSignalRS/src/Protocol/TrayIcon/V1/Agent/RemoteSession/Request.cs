/*
 * Tray icon message asking for a remote session. It carries a URL, an identifier, the requester
 * and a timeout. The parameterless constructor lets the JSON deserializer create an instance and
 * then set each property.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession;
public class Request : AbstractTrayIconMessage
{
    private string _url;
    private string _uuid;
    private string _requester;
    private long _timeout;

    public Request(string url, string uuid, string requester, long timeout)
    {
        _url = url;
        _uuid = uuid;
        _requester = requester;
        _timeout = timeout;
    }
    public Request() { }

    public string Url { get => _url; set => _url = value; }
    public string Uuid { get => _uuid; set => _uuid = value; }
    public string Requester { get => _requester; set => _requester = value; }
    public long Timeout { get => _timeout; set => _timeout = value; }
}
