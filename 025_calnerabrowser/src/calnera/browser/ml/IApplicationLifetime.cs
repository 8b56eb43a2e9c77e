using System;
using System.Threading;

namespace calnera.browser.runtime
{
    /// <summary>
    /// The program's run as a service: <see cref="ApplicationStopping"/> is cancelled when the
    /// program shuts down, so a service (the cloud sign-in) can save its state then.
    /// </summary>
    public interface IApplicationLifetime
    {
        CancellationToken ApplicationStopping { get; }
    }

    internal sealed class ApplicationLifetime : IApplicationLifetime
    {
        private readonly CancellationTokenSource m_stopping = new CancellationTokenSource();

        public ApplicationLifetime()
        {
            Browser.Shutdown += OnShutdown;
        }

        public CancellationToken ApplicationStopping => m_stopping.Token;

        private void OnShutdown(object sender, EventArgs e)
        {
            Browser.Shutdown -= OnShutdown;
            m_stopping.Cancel();
        }
    }
}
