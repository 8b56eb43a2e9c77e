/*
 * Top-level update entry point: when the registry allows automatic updates, it runs the OTAC
 * updater and then the agent software updater, each freshly created by the factory.
 */
using Microsoft.AspNet.SignalR;
using NLog;
using Zenlelio.PA.Toolkit.Common.Registry;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    public class Updater : IUpdater
    {
        private static readonly ILogger Log = LogManager.GetLogger("Updater");
        private readonly IUpdaterFactory _updaterFactory;

        public Updater(IUpdaterFactory updaterFactory)
        {
            _updaterFactory = updaterFactory;
        }

        public void Update()
        {
            if(IsAutomaticSoftwareUpdateAllowed())
            {
                Log.Info("Updates have been triggered.");
                // A successful OTAC install ends the process in OTACUpdater.agentRestart, so the
                // software update then waits for the next call.
                _updaterFactory.Create(UpdaterTypes.OTAC_UPDATER).Update();
                _updaterFactory.Create(UpdaterTypes.AGENT_SOFTWARE_UPDATER).Update();
            }
            else
            {
                Log.Info("Automatic software updates are not allowed.");
            }
        }

        private bool IsAutomaticSoftwareUpdateAllowed()
        {
            // A registry session is resolved and disposed on every call, so the setting is read
            // fresh each time.
            using(var registrySession = GlobalHost.DependencyResolver.Resolve<IRegistrySession>())
            {
                return registrySession.IsAutomaticSoftwareUpdateAllowed;
            }
        }
    }
}
