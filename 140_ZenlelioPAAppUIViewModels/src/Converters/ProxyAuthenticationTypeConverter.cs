/*
 * Translates proxy authentication modes both ways between the settings enum
 * ProxyAuthenticationType and the configuration enum ProxyAuthType. The two Convert overloads undo
 * each other over their three handled values, so a value read from configuration and written back
 * comes out unchanged.
 */
using System;
using Zenlelio.PA.App.UI.ViewModels.Features.Settings;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using Zenlelio.PA.Toolkit.Common.Data;

namespace Zenlelio.PA.App.UI.ViewModels.Converters
{
    public class ProxyAuthenticationTypeConverter : IValueConverter<ProxyAuthenticationType, ProxyAuthType>
    {
        /// <summary>
        /// Pairs values by meaning, not by declaration order: BASIC becomes Custom and NTLM becomes
        /// System, although System is declared before Custom.
        /// </summary>
        public ProxyAuthenticationType Convert(ProxyAuthType source)
        {
            switch (source)
            {
                case ProxyAuthType.NOAUTH:
                    return ProxyAuthenticationType.None;
                case ProxyAuthType.BASIC:
                    return ProxyAuthenticationType.Custom;
                case ProxyAuthType.NTLM:
                    return ProxyAuthenticationType.System;
                default:
                    // Any other value, such as an integer cast to the enum, throws instead of
                    // falling back to a default.
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }

        public ProxyAuthType Convert(ProxyAuthenticationType source)
        {
            switch (source)
            {
                case ProxyAuthenticationType.None:
                    return ProxyAuthType.NOAUTH;
                case ProxyAuthenticationType.Custom:
                    return ProxyAuthType.BASIC;
                case ProxyAuthenticationType.System:
                    return ProxyAuthType.NTLM;
                default:
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }
    }
}
