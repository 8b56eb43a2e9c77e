using System;

namespace Zenlelio.Micro.Authentication.SanctionScreening
{
    /// <summary>
    /// Configuration options for sanctions screening functionality.
    /// </summary>
    public class SanctionsScreeningOptions
    {
        /// <summary>
        /// Gets or sets the environment for screening (prod, stage, dev).
        /// Defaults to prod for production environment.
        /// </summary>
        public string Environment { get; set; } = "prod";

        /// <summary>
        /// Gets or sets whether to use China-specific endpoints.
        /// When true, uses the China-specific screening endpoints.
        /// </summary>
        public bool UseChinaRegion { get; set; }

        /// <summary>
        /// Gets or sets the maximum time to wait for screening completion in seconds.
        /// Defaults to 60 seconds.
        /// </summary>
        public int MaxWaitTimeSeconds { get; set; } = 60;       
    }
}
