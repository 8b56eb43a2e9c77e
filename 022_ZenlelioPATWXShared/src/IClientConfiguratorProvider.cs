/*
 * Supplies a ClientConfigurator from the communications client library.
 */
using com.quararex.communications.client;

namespace Zenlelio.PA.TWX.Shared
{
    public interface IClientConfiguratorProvider
    {
        ClientConfigurator getClientConfigurator();
    }
}
