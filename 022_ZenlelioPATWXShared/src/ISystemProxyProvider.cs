/*
 * Returns the system proxy Uri to use for a given connection target.
 */
using System;

namespace Zenlelio.PA.TWX.Shared
{
    public interface ISystemProxyProvider
    {
        Uri GetSystemProxy(Uri connectUri);
    }
}
