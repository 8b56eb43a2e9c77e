/*
 * Drives the first-run consent step: it builds a list of permission items, lets the user toggle
 * them, then saves the choices and activates the service. OnStatePushed creates a mandatory
 * service-connection item and an image-upload item, reads their current grant state, and ties the
 * upload item's enabled and checked state to the connection item. SaveCommand runs SaveExecute,
 * which writes all settings on a background task, activates the service, and offers a retry dialog
 * until this succeeds or the user gives up. Three subjects tell observers when this state should
 * be hidden, shown again or is finished.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification.States;
using Zenlelio.PA.App.UI.ViewModels.Properties;
using Zenlelio.PA.App.UI.ViewModels.Resources;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.Shared.Resources;
using Zenlelio.PA.Shared.Resources.Properties;
using Zenlelio.PA.Toolkit.Common.Utility;
using SharedSettings = Zenlelio.PA.Shared.Resources.Properties.Settings;
using IDialogService = Zenlelio.PA.App.UI.ViewModels.Shared.Navigation.IDialogService;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    public class LegalPermissionInitialRequestState : InteractiveConnectionTextState, ILegalNotificationState, IVisionRequest
    {
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger(nameof(LegalPermissionInitialRequestState));

        private readonly IAgentStateInjector _agentStateInjector;

        private readonly ILegalPermissionRequestStateFactory _legalPermissionRequestStateFactory;

        private readonly IWindowSpawner _windowSpawner;

        private readonly IServiceManager _serviceManager;

        private readonly ILegalPermissionManager _legalPermissionManager;

        private readonly IDialogService _dialogService;

        private ObservableCollection<LegalPermissionRequestStateItem> _permissions =
            new ObservableCollection<LegalPermissionRequestStateItem>();

        private string _buttonText;

        private bool _saveEnabled = true;

        private Visibility _loadingOverlayVisible = Visibility.Hidden;

        private IAsyncCommand<object> _saveCommand;

        /// <summary>
        /// Emits this state when it wants to be shown: once the permission list is built, and each
        /// time a permission request made from an item returns.
        /// </summary>
        private readonly ISubject<IVisionRequest> _whenVisibleRequested = new Subject<IVisionRequest>();

        /// <summary>
        /// Emits this state once, after a save and activation succeed, right after the hide
        /// request.
        /// </summary>
        private readonly ISubject<IAgentConnectionState> _whenCompleted = new Subject<IAgentConnectionState>();

        /// <summary>
        /// Emits this state before a permission request from an item is awaited, and again before
        /// completion.
        /// </summary>
        private readonly ISubject<IHideRequest> _whenHideRequested = new Subject<IHideRequest>();

        public override TrayIconState Icon { get; } = TrayIconState.Blue;

        public LegalPermissionInitialRequestState(IAgentStateInjector agentStateInjector,
            ILegalPermissionRequestStateFactory legalPermissionRequestStateFactory, IWindowSpawner windowSpawner,
            IServiceManager serviceManager, ILegalPermissionManager legalPermissionManager,
            IDialogService dialogService) :
            base(Translations.AgentConnection_Text_ServiceConnectionConsentRequired)
        {
            _agentStateInjector = agentStateInjector ?? throw new ArgumentNullException(nameof(agentStateInjector));
            _legalPermissionRequestStateFactory = legalPermissionRequestStateFactory ??
                                                  throw new ArgumentNullException(nameof(
                                                      legalPermissionRequestStateFactory));
            _windowSpawner = windowSpawner ?? throw new ArgumentNullException(nameof(windowSpawner));
            _serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
            _legalPermissionManager = legalPermissionManager ??
                                      throw new ArgumentNullException(nameof(legalPermissionManager));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            AllowsClosing = true;
            AllowsSettings = false;
            // The command can run only while IsServiceConnectionChecked is true, which ties the
            // save button to the mandatory connection item.
            SaveCommand = new TaskCommand(SaveExecute, p => IsServiceConnectionChecked());

            ButtonText = "Save";
        }

        /// <summary>
        /// Returns true when no service-connection item exists, as with the empty list before
        /// OnStatePushed runs, or when that item is checked. Only an unchecked connection item
        /// blocks saving.
        /// </summary>
        private bool IsServiceConnectionChecked()
        {
            var serviceConnectionPermission =
                Permissions.FirstOrDefault(d => d.LegalPermissionKind == LegalPermissionKind.ServiceConnection);
            return serviceConnectionPermission == null || serviceConnectionPermission.IsChecked;
        }

        /// <summary>
        /// Repeats SaveAndActivateService until it returns true; each failure shows a dialog whose
        /// first button is "Try again later" and whose second is "Retry". A dialog result of 0 or
        /// less ends the method with the overlay hidden and nothing emitted. Any positive result
        /// loops again, and only 1 is logged.
        /// </summary>
        private async Task SaveExecute(object arg)
        {
            var saved = false;
            
            while (!saved)
            {
                saved = await SaveAndActivateService();

                if (!saved)
                {
                    var retry = await _dialogService.DisplayCustomAsync("Attention",
                        "Your confirmation could not be saved - ZENLELIO Predictive Service Agent is not yet running.\n\nDo you want to retry?",
                        TrayIconState.Yellow,
                        new MessageBoxCommand
                        {
                            Text = "Try again later",
                            Destructive = true,
                            Primary = false
                        },
                        new MessageBoxCommand
                        {
                            Text = "Retry",
                            Destructive = false,
                            Primary = true
                        });

                    if (retry <= 0)
                    {
                        Log.Error("User chose to try again later");

                        // SaveAndActivateService shows the overlay and hides it itself only when
                        // activation fails, so the overlay is hidden here before leaving.
                        LoadingOverlayVisible = Visibility.Hidden;
                        
                        return;
                    }

                    if (retry == 1)
                    {
                        Log.Info("User chose to retry now");
                    }
                }
            }


            // Runs only after a successful save. The hide request is emitted before the
            // completion, and the settings window is opened last.
            await ShowWarningIfServiceConsenceIsMissing();
            
            ((ISubject<IHideRequest>) _whenHideRequested).OnNext(this);
            
            ((ISubject<IAgentConnectionState>) _whenCompleted).OnNext(this);

            await _windowSpawner.OpenSettingsAsync(false);
        }

        /// <summary>
        /// Checks the in-memory items, not the stored values, and only warns. SaveExecute goes on
        /// with hide, completion and settings either way.
        /// </summary>
        private async Task ShowWarningIfServiceConsenceIsMissing()
        {
            var serviceConsenceMissing = Permissions.Any(d => !d.IsChecked
                                                              && d.LegalPermissionKind ==
                                                              LegalPermissionKind.ServiceConnection);

            if (serviceConsenceMissing)
            {
                Log.Warn("Service Consent was missing after save/activate. This should never be the case.");

                await _dialogService.DisplayWarningAsync("Warning",
                    "The connection permission is mandatory for the execution of this service. Until you grant consent it will cease to operate.");
            }
        }

        /// <summary>
        /// The saves run on a thread-pool task, and success uses the non-short-circuit &amp;= so
        /// every save is attempted even after one fails. Example: if the update-flag save returns
        /// false, success becomes false, but the document, version and all permission saves still
        /// run, and the result is false.
        /// </summary>
        private async Task<bool> SaveAndActivateService()
        {
            var settingsSaved = await Task.Run(() =>
            {
                var success = true;
                LoadingOverlayVisible = Visibility.Visible;
                success &= _legalPermissionManager.TrySaveIsAutomaticSoftwareUpdateAllowed(true);
                success &= _legalPermissionManager.TrySaveLegalDocumentV2Accepted(true);
                // Stores the current legal version from the shared settings as the accepted one.
                success &= _legalPermissionManager.TrySaveLegalAcceptedVersion(SharedSettings.Default.currentLegalVersion);
                foreach (var permission in Permissions)
                {
                    success &= _legalPermissionManager.TrySavePermissionToRegistry(permission.LegalPermissionKind,
                        permission.IsChecked);
                }

                return success;
            });

            // Activation runs after the background saves finish, whether or not they succeeded.
            var serviceIsActive = _serviceManager.Activate();

            if (!serviceIsActive)
            {
                // When activation fails, the accepted-document flag and accepted version are
                // written back as false and 0. The permission values and update flag saved above
                // stay as written.
                _legalPermissionManager.TrySaveLegalDocumentV2Accepted(false);
                _legalPermissionManager.TrySaveLegalAcceptedVersion(0);
                Log.Error("The service could not be activated. See previous logs.");
                SaveEnabled = true;
                LoadingOverlayVisible = Visibility.Hidden;
            }

            // Either failure makes the result false, which makes SaveExecute ask for a retry. When
            // only the settings failed, nothing here is rolled back.
            if (!settingsSaved || !serviceIsActive)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each push builds a new item list from scratch. The list is assigned to Permissions only
        /// once fully set up, and then visibility is requested.
        /// </summary>
        public override void OnStatePushed()
        {
            base.OnStatePushed();

            var permissions = new ObservableCollection<LegalPermissionRequestStateItem>();
            // The item's callback hides this state while the manager's permission request is
            // awaited. It then requests visibility again and hands the manager's result back to
            // the item.
            permissions.Add(new LegalPermissionRequestStateItem(LegalPermissionKind.ServiceConnection,
                                "Service connection",
                                async o =>
                                {
                                    ((ISubject<IHideRequest>) _whenHideRequested).OnNext(this);

                                    var result = await _legalPermissionManager.RequestPermissionAsync(LegalPermissionKind
                                        .ServiceConnection);

                                    ((ISubject<IVisionRequest>) _whenVisibleRequested).OnNext(this);

                                    return result;
                                })
                            { IsMandatory = true, AdditionalText = "I also accept that ZENLELIO may automatically update the Predictive Service software." });
            
            
            // Built the same way as the connection item, but not marked mandatory and without
            // additional text.
            permissions.Add(new LegalPermissionRequestStateItem(LegalPermissionKind.NeuralNetwork,
                "Overview image upload",
                async o =>
                {
                    ((ISubject<IHideRequest>) _whenHideRequested).OnNext(this);
                    var result = await _legalPermissionManager.RequestPermissionAsync(LegalPermissionKind.NeuralNetwork);
                    ((ISubject<IVisionRequest>) _whenVisibleRequested).OnNext(this);
                    return result;
                }));

            foreach (var permission in permissions)
            {
                // Blocks synchronously on IsGrantedAsync for each item, and a null result leaves
                // the item unchecked.
                permission.IsChecked = _legalPermissionManager.IsGrantedAsync(permission.LegalPermissionKind)
                    .GetAwaiter().GetResult().GetValueOrDefault();
            }

            var connectionPermission =
                permissions.FirstOrDefault(d => d.LegalPermissionKind == LegalPermissionKind.ServiceConnection);

            if (connectionPermission != null)
            {
                // Whenever the connection item's IsChecked changes, every other item's IsEnabled
                // follows it, and unchecking also unchecks them. Example: going from true to false
                // disables the upload item and clears its check. Going from false to true only
                // re-enables it and leaves it unchecked.
                connectionPermission.WhenPropertyChanged.Where(d => "IsChecked".Equals(d)).Subscribe(d =>
                {
                    foreach (var otherPermission in permissions.Where(p => p != connectionPermission))
                    {
                        otherPermission.IsEnabled = connectionPermission.IsChecked;

                        if (!connectionPermission.IsChecked)
                        {
                            Log.Debug("Resetting checkstate because connectionPermission was toggled");
                            otherPermission.IsChecked = connectionPermission.IsChecked;
                        }
                    }
                });
                // The subscription reacts only to later changes, so the initial enabled state is
                // copied here once from the values read above.
                foreach (var otherPermission in permissions.Where(d => d != connectionPermission))
                {
                    otherPermission.IsEnabled = connectionPermission.IsChecked;
                }
            }

            // Assigned through SetValue only after all items and the subscription are in place.
            Permissions = permissions;
            
            ((ISubject<IVisionRequest>) _whenVisibleRequested).OnNext(this);
        }


        public ObservableCollection<LegalPermissionRequestStateItem> Permissions
        {
            get => _permissions;
            set => SetValue(ref _permissions, value);
        }


        public string ButtonText
        {
            get => _buttonText;
            set => SetValue(ref _buttonText, value);
        }

        public bool SaveEnabled
        {
            get => _saveEnabled;
            set => SetValue(ref _saveEnabled, value);
        }

        public Visibility LoadingOverlayVisible
        {
            get => _loadingOverlayVisible;
            set => SetValue(ref _loadingOverlayVisible, value);
        }

        public IAsyncCommand<object> SaveCommand
        {
            get => _saveCommand;
            set => SetValue(ref _saveCommand, value);
        }

        /// <summary>
        /// The subjects are exposed only as observables, so outside code can subscribe but cannot
        /// emit.
        /// </summary>
        public IObservable<IVisionRequest> WhenVisibleRequested => _whenVisibleRequested;

        public IObservable<IAgentConnectionState> WhenCompleted => _whenCompleted;

        public IObservable<IHideRequest> WhenHideRequested => _whenHideRequested;
    }
}
