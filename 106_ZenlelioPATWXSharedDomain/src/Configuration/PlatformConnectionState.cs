/*
 * Two-state connection flag with fixed numbers: DISCONNECTED is 0 and CONNECTED is 1.
 */
namespace Zenlelio.PA.TWX.Shared.Domain.Configuration
{
    public enum PlatformConnectionState
    {
        CONNECTED = 1,
        DISCONNECTED = 0
    }
}
