using System;
using System.Net;
using Zenlelio.PA.TWX.Shared;

namespace Zenlelio.PA.TWX.Shared
{
    public class SystemProxyProvider : ISystemProxyProvider
    {
        public Uri GetSystemProxy(Uri connectUri)
        {
            // Only the host is kept, so the proxy is looked up for https on the default port
            // whatever the scheme, port or path of connectUri.
            return WebRequest.GetSystemWebProxy().GetProxy(new Uri("https://"+connectUri.Host));
        }
    }
}
