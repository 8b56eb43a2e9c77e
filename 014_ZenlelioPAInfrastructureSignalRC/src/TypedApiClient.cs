namespace Zenlelio.PA.Infrastructure.SignalR.Client
{
    using Microsoft.AspNet.SignalR.Client;
    using NLog;
    using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Base class for hub clients. It turns proxy invocation failures into a false result and gives
    /// disposal a single entry point.
    /// </summary>
    public abstract class TypedApiClient : IApiClient
    {
        private static readonly ILogger Log = LogManager.GetLogger("TypedApiClient");
        protected readonly IHubProxy Proxy;
        private bool _disposed;

        /// <inheritdoc />
        public abstract bool IsConnected { get; }

        /// <inheritdoc />
        public abstract string GetHubName();

        /// <inheritdoc />
        public abstract void Subscribe(IHubProxy hubProxy);

        protected TypedApiClient(IHubProxy proxy)
        {
            Proxy = proxy;
        }

        /// <summary>
        /// This function allows to invoke signalR methods in a safe way. Forwards internal signalR exception.
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public async Task<bool> InvokeAsync(string methodName, params object[] arguments)
        {
            try
            {
                Log.Debug("Invoking method {Method} on the proxy.", methodName);
                await Proxy.Invoke(methodName, arguments).ConfigureAwait(false);
                return true;
            }
            /*
             * SignalR client takes approximately 30 seconds to fail while InvokeAsync when Agent is closed.
             * It doesn't seems to affect VPN, but during Nat-Transitions and Proxies. All of them, without Agent closed, considered in a unlimited time resource.
             * This catch branch forces a exception when SignalR private resources fail in a connection timeout (DNS, answers lookup, etc)
             */
            catch (InvalidOperationException ex) when (ex.Message.Equals("Could not get a client to connect to Platform"))
            {
                throw new TimeoutException(ex.Message, ex);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occured while invoking the method {Method} on the proxy.", methodName);
                return false;
            }
        }

        /// <summary>
        /// On failure this returns the boxed value false, not null, so callers cannot tell that
        /// apart from a real false result.
        /// </summary>
        public async Task<object> InvokeWithResultAsync(string methodName, params object[] arguments)
        {
            try
            {
                return await Proxy.Invoke<object>(methodName, arguments).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occured while invoking the method {Method} on the proxy.", methodName);
                return false;
            }
        }

        protected virtual void Dispose(bool dispose)
        {
        }

        public void Dispose()
        {
            // Makes repeated Dispose calls no-ops, so derived Dispose(bool) runs at most once
            // through this path.
            if (_disposed)
                return;

            GC.SuppressFinalize(this);
            Dispose(true);
            _disposed = true;
        }

        ~TypedApiClient()
        {
            // The finalizer calls Dispose(false) without the _disposed guard. It only runs if
            // Dispose was never called, because Dispose suppresses finalization.
            Dispose(false);
        }
    }
}
