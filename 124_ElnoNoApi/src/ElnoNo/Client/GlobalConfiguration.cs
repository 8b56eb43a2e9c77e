namespace ElnoNo.Client
{
    /// <summary>
    /// Provides a compile-time extension point for globally configuring
    /// API Clients.
    /// </summary>
    public partial class GlobalConfiguration : Configuration
    {
        private static readonly object GlobalConfigSync = new { };
        private static IReadableConfiguration _globalConfiguration;

        /// <summary>
        /// Gets or sets the default Configuration.
        /// </summary>
        public static IReadableConfiguration Instance
        {
            get
            {
                lock (GlobalConfigSync)
                {
                    if (_globalConfiguration == null)
                        _globalConfiguration = new GlobalConfiguration();
                    return _globalConfiguration;
                }
            }
            set
            {
                lock (GlobalConfigSync)
                {
                    _globalConfiguration = value;
                }
            }
        }
    }
}
