/*
 * Reads and writes the activation and legal consent flags kept in the registry, and starts or
 * stops the agent service. Each property opens and disposes its own registry session, so every
 * read reflects the registry at that moment. Activate and ShutdownAndDeactivateService act on the
 * service through the agent controller first and change the stored Activated flag only after that
 * succeeds. On failure they show an error dialog and return false.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    using NLog;
    using Zenlelio.PA.App.UI.ViewModels.Shared;
    using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
    using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;
    using Zenlelio.PA.Shared.Resources.Properties;
    using Zenlelio.PA.Toolkit.Common.Registry;

    [RegisterAs(InjectionType.Singleton, typeof(IServiceManager))]
    public class ServiceManager :
        IServiceManager
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(ServiceManager));
        private readonly IRegistryManager _registryManager;
        private readonly IAgentController _agentController;
        private readonly IDialogService _dialogService;

        public ServiceManager(IRegistryManager registryManager, IAgentController agentController, IDialogService dialogService)
        {
            this._registryManager = registryManager;
            this._agentController = agentController;
            this._dialogService = dialogService;
        }

        /// <inheritdoc />
        public bool IsActivationConsentRequired
        {
            get
            {
                using (var session = _registryManager.StartSession())
                {
                    // Consent counts as required whenever the registry's LegalPermissionConnection
                    // flag is false.
                    return !session.LegalPermissionConnection;
                }
            }
        }

        /// <inheritdoc />
        public bool IsActivated
        {
            get
            {
                using (var session = _registryManager.StartSession())
                {
                    return session.Activated;
                }
            }
        }

        /// <inheritdoc />
        public bool IsTermsAndConditionsChanged
        {
            get
            {
                using (var session = _registryManager.StartSession())
                {
                    // Any difference from currentLegalVersion in the application settings counts
                    // as changed, not only an older accepted version.
                    return session.LegalDocumentAcceptedVersion != Settings.Default.currentLegalVersion;
                }
            }
        }

        /// <inheritdoc />
        public void Cancel(bool doNotShowAgain)
        {
            Log.Debug("Cancel has been executed with {DoNotShowAgain}.", doNotShowAgain);

            // Records the service as not activated and stores the do-not-show choice, without
            // calling the agent controller.
            using (var session = this._registryManager.StartSession())
            {
                session.Activated = false;
                session.ActivatedDoNotShowAgain = doNotShowAgain;
                session.Save();
            }
        }

        /// <inheritdoc />
        public bool Activate()
        {
            // An already running agent returns false and leaves the registry untouched, so false
            // alone does not mean the start failed.
            if (this._agentController.IsRunning())
            {
                Log.Debug("The agent is already running.");
                return false;
            }
            if (!this._agentController.Start())
            {
                // The dialog call is not awaited, so false is returned without waiting for it.
                this._dialogService.DisplayErrorAsync("The service failed to start. Check logs for details.");
                return false;
            }

            using (var session = this._registryManager.StartSession())
            {
                session.Activated = true;
                session.Save();
                return true;
            }
        }

        /// <inheritdoc />
        public bool ShutdownAndDeactivateService()
        {
            Log.Info("Shutting down of service initiated.");
            // The registry changes only when the shutdown succeeds, and then both flags are
            // cleared, so the do-not-show choice is reset as well.
            if (_agentController.ShutdownAndSetServiceToManual())
            {
                using (var session = this._registryManager.StartSession())
                {
                    session.Activated = false;
                    session.ActivatedDoNotShowAgain = false;
                    session.Save();
                    return true;
                }
            }
            else
            {
                _dialogService.DisplayErrorAsync("Failed to shut down the service. Check logs for details.");
                return false;
            }
        }
    }
}
