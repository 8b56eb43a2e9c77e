/*
 * Proxy modes: no proxy, an explicit proxy, or the system proxy, which is the default that
 * ProxySettings builds.
 */
using System.ComponentModel;

namespace Zenlelio.PA.TWX.Shared.Domain.Configuration
{
    public enum ProxyType
    {
        [Description("NOPROXY")] NOPROXY,
        [Description("PROXY")] PROXY,
        [Description("SYSTEMPROXY")] SYSTEMPROXY
    }
}
