using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol;

/// <summary>
/// The envelope the hubs send to their clients: the message type's description text and the
/// serialized payload bytes (see TrayIconAPISerializer).
/// </summary>
public class MessageBase
{
    public MessageBase()
    {
    }

    public MessageBase(string messageType, byte[] payload)
    {
        MessageType = messageType;
        Payload = payload;
    }

    public string MessageType { get; set; }

    public byte[] Payload { get; set; }

    /// <summary>Equal when both type and payload bytes are equal.</summary>
    public static IEqualityComparer<MessageBase> MessageBaseComparer { get; } = new Comparer();

    private sealed class Comparer : IEqualityComparer<MessageBase>
    {
        public bool Equals(MessageBase x, MessageBase y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            if (x.MessageType != y.MessageType) return false;
            if (x.Payload == null || y.Payload == null) return x.Payload == y.Payload;
            return x.Payload.SequenceEqual(y.Payload);
        }

        public int GetHashCode(MessageBase obj)
        {
            var hash = obj.MessageType?.GetHashCode() ?? 0;
            if (obj.Payload != null)
                foreach (var b in obj.Payload.Take(32)) hash = hash * 31 + b;
            return hash;
        }
    }
}
