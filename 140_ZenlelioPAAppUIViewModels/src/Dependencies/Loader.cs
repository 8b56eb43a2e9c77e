/*
 * Runs a loadable view model's LoadAsync through one logging wrapper that keeps its Loaded flag up
 * to date and turns any exception into a false result.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Features.Settings;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;

namespace Zenlelio.PA.App.UI.ViewModels.Dependencies
{
    public class Loader : ILoader
    {
        private static readonly ILogger Log = LogManager.GetLogger("Loader");

        public async Task<bool> LoadAsync(ILoadable loadable)
        {
            if (loadable == null) throw new ArgumentNullException(nameof(loadable));

            Log.Debug("Loader is loading an instance of type {Type}", loadable.GetType());

            try
            {
                // firstTime stays true until a load has completed, so a view model can tell a
                // first load from later ones.
                await loadable.LoadAsync(!loadable.Loaded);
                // Set only after LoadAsync finishes without throwing. A failed load leaves it
                // false, so the next attempt again counts as a first time.
                loadable.Loaded = true;

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to load an entity of {Type}", loadable.GetType());
                return false;
            }
        }
    }
}
