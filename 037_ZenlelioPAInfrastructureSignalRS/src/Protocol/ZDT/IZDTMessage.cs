namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.ZDT;

/// <summary>
/// Represents an outgoing ZDT message
/// </summary>
public interface IZDTMessage
{
    /// <summary>
    /// Serializes this message for transfer
    /// </summary>
    /// <returns>Serialized message</returns>
    byte[] Serialize();

    /// <summary>
    /// Serializes this message and converts it into an UTF-8 string for transfer
    /// </summary>
    /// <returns>Serialized UTF-8 string message</returns>
    string SerializeToString();
}
