/*
 * Settings tab for the service-connection and image-upload permissions: it shows their stored
 * grant state and writes changes back when settings are committed. LoadAsync reads both values
 * from the legal permission manager, and the open-terms commands ask the manager again and update
 * the displayed value. TryCommitChangesAsync saves directly while the connection stays allowed.
 * Turning the connection off first needs a confirmation, then saves and asks the service manager
 * to shut the service down, restoring the earlier values if that fails. Changing the connection
 * value to false also clears the upload value.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
using Zenlelio.PA.App.UI.ViewModels.Features.Settings;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.Shared.Resources;
using Zenlelio.PA.Toolkit.Common.Registry;
using Zenlelio.PA.Toolkit.Common.Utility;
using IDialogService = Zenlelio.PA.App.UI.ViewModels.Shared.Navigation.IDialogService;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    /// <summary>
    /// Registered both as a settings tab and under its own type.
    /// </summary>
    [RegisterAs(InjectionType.Singleton, typeof(ISettingsTab))]
    [RegisterAs(InjectionType.Singleton, typeof(TermsAndConditionsContentViewModel))]
    public class TermsAndConditionsContentViewModel : WindowContentViewModel, ISettingsTab
    {
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger(nameof(TermsAndConditionsContentViewModel));

        private readonly ILegalPermissionManager _legalPermissionManager;
        private readonly IDialogService _dialogService;
        private readonly IServiceManager _serviceManager;
        private readonly IRegistryManager _registryManager;

        private bool _isServiceConnectionAllowed;

        private bool _isNeuralNetworkUploadAllowed;
        private IAsyncCommand<object> _openConnectionTermsCommand;
        private IAsyncCommand<object> _openNeuralNetworkTermsCommand;
        private bool _hasChanges;
        private bool _isEnabled;
        /// <summary>
        /// Emits this tab when it requests focus, which happens when the user declines disabling
        /// the service.
        /// </summary>
        private ISubject<ITabItem> _whenFocusRequested = new Subject<ITabItem>();
        private ISubject<IRevertible> _whenReverted = new Subject<IRevertible>();
        /// <summary>
        /// Emits the new HasChanges value, only when it actually changed.
        /// </summary>
        private ISubject<bool> _whenHasChangesChanged = new Subject<bool>();
        /// <summary>
        /// Emits after a successful shutdown that follows the user turning the connection
        /// permission off.
        /// </summary>
        private ISubject<object> _whenCloseRequested = new Subject<object>();

        public TermsAndConditionsContentViewModel(ILegalPermissionManager legalPermissionManager,
            IDialogService dialogService, IServiceManager serviceManager, IRegistryManager registryManager)
        {
            _legalPermissionManager =
                legalPermissionManager ?? throw new ArgumentNullException(nameof(legalPermissionManager));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
            _registryManager = registryManager ?? throw new ArgumentNullException(nameof(registryManager));

            OpenConnectionTermsCommand = new AsyncCommand(OpenConnectionTermsExecute);

            OpenNeuralNetworkTermsCommand = new AsyncCommand(OpenNeuralNetworkTermsExecute);

            // Keeps the upload permission dependent on the connection. Changing
            // IsServiceConnectionAllowed to false, whether from the UI, a load or a restore, sets
            // IsNeuralNetworkUploadAllowed to false too. Setting it to true leaves the upload
            // value as it is.
            WhenPropertyChanged.Where(d => d.Equals(nameof(IsServiceConnectionAllowed)))
                .Subscribe(d =>
                {
                    if (IsServiceConnectionAllowed == false)
                    {
                        IsNeuralNetworkUploadAllowed = false;
                    }
                });
        }
        /// <summary>
        /// A null result leaves the current value unchanged, while true or false replaces it. The
        /// change stays in memory until TryCommitChangesAsync saves it.
        /// </summary>
        private async Task OpenNeuralNetworkTermsExecute(object arg)
        {
            var result = await _legalPermissionManager.RequestPermissionAsync(LegalPermissionKind.NeuralNetwork);
            Log.Debug("Received result {Result} from PDF Window.", result);

                if (result.HasValue)
                {
                    IsNeuralNetworkUploadAllowed = result.Value;
                }
        }
        

        /// <summary>
        /// Same as the upload command, except that a false result also clears the upload value
        /// through the constructor's subscription.
        /// </summary>
        private async Task OpenConnectionTermsExecute(object arg)
        {
            var result = await _legalPermissionManager.RequestPermissionAsync(LegalPermissionKind.ServiceConnection);

            Log.Debug("Received result {Result} from PDF Window.", result);

            if (result.HasValue)
            {
                IsServiceConnectionAllowed = result.Value;
            }
        }

        public bool IsServiceConnectionAllowed
        {
            get => _isServiceConnectionAllowed;
            set => SetValue(ref _isServiceConnectionAllowed, value);
        }

        public bool IsNeuralNetworkUploadAllowed
        {
            get => _isNeuralNetworkUploadAllowed;
            set => SetValue(ref _isNeuralNetworkUploadAllowed, value);
        }

        public IAsyncCommand<object> OpenConnectionTermsCommand
        {
            get => _openConnectionTermsCommand;
            set => SetValue(ref _openConnectionTermsCommand, value);
        }

        public IAsyncCommand<object> OpenNeuralNetworkTermsCommand
        {
            get => _openNeuralNetworkTermsCommand;
            set => SetValue(ref _openNeuralNetworkTermsCommand, value);
        }

        /// <summary>
        /// The connection value is assigned first, so a false value clears the upload value via the
        /// subscription before the stored upload value is assigned. Null grant states load as
        /// false, and any exception yields false.
        /// </summary>
        public override async Task<bool> LoadAsync(bool firstTime)
        {
            try
            {
                HasChanges = false;
                IsServiceConnectionAllowed = (await _legalPermissionManager.IsGrantedAsync(LegalPermissionKind.ServiceConnection)).GetValueOrDefault();

                IsNeuralNetworkUploadAllowed = (await _legalPermissionManager.IsGrantedAsync(LegalPermissionKind.NeuralNetwork)).GetValueOrDefault();
                
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to load permissions.");
                return false;
            }
        }

        public string HeaderText => "Legal information";

        public int Order { get; } = 2;

        public IObservable<ITabItem> WhenFocusRequested => _whenFocusRequested;

        /// <summary>
        /// Validation is not used by this tab: it never reports errors.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            yield break;
        }

        public bool HasErrors => false;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public void UpdateErrors()
        {
            // not used
        }

        /// <summary>
        /// Completes at once without touching any value.
        /// </summary>
        public Task RevertAsync()
        {
            return Task.CompletedTask;
        }

        public IObservable<IRevertible> WhenReverted => _whenReverted;

        /// <summary>
        /// With force the method returns true without saving anything. Otherwise an allowed
        /// connection just saves both values, while a disallowed one goes through confirmation and
        /// shutdown. Any exception is logged and returns false.
        /// </summary>
        public async Task<bool> TryCommitChangesAsync(bool force)
        {
            try
            {
                if (force)
                {
                    return true;
                }

                Log.Debug("Service connection allowed: {Value}", IsServiceConnectionAllowed);

                if (IsServiceConnectionAllowed == false)
                {
                    // The stored values are read before the dialog so they can be shown again on
                    // refusal, and written back if the shutdown fails.
                    var serviceConnectionBefore =
                        await _legalPermissionManager.IsGrantedAsync(LegalPermissionKind.ServiceConnection);

                    var neuralNetworkBefore =
                        await _legalPermissionManager.IsGrantedAsync(LegalPermissionKind.NeuralNetwork);

                    // On refusal the tab requests focus, the displayed values return to the stored
                    // ones where those are known, and false is returned without saving.
                    if (!await askUserToConfirmDisablingOfServiceAsync())
                    {
                        _whenFocusRequested.OnNext(this);

                        if (serviceConnectionBefore.HasValue)
                        {
                            IsServiceConnectionAllowed = serviceConnectionBefore.Value;
                        }

                        if (neuralNetworkBefore.HasValue)
                        {
                            IsNeuralNetworkUploadAllowed = neuralNetworkBefore.Value;
                        }

                        return false;
                    }

                    // Both values are saved before the shutdown is attempted.
                    await _legalPermissionManager.SaveAsync(LegalPermissionKind.ServiceConnection,
                        IsServiceConnectionAllowed);

                    await _legalPermissionManager.SaveAsync(LegalPermissionKind.NeuralNetwork,
                        IsNeuralNetworkUploadAllowed);

                    Log.Info("A shutdown was raised by the user.");

                    // A successful shutdown emits a close request. A failed one writes the earlier
                    // stored values back and shows them again, and the method still returns true.
                    if (_serviceManager.ShutdownAndDeactivateService())
                    {
                        _whenCloseRequested.OnNext(new object());
                    }
                    else
                    {
                        if (serviceConnectionBefore.HasValue)
                        {
                            await _legalPermissionManager.SaveAsync(LegalPermissionKind.ServiceConnection,
                                serviceConnectionBefore.Value);

                            IsServiceConnectionAllowed = serviceConnectionBefore.Value;
                        }

                        if (neuralNetworkBefore.HasValue)
                        {
                            await _legalPermissionManager.SaveAsync(LegalPermissionKind.NeuralNetwork,
                                neuralNetworkBefore.Value);

                            IsNeuralNetworkUploadAllowed = neuralNetworkBefore.Value;
                        }
                    }
                }
                else
                {
                    await _legalPermissionManager.SaveAsync(LegalPermissionKind.ServiceConnection,
                        IsServiceConnectionAllowed);
                    await _legalPermissionManager.SaveAsync(LegalPermissionKind.NeuralNetwork,
                        IsNeuralNetworkUploadAllowed);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to persist legal information values");
                return false;
            }
        }

        /// <summary>
        /// "Yes" is index 0 and "No" index 1 in the array, and the result counts as confirmation
        /// only when it is 0 or above and not 1. Example: 0 gives true, 1 gives false, and any
        /// negative value gives false.
        /// </summary>
        private async Task<bool> askUserToConfirmDisablingOfServiceAsync()
        {
            var commands = new[]
            {
                new MessageBoxCommand
                {
                    Text = "Yes",
                    Destructive = false,
                    Primary = false,
                },
                new MessageBoxCommand
                {
                    Text = "No",
                    Destructive = false,
                    Primary = true,
                }
            };

            Log.Debug("Requesting user decision");

            var decision = await _dialogService.DisplayCustomAsync("Question",
                "The current settings will disable the execution of the service. ZENLELIO Predictive Service will no longer be able to operate.\n\nDo you want to continue?",
                TrayIconState.Yellow, commands);

            Log.Debug("The user decided with the decision {Decision}", decision);

            return decision >= 0 && decision != 1;
        }

        /// <summary>
        /// Public member that only calls the base Close.
        /// </summary>
        public void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Fixed at int.MaxValue, the largest value an int can hold.
        /// </summary>
        public int CommitOrder { get; } = int.MaxValue;

        /// <summary>
        /// Only a change reported by SetValue is pushed to WhenHasChangesChanged. Within this class
        /// the value is set only by LoadAsync, which resets it to false.
        /// </summary>
        public bool HasChanges
        {
            get => _hasChanges;
            set
            {
                if (SetValue(ref _hasChanges, value))
                {
                    _whenHasChangesChanged.OnNext(value);
                }
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetValue(ref _isEnabled, value);
        }

        public IObservable<bool> WhenHasChangesChanged => _whenHasChangesChanged;

        public IObservable<object> WhenCloseRequested => _whenCloseRequested;
    }
}
