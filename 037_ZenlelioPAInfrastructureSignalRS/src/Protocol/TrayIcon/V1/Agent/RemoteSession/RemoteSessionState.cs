/*
 * Outcomes a remote session request can end with, sent back in Response.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.RemoteSession;
public enum RemoteSessionState
{
    ACCEPTED,
    DECLINED,
    TIMEOUT
}
