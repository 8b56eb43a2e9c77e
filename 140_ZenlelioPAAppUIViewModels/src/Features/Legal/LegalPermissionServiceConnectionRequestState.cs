/*
 * Notification state that asks the user to accept or decline the service connection terms. Viewing
 * the terms hides the state, shows the PDF without decision buttons and then asks to be shown
 * again. Accepting stores several permission values, opens settings and signals completion.
 * Declining asks for confirmation, then either takes the accept path or stores the refusal, counts
 * down about 15 seconds, shuts the service down and records the choice in the registry. The
 * _decisionMade flag is shared by both decision paths and the command predicates; it lets one
 * decision run at a time and is cleared on failure so the user can retry.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification.States;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.Shared.Resources;
using Zenlelio.PA.Shared.Resources.Properties;
using Zenlelio.PA.Toolkit.Common.Registry;
using Zenlelio.PA.Toolkit.Common.Utility;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    public class LegalPermissionServiceConnectionRequestState : InteractiveConnectionTextState, IVisionRequest,
                                                                ILegalNotificationState, IDeferredComplete
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(LegalPermissionServiceConnectionRequestState));

        private readonly IWindowSpawner _windowSpawner;
        private readonly IDialogService _dialogService;
        private readonly ILegalConfirmWindowService _legalConfirmWindowService;
        private readonly IServiceManager _serviceManager;
        private readonly ILegalPermissionManager _legalPermissionManager;
        private readonly IRegistryManager _registryManager;

        /// <summary>
        /// Holds 0 while no decision is running or done and 1 once a path has claimed it; it is
        /// written with CompareExchange or Exchange and read with Interlocked.Read, so the 64-bit
        /// value is read atomically.
        /// </summary>
        private long _decisionMade;

        public LegalPermissionServiceConnectionRequestState(IWindowSpawner windowSpawner,
                                                            IDialogService dialogService,
                                                            ILegalConfirmWindowService legalConfirmWindowService,
                                                            IServiceManager serviceManager,
                                                            ILegalPermissionManager legalPermissionManager,
                                                            IRegistryManager registryManager)
            : base(null)
        {
            _windowSpawner = windowSpawner ?? throw new ArgumentNullException(nameof(windowSpawner));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _legalConfirmWindowService = legalConfirmWindowService ??
                                         throw new ArgumentNullException(nameof(legalConfirmWindowService));
            _serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
            _legalPermissionManager =
                legalPermissionManager ?? throw new ArgumentNullException(nameof(legalPermissionManager));
            _registryManager = registryManager ?? throw new ArgumentNullException(nameof(registryManager));

            AllowsClosing = true;

            ViewTocCommand = new AsyncCommand(ViewTocExecute);
            // Accept and decline report themselves unavailable while the flag is 1; viewing the
            // terms has no such predicate.
            DisableCommand = new AsyncCommand(DisableExecute, _ => Interlocked.Read(ref _decisionMade) == 0);
            AcceptCommand = new AsyncCommand(AcceptExecute, _ => Interlocked.Read(ref _decisionMade) == 0);
        }

        private async Task ViewTocExecute(object arg)
        {
            Hide();

            // The window is shown without buttons, so the returned decision is ignored; the state
            // asks to be visible again only after the window call completes.
            await _legalConfirmWindowService.ConfirmAsync(LegalPermissionKind.ServiceConnection, false);

            _whenVisibleRequested.OnNext(this);
        }

        private async Task AcceptExecute(object arg)
        {
            try
            {
                // Only the caller that moves the flag from 0 to 1 continues; a second click, or a
                // decline racing this accept, returns here.
                if (Interlocked.CompareExchange(ref _decisionMade, 1, 0) == 1)
                    return;

                // Saves run in this order: automatic updates allowed, service connection granted
                // on the platform, new legal document accepted, then the current legal version
                // from settings; the Try results are not checked.
                _legalPermissionManager.TrySaveIsAutomaticSoftwareUpdateAllowed(true);
                await _legalPermissionManager.SaveAsync(LegalPermissionKind.ServiceConnection, true);
                _legalPermissionManager.TrySaveLegalDocumentV2Accepted(true);
                _legalPermissionManager.TrySaveLegalAcceptedVersion(Zenlelio.PA.Shared.Resources.Properties.Settings.Default.currentLegalVersion);

                Log.Info("User decided to accept the terms.");

                // Completion is published only after the settings window call returns; an
                // exception from any earlier step skips it.
                await _windowSpawner.OpenSettingsAsync(false);
                _whenCompleted.OnNext(this);
            }
            catch (Exception ex)
            {
                // Releasing the flag makes accept and decline usable again after any failure.
                Interlocked.Exchange(ref _decisionMade, 0);
                Log.Error(ex, "Failed to accept decision.");
            }
        }

        private async Task DisableExecute(object arg)
        {
            // The value is read before the dialog so a failed shutdown can restore it on the
            // platform; null means there is nothing to restore. This call is outside the try and
            // runs before the flag is claimed.
            bool? serviceConnectionBefore =
                await _legalPermissionManager.IsGrantedAsync(LegalPermissionKind.ServiceConnection);

            try
            {
                int result = await _dialogService.DisplayCustomAsync(
                    "Attention",
                    "Declining the permission will disable the ZENLELIO Predictive Service.\n\nAre you sure you want to continue?",
                    TrayIconState.Yellow,
                    new MessageBoxCommand { Text = "Stop service", Destructive = true, Primary = false },
                    new MessageBoxCommand { Text = "Grant permission", Destructive = false, Primary = true });

                // A negative result is treated as a dismissed dialog: nothing is saved and the
                // flag stays free.
                if (result < 0)
                {
                    return;
                }

                // Index 1 is the second button, "Grant permission", so control goes down the
                // accept path, which claims the flag itself.
                if (result == 1)
                {
                    await AcceptExecute(arg);

                    return;
                }

                // The flag is claimed only here, after a non-negative result other than 1, such as
                // 0 for "Stop service".
                if (Interlocked.CompareExchange(ref _decisionMade, 1, 0) == 1)
                    return;

                // The refusal is stored on the platform before the countdown and the shutdown.
                await _legalPermissionManager.SaveAsync(LegalPermissionKind.ServiceConnection, false);

                // The bar starts full at 150 and drops by 1 every 100 ms. The loop runs while the
                // value is at least 0, so it takes 151 steps, from 150 down to -1, about 15.1
                // seconds plus timer slack.
                MinimumProgress = 0;
                MaximumProgress = 150;
                ProgressValue = 150;
                DisplayProgress = true;

                Log.Debug("Waiting 15 seconds to terminate transmissions before shutting down the service.");

                while (ProgressValue >= 0)
                {
                    await Task.Delay(100);
                    ProgressValue -= 1;
                }

                Log.Info("Shutting down service");
                // Only a successful shutdown writes the local registry: new document accepted,
                // both permissions refused and the current legal version, all saved in one session
                // that is disposed afterwards.
                if (_serviceManager.ShutdownAndDeactivateService())
                {
                    using (IRegistrySession session = _registryManager.StartSession())
                    {
                        session.IsLegalDocumentV2Accepted = true;
                        session.LegalPermissionConnection = false;
                        session.LegalPermissionNeuralNetwork = false;
                        session.LegalDocumentAcceptedVersion = Zenlelio.PA.Shared.Resources.Properties.Settings.Default.currentLegalVersion;
                        session.Save();

                        Log.Info("User decided to decline the terms and disable the service.");
                    }

                    _whenCompleted.OnNext(this);
                    return;
                }

                // On a failed shutdown the earlier platform value is written back, and then the
                // throw sends control to the catch below.
                if (serviceConnectionBefore is not null)
                {
                    Log.Info("Reverting decision on platform.");
                    await _legalPermissionManager.SaveAsync(
                        LegalPermissionKind.ServiceConnection,
                        serviceConnectionBefore.Value);
                }

                throw new Exception("Shutdown failed.");
            }
            catch (Exception ex)
            {
                // Clearing the flag and hiding the bar leave the state ready for another decision;
                // a refusal already saved stays unless it was reverted above.
                Interlocked.Exchange(ref _decisionMade, 0);
                Log.Error(ex, "Error occured while decline new terms and conditions.");

                DisplayProgress = false;
            }
        }

        private bool _displayProgress;

        public bool DisplayProgress
        {
            get => _displayProgress;
            set => SetValue(ref _displayProgress, value);
        }

        private double _progressValue;

        public double ProgressValue
        {
            get => _progressValue;
            set => SetValue(ref _progressValue, value);
        }

        private double _minimumProgress;

        public double MinimumProgress
        {
            get => _minimumProgress;
            set => SetValue(ref _minimumProgress, value);
        }

        private double _maximumProgress;

        public double MaximumProgress
        {
            get => _maximumProgress;
            set => SetValue(ref _maximumProgress, value);
        }


        /// <summary>
        /// The icon is blue whatever the progress.
        /// </summary>
        public override TrayIconState Icon => TrayIconState.Blue;

        /// <summary>
        /// Pushed whenever this state wants to be shown: when it is pushed and after the terms
        /// window closes.
        /// </summary>
        private ISubject<IVisionRequest> _whenVisibleRequested = new Subject<IVisionRequest>();

        public IObservable<IVisionRequest> WhenVisibleRequested => _whenVisibleRequested;

        /// <summary>
        /// Receives this state once a decision has been stored and its follow-up steps succeeded.
        /// </summary>
        private ISubject<IAgentConnectionState> _whenCompleted = new Subject<IAgentConnectionState>();

        public IObservable<IAgentConnectionState> WhenCompleted => _whenCompleted;

        private IAsyncCommand<object> _acceptCommand;

        public IAsyncCommand<object> AcceptCommand
        {
            get => _acceptCommand;
            set => SetValue(ref _acceptCommand, value);
        }

        private IAsyncCommand<object> _viewTocCommand;

        public IAsyncCommand<object> ViewTocCommand
        {
            get => _viewTocCommand;
            set => SetValue(ref _viewTocCommand, value);
        }

        private IAsyncCommand<object> _disableCommand;

        public IAsyncCommand<object> DisableCommand
        {
            get => _disableCommand;
            set => SetValue(ref _disableCommand, value);
        }

        /// <inheritdoc />
        public override void OnStatePushed()
        {
            // Visibility is requested before the base handling of the push runs.
            _whenVisibleRequested.OnNext(this);
            base.OnStatePushed();
        }
    }
}
