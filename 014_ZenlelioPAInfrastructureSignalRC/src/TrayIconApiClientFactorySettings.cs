namespace Zenlelio.PA.Infrastructure.SignalR.Client
{
    using System;

    /// <summary>
    /// Options for TrayIconApiClientFactory. Of these, only ThrowOnCreateError is read by the
    /// factory.
    /// </summary>
    public class TrayIconApiClientFactorySettings
    {
        /// <summary>
        ///     Gets or sets the retry delay.
        /// </summary>
        /// <value>The retry delay.</value>
        public TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Gets or sets a value indicating whether [infinite retry creation].
        /// </summary>
        /// <value><c>true</c> if [infinite retry creation]; otherwise, <c>false</c>.</value>
        public bool InfiniteRetryCreation { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [throw on create error].
        /// </summary>
        /// <value><c>true</c> if [throw on create error]; otherwise, <c>false</c>.</value>
        public bool ThrowOnCreateError { get; set; }
    }
}
