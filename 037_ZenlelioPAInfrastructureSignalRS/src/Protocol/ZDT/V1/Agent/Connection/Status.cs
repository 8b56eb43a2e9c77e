using Zenlelio.PA.TWX.Shared.Domain.Configuration;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.ZDT.V1.Agent.Connection;

/// <summary>
/// This class is part of the Developer Toolkit Client Message Protocol Version 1, and will be deprecated.
/// </summary>
public class Status : AbstractZDTMessage
{
    private PlatformConnectionState _state;
    private DisconnectionReason _reason;
    /// <summary>
    /// Reason defaults to NOT_SET when no disconnection applies.
    /// </summary>
    public Status(PlatformConnectionState status, DisconnectionReason reason = DisconnectionReason.NOT_SET)
    {
        _state = status;
        _reason = reason;
    }
    /// <summary>
    /// A parameterless constructor lets JSON deserialization create the object before setting
    /// properties.
    /// </summary>
    public Status() {

    }

    public PlatformConnectionState State { get => _state; set => _state = value; }
    public DisconnectionReason Reason { get => _reason; set => _reason = value; }

    public override string ToString()
    {
        // Example output: "state: Connected reason: NOT_SET", where the state shows the enum
        // member name.
        return $"state: {State} reason: {Reason}";
    }
}
