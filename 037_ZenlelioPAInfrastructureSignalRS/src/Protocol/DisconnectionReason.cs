/*
 * Reasons attached to a disconnection status. NOT_SET is the Status constructors' default.
 */
namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol
{
    public enum DisconnectionReason
    {
        WRONG_PROXY,
        UNKNONWN_SELF_SERVICE,
        UNKNOWN_ZENLELIO_SUPPORT,
        NOT_SET,
        OFFLINE
    }
}
