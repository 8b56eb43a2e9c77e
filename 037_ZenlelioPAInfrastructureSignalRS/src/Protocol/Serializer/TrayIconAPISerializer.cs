/*
 * Converts tray icon messages to UTF-8 JSON bytes and back. For incoming bytes, the target class
 * comes from a slash-separated message path, matched case-insensitively against namespaces under
 * Protocol.TrayIcon in this assembly.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.Serializer;
public class TrayIconAPISerializer
{
    public static byte[] Serialize(object o)
    {
        return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o));
    }

    public static object Deserialize(byte[] data, string msgType)
    {
        var typeName = msgType;
        // On Windows, "v1/agent/connection/status" gives the directory "v1\agent\connection",
        // which becomes "v1.agent.connection" and, once prefixed, matches namespace
        // ...TrayIcon.V1.Agent.Connection. The file part "status" then matches class Status.
        var nameSpace = Path.GetDirectoryName(typeName).Replace("\\", ".");
        nameSpace = nameSpace.Insert(0, "Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.");
        var className = Path.GetFileName(typeName);

        Type target = null;
        foreach (var type in Assembly.GetExecutingAssembly().GetTypes())
        {
            if (type.Namespace.Equals(nameSpace, System.StringComparison.InvariantCultureIgnoreCase)
                && type.Name.Equals(className, System.StringComparison.InvariantCultureIgnoreCase))
            {
                target = type;
                break;
            }
        }
        // A path with no matching type raises KeyNotFoundException instead of returning null.
        if (target == null)
        {
            throw new KeyNotFoundException("path: '" + msgType + "' not supported by this TrayIcon");
        }
        return Deserialize(data, target);
    }
    private static object Deserialize(byte[] data, Type target)
    {
        using (var stream = new MemoryStream(data))
        using (var tr = new StreamReader(stream, Encoding.UTF8))
        {
            var serializer = JsonSerializer.Create();
            return serializer.Deserialize(tr, target);
        }
    }
}
