/*
 * Translates proxy modes both ways between the settings enum ServerProxyType and the configuration
 * enum ProxyType. Each Convert overload undoes the other, so converting NOPROXY, SYSTEMPROXY or
 * PROXY there and back returns the same value.
 */
using System;
using Zenlelio.PA.App.UI.ViewModels.Features.Settings;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using Zenlelio.PA.Toolkit.Common.Data;

namespace Zenlelio.PA.App.UI.ViewModels.Converters
{
    public class ServerProxyTypeConverter : IValueConverter<ServerProxyType, ProxyType>
    {
        public ServerProxyType Convert(ProxyType source)
        {
            switch (source)
            {
                case ProxyType.NOPROXY:
                    return ServerProxyType.None;
                case ProxyType.SYSTEMPROXY:
                    return ServerProxyType.System;
                // PROXY pairs with Custom, while SYSTEMPROXY takes System.
                case ProxyType.PROXY:
                    return ServerProxyType.Custom;
                default:
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }

        public ProxyType Convert(ServerProxyType source)
        {
            switch (source)
            {
                case ServerProxyType.None:
                    return ProxyType.NOPROXY;
                case ServerProxyType.System:
                    return ProxyType.SYSTEMPROXY;
                case ServerProxyType.Custom:
                    return ProxyType.PROXY;
                default:
                    // Values outside the three handled members throw ArgumentOutOfRangeException,
                    // with the offending value attached.
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }
    }
}
