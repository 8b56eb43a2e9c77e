namespace Zenlelio.PA.App.Service.Modules.Updater
{
    /// <summary>
    /// Defines the contract of the updater factory.
    /// </summary>
    public interface IUpdaterFactory
    {
        /// <summary>
        /// Creates a new updater based on the given updater type.
        /// </summary>
        IUpdater Create(UpdaterTypes updaterType);
    }
}
