using Zenlelio.PA.Toolkit.Common.Registry;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol;

/// <summary>
/// Takes the port from the <see cref="RegistrySession"/> for reading and writing.
/// </summary>
public static class SharedPortSource
{
    /// <summary>
    /// Each call opens its own registry session, so values saved elsewhere are picked up without
    /// caching.
    /// </summary>
    public static int GetPort()
    {
        using var registrySession = new RegistrySession();
        return registrySession.CurrentUdpPort;
    }

    public static void SetPort(int port)
    {
        using var registrySession = new RegistrySession();
        registrySession.CurrentUdpPort = port;
        // Without Save the new port is not stored.
        registrySession.Save();
    }
}
