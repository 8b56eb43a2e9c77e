/*
 * Chooses the legal notification state the app shows next, based on the activation and legal
 * acceptance flags read from the registry. Create returns a new state wired with the injected
 * services, or null when nothing is pending. CreateActivation builds the activation state
 * directly. The factory passes itself to the initial request state, so that state can reach the
 * factory again.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    using System;
    using NLog;
    using Shared.Injection;
    using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
    using Zenlelio.PA.App.UI.ViewModels.Features.Notification.States;
    using Zenlelio.PA.App.UI.ViewModels.Shared;
    using Shared.Navigation;
    using Zenlelio.PA.Shared.Resources.Properties;
    using Toolkit.Common.Registry;

    [RegisterAs(InjectionType.Singleton, typeof(ILegalPermissionRequestStateFactory))]
    public class LegalPermissionRequestStateFactory : ILegalPermissionRequestStateFactory
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(LegalPermissionRequestStateFactory));
        private readonly IAgentStateInjector _agentStateInjector;
        private readonly IUserInterfaceSettings _userInterfaceSettings;
        private readonly IWindowSpawner _windowSpawner;
        private readonly ILegalConfirmWindowService _legalConfirmWindowService;
        private readonly IServiceManager _serviceManager;
        private readonly ILegalPermissionManager _legalPermissionManager;
        private readonly IDialogService _dialogService;
        private readonly IRegistryManager _registryManager;

        /// <summary>
        /// The registrySession parameter is actually a registry manager. It is stored and passed on
        /// so that each state can open its own sessions.
        /// </summary>
        public LegalPermissionRequestStateFactory(
            [NotNull] IAgentStateInjector agentStateInjector, 
            [NotNull] IUserInterfaceSettings userInterfaceSettings, 
            [NotNull] IWindowSpawner windowSpawner, 
            [NotNull] ILegalConfirmWindowService legalConfirmWindowService, 
            [NotNull] IServiceManager serviceManager, 
            [NotNull] ILegalPermissionManager legalPermissionManager, 
            IDialogService dialogService, 
            [NotNull] IRegistryManager registrySession)
        {
            _agentStateInjector = agentStateInjector ?? throw new ArgumentNullException(nameof(agentStateInjector));
            _userInterfaceSettings = userInterfaceSettings ?? throw new ArgumentNullException(nameof(userInterfaceSettings));
            _windowSpawner = windowSpawner ?? throw new ArgumentNullException(nameof(windowSpawner));
            _legalConfirmWindowService = legalConfirmWindowService ?? throw new ArgumentNullException(nameof(legalConfirmWindowService));
            _serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
            _legalPermissionManager = legalPermissionManager ?? throw new ArgumentNullException(nameof(legalPermissionManager));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _registryManager = registrySession ?? throw new ArgumentNullException(nameof(registrySession));
        }

        /// <summary>
        /// The checks run in order and the first match wins, all within one registry session.
        /// </summary>
        public ILegalNotificationState Create()
        {
            using (var registrySession = this._registryManager.StartSession())
            {
                Log.Debug("Creating factory item with parameters Activated: {Activated}, V1: {V1}", registrySession.Activated, registrySession.IsLegalDocumentV2Accepted);
                // An inactive service always goes to activation first, whatever the legal flags
                // say.
                if (!registrySession.Activated)
                {
                    return new ServiceActivationState(this._serviceManager, _userInterfaceSettings, _registryManager);
                }

                // The full initial request comes up only when the V2 flag is false and the stored
                // version is still 0.
                if (registrySession.IsLegalDocumentV2Accepted == false && registrySession.LegalDocumentAcceptedVersion == 0)
                {
                    return new LegalPermissionInitialRequestState(this._agentStateInjector, this, this._windowSpawner, this._serviceManager, this._legalPermissionManager, this._dialogService);
                }

                // Otherwise, any stored version that differs from the current setting triggers the
                // service connection request. For example, if current is 3, this happens with
                // version 2 stored, or with V2 accepted while the version is still 0.
                if (registrySession.LegalDocumentAcceptedVersion != Settings.Default.currentLegalVersion)
                {
                    return new LegalPermissionServiceConnectionRequestState(_windowSpawner, _dialogService, _legalConfirmWindowService, _serviceManager, _legalPermissionManager, _registryManager);
                }

                // Null means the service is activated and the stored version equals the current
                // one, so no legal state is needed. Callers must handle this null.
                return null;
            }
        }

        /// <summary>
        /// Builds the same activation state as the first branch of Create, without reading the
        /// registry.
        /// </summary>
        public ServiceActivationState CreateActivation()
        {
            return new ServiceActivationState(this._serviceManager, _userInterfaceSettings, _registryManager);
        }
    }
}
