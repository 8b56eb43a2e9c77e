/*
 * Proxy authentication modes; each Description equals its member name, and ProxySettings writes
 * the member name as a string.
 */
using System.ComponentModel;

namespace Zenlelio.PA.TWX.Shared.Domain.Configuration
{
    public enum ProxyAuthType
    {
        [Description("NOAUTH")] NOAUTH,
        [Description("BASIC")] BASIC,
        [Description("NTLM")] NTLM
    }
}
