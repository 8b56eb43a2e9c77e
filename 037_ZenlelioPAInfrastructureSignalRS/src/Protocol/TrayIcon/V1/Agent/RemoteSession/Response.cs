/*
 * Reply to a remote session Request, holding a Uuid and the RemoteSessionState outcome. With no
 * parameterless constructor, Json.NET builds it through the constructor.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession;
public class Response : AbstractTrayIconMessage
{
    private string _uuid;
    private RemoteSessionState _status;

    public Response(string uuid, RemoteSessionState status)
    {
        _uuid = uuid;
        _status = status;
    }

    public string Uuid { get => _uuid; set => _uuid = value; }
    public RemoteSessionState Status { get => _status; set => _status = value; }
}
