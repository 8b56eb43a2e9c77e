namespace Zenlelio.PA.App.Service.Modules.Updater
{
    /// <summary>
    /// Defines the updatermtypes.
    /// </summary>
    public enum UpdaterTypes
    {
        /// <summary>
        /// Updates the configuration (over the air).
        /// </summary>
        OTAC_UPDATER,

        /// <summary>
        /// Updates the application software.
        /// </summary>
        AGENT_SOFTWARE_UPDATER
    }
}
