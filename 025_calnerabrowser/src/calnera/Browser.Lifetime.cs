using calnera.browser.runtime;

namespace calnera
{
    public static partial class Browser
    {
        /// <summary>True once the program has begun to shut down (its lifetime's stopping token is cancelled).</summary>
        public static bool IsShuttingDown => GetApplicationService<IApplicationLifetime>()?.ApplicationStopping.IsCancellationRequested ?? false;
    }
}
