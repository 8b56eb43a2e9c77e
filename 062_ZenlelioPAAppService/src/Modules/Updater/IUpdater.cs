namespace Zenlelio.PA.App.Service.Modules.Updater
{
    /// <summary>
    /// Defines the contract for a updater.
    /// </summary>
    public interface IUpdater
    {
        /// <summary>
        /// Updates the application software.
        /// </summary>
        void Update();
    }
}
