/*
 * Produces the sequence of agent connection states that the pipeline turns into tray
 * notifications. Start runs a background loop that first forwards injected states and announces
 * offline. On each pass it checks consent with the service manager and may emit activation or
 * consent request states. It then connects to the agent through the API client factory, maps each
 * received status to a state and relays remote session requests while the client stays connected.
 * Finally it emits an offline state before the next pass. CreateStateFromAgent does the
 * status-to-state mapping, and all states leave through one Subject, on whatever thread produced
 * them.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Features.Legal;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification.States;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol.TrayIcon.V1.Agent.Connection;
using Zenlelio.PA.Toolkit.Common.Registry;
using Zenlelio.PA.Toolkit.Common.Utility;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using ConnectionException = Zenlelio.PA.Infrastructure.SignalR.Client.Core.ConnectionException;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    [RegisterAs(InjectionType.Singleton, typeof(IAgentStateProvider))]
    public class AgentStateProvider :
        IAgentStateProvider
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(AgentStateProvider));
        private readonly IAgentStateInjector _agentStateInjector;
        private readonly IPlatformObserver _platformObserver;
        private readonly ILegalPermissionRequestStateFactory _legalPermissionRequestStateFactory;
        private readonly IRegistryManager _registryManager;
        private readonly IDeveloperController _developerController;
        private readonly IAgentController _agentController;
        private readonly IBrowserService _browserService;
        private readonly ITrayIconApiClientFactory _clientFactory;
        private readonly IServiceManager _serviceManager;
        private readonly IUserInterfaceSettings _userInterfaceSettings;
        private readonly ILegalPermissionManager _legalPermissionManager;
        private readonly IWindowSpawner _windowSpawner;
        private readonly IDialogService _dialogService;
        private readonly IStreamPathLoader _streamPathLoader;
        /// <summary>
        /// A plain Subject keeps no history, so subscribers see only the states emitted after they
        /// subscribe.
        /// </summary>
        private ISubject<IAgentConnectionState> _whenStateChanged = new System.Reactive.Subjects.Subject<IAgentConnectionState>();

        public AgentStateProvider(IAgentStateInjector agentStateInjector, IPlatformObserver platformObserver,
            ILegalPermissionRequestStateFactory legalPermissionRequestStateFactory,
            IRegistryManager registryManager,
            IServiceManager serviceManager,
            IDeveloperController developerController, IAgentController agentController,
            IBrowserService browserService, ITrayIconApiClientFactory clientFactory, IUserInterfaceSettings userInterfaceSettings,
            ILegalPermissionManager legalPermissionManager, IWindowSpawner windowSpawner, IDialogService dialogService, IStreamPathLoader streamPathLoader)
        {
            _agentStateInjector = agentStateInjector ?? throw new ArgumentNullException(nameof(agentStateInjector));
            _platformObserver = platformObserver ?? throw new ArgumentNullException(nameof(platformObserver));
            _legalPermissionRequestStateFactory = legalPermissionRequestStateFactory ??
                                                  throw new ArgumentNullException(nameof(legalPermissionRequestStateFactory));
            _registryManager = registryManager ?? throw new ArgumentNullException(nameof(registryManager));
            _developerController = developerController ?? throw new ArgumentNullException(nameof(developerController));
            _agentController = agentController ?? throw new ArgumentNullException(nameof(agentController));
            _browserService = browserService ?? throw new ArgumentNullException(nameof(browserService));
            _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
            _serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
            _userInterfaceSettings = userInterfaceSettings ?? throw new ArgumentNullException(nameof(userInterfaceSettings));
            _legalPermissionManager = legalPermissionManager ?? throw new ArgumentNullException(nameof(legalPermissionManager));
            _windowSpawner = windowSpawner ?? throw new ArgumentNullException(nameof(windowSpawner));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _streamPathLoader = streamPathLoader ?? throw new ArgumentNullException(nameof(streamPathLoader));
        }

        /// <inheritdoc />
        public IObservable<IAgentConnectionState> WhenStateChanged => _whenStateChanged;

        /// <inheritdoc />
        public void Start(CancellationToken cancellationToken)
        {
            // Start returns at once and the loop runs on the thread pool. The token given to
            // Task.Run only stops the task if it is already cancelled before the task begins;
            // inside the task it is checked at the end of each pass and by the delays.
            Task.Run(async () =>
            {
                // The injection of account login and logout.
                _agentStateInjector.WhenInjected.Subscribe(d => _whenStateChanged.OnNext(d));

                // Since the platform is no longer connected
                _platformObserver.NotifyConnected(false);

                // When the tray is starting it is directly required to show that we are not connected.
                _whenStateChanged.OnNext(new OfflineState());

                // Any exception other than ConnectionException ends the loop for good and is only
                // logged below. This includes the TaskCanceledException that Task.Delay throws
                // once the token is cancelled.
                try
                {
                    do
                    {
                        Log.Trace("Evaluating current connection state ...");

                        // Execute service checks.
                        var needsConsentNow = _serviceManager.IsActivationConsentRequired || _serviceManager.IsTermsAndConditionsChanged;

                        Log.Info($"Consent needed '{needsConsentNow}'.");
                        // True when consent is needed and the SkipActivation developer switch is
                        // off; with the switch on, no consent states are emitted and the pass goes
                        // straight to connecting. Because this runs on every pass, consent states
                        // can be emitted again after each lost connection.
                        var skipActivation = needsConsentNow && !_developerController.GetSwitch(DeveloperSwitch.SkipActivation);
                        if (skipActivation)
                        {
                            // If the service is already activated, consent is missing after an
                            // update, so only the changed-terms request is emitted. Otherwise the
                            // activation state and then the initial consent request are emitted,
                            // in that order.
                            if (_agentController.IsServiceActivated())
                            {
                                Log.Info("Agent running, consent missing. Upgrade case - show 'Terms have changed'.");
                                // A new LegalConfirmWindowService is built on each such pass; it
                                // is passed alongside the injected _dialogService, not in place of
                                // it.
                                var dialogService = new LegalConfirmWindowService(_streamPathLoader, _windowSpawner);
                                _whenStateChanged.OnNext(new LegalPermissionServiceConnectionRequestState(_windowSpawner, _dialogService, 
                                    dialogService, _serviceManager,
                                    _legalPermissionManager, _registryManager));
                            }
                            else
                            {
                                Log.Info("Needs to be activated + consent.");
                                _whenStateChanged.OnNext(new ServiceActivationState(_serviceManager, _userInterfaceSettings, _registryManager));
                                // This will cause the pipeline to display the consent window.
                                _whenStateChanged.OnNext(new LegalPermissionInitialRequestState(_agentStateInjector,
                                    _legalPermissionRequestStateFactory, _windowSpawner, 
                                    _serviceManager, _legalPermissionManager,
                                    _dialogService));
                            }
                        }

                        Log.Info("Listening for changes from backend services.");
                        // Everything added here, the client and both event subscriptions, is
                        // disposed when the block exits, whether through a lost connection or a
                        // ConnectionException, so each pass starts with a new client.
                        using (var compositeDisposable = new CompositeDisposable())
                        {
                            // A fixed 5000 ms, used both for retrying client creation and for
                            // polling the connection; it is not read from
                            // AgentConnectionPipelineSettings.
                            var interval = 5000;
                            ITrayIconApiClient apiClient = null;
                            try
                            {
                                // Retries until the factory returns a client, waiting one interval
                                // after each null result. If CreateAsync throws a
                                // ConnectionException, the catch below treats it as a lost
                                // connection and the next pass retries.
                                while (apiClient == null)
                                {
                                    apiClient = await _clientFactory.CreateAsync();
                                    if (apiClient == null)
                                    {
                                        Log.Info($"Could not create client. Waiting '{interval}'ms before retrying.");
                                        await Task.Delay(interval, cancellationToken);
                                    }
                                }

                                compositeDisposable.Add(apiClient);
                                compositeDisposable.Add(apiClient.Events.WhenStatusReceived
                                    .Subscribe(status =>
                                    {
                                        var newState = CreateStateFromAgent(status);
                                        // Only a state whose Icon is Normal sets the platform
                                        // connected flag. Other states leave the flag unchanged;
                                        // it is set back to false only at startup and after the
                                        // connection ends.
                                        if (newState.Icon == TrayIconState.Normal)
                                        {
                                            _platformObserver.NotifyConnected(true);
                                        }

                                        _whenStateChanged.OnNext(newState);
                                    }));
                                compositeDisposable.Add(apiClient.Events.WhenRemoteSessionRequested.Subscribe(request =>
                                    {
                                        // Remote session requests travel down the same state
                                        // stream, as a view model holding the request, the client
                                        // factory and the browser service.
                                        _whenStateChanged.OnNext(new TeamViewerSessionRequestViewModel(request, _clientFactory, _browserService));
                                    }));

                                // Status events arrive through the subscriptions while this loop
                                // only polls IsConnected once per interval. Once it reads false,
                                // the block is left and the pass ends.
                                while (apiClient.IsConnected)
                                {
                                    // Thins the trace log. With 5000 ms polls landing on seconds
                                    // 0, 5, 10, 15, every other poll logs; polls landing on 3, 8,
                                    // 13 never log.
                                    if (DateTime.Now.Second % 10 == 0)
                                    {
                                        Log.Trace("API client is still running. Continuing to listen.");
                                    }
                                    await Task.Delay(interval, cancellationToken);
                                }
                                apiClient = null;
                            }
                            catch (ConnectionException cex)
                            {
                                // Logged at debug level only; execution then falls through to the
                                // same offline handling as an ordinary disconnect.
                                Log.Debug(cex, "Connection to Agent not possible. Message: '" + cex.Message + "'");
                            }

                            Log.Warn("Client lost connection.");
                            _platformObserver.NotifyConnected(false);
                            // Unlike the offline state emitted at startup, this one sets
                            // AllowsSettings to true.
                            _whenStateChanged.OnNext(new OfflineState {AllowsSettings = true});
                        }
                    } while (!cancellationToken.IsCancellationRequested);
                }
                catch (Exception e)
                {
                    Log.Error(e, "An error occured while providing states.");
                }
            }, cancellationToken);
        }

        /// <summary>
        /// The icon is Normal when the platform state is CONNECTED and Error otherwise, but only
        /// the proxy state and the two unknown-support states receive it. OFFLINE always yields an
        /// OfflineState; NOT_SET yields ConnectionStableState when connected and OfflineState
        /// otherwise. Example: reason WRONG_PROXY with any state other than CONNECTED gives a
        /// WrongProxyState built with the Error icon.
        /// </summary>
        private IAgentConnectionState CreateStateFromAgent(Status status)
        {
            Log.Debug("The state transmitted a status - displaying {@Status}", status);

            var icon = status.State == PlatformConnectionState.CONNECTED
                ? TrayIconState.Normal
                : TrayIconState.Error;

            //Do not change order/values of IAgentConnectionState.icon without checking TrayIcon.cs
            switch (status.Reason)
            {
                case DisconnectionReason.WRONG_PROXY:
                    Log.Warn($"{status.Reason} state received.");
                    return new WrongProxyState(icon);
                case DisconnectionReason.UNKNONWN_SELF_SERVICE:
                    Log.Warn($"{status.Reason} state received.");
                    return new UnknownSelfServiceState(icon);
                case DisconnectionReason.UNKNOWN_ZENLELIO_SUPPORT:
                    Log.Warn($"{status.Reason} state received.");
                    return new UnknownZenlelioSupportState(icon);
                case DisconnectionReason.OFFLINE:
                    Log.Warn($"{status.Reason} state received.");
                    return new OfflineState();
                case DisconnectionReason.NOT_SET:
                {
                    if (status.State != PlatformConnectionState.CONNECTED)
                    {
                        return new OfflineState();
                    }

                    return new ConnectionStableState();
                }
                default:
                    // Any reason outside the five listed throws, inside the status subscription
                    // that called this method.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
