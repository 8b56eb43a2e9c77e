/*
 * Base for outgoing tray icon messages. It serializes the derived object's public properties to
 * UTF-8 JSON, and SerializeToString returns that same JSON as text.
 */
using System.Text;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.Serializer;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon;

public class AbstractTrayIconMessage : ITrayIconMessage
{
    public byte[] Serialize()
    {
        return TrayIconAPISerializer.Serialize(this);
    }

    public string SerializeToString()
    {
        var serialize = Serialize();
        return Encoding.UTF8.GetString(serialize);
    }
}
