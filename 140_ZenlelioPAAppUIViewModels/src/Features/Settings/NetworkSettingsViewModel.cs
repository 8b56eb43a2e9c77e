/*
 * Presents the agent's proxy settings for editing as one settings tab, validates them and sends
 * them back. LoadAsync fetches ProxySettings from IAgentSettingsProvider, copies them into
 * bindable properties and keeps the result as the baseline snapshot. Change streams set up in the
 * constructor drive two reactions. Proxy and authentication type changes recompute the enable
 * flags. Edits to the compared fields or the password box re-run EvaluateCanSave, which sets
 * HasChanges against the baseline, rebuilds validation errors and toggles the shared save bar.
 * TryCommitChangesAsync rebuilds a ProxySettings from the current values and transmits it.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Converters;
using Zenlelio.PA.App.UI.ViewModels.Helpers;
using Zenlelio.PA.App.UI.ViewModels.Resources;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;
using Zenlelio.PA.Infrastructure.SignalR.Shared;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using Zenlelio.PA.Toolkit.Common.Extensions;
using Zenlelio.PA.Toolkit.Common.Validation;
using static System.StringComparison;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Settings
{
    /// <summary>
    ///     The viewModel for the network view.
    /// </summary>
    [RegisterAs(InjectionType.Singleton, typeof(ISettingsTab))]
    public class NetworkSettingsViewModel : SettingsTabViewModelBase, INotifyChanges, IClosable
    {
        #region fields

        private static readonly ILogger Log = LogManager.GetLogger(nameof(NetworkSettingsViewModel));

        private readonly IAgentSettingsProvider _settingsProvider;

        private readonly IDialogService _dialogService;

        /// <summary>
        /// Baseline that EvaluateCanSave compares against; it is set only after a successful load
        /// and stays null until then.
        /// </summary>
        private ProxySettings _mostRecentSettings;
        /// <summary>
        /// Shared settings window whose IsSaveBarEnabled this tab writes after each evaluation.
        /// </summary>
        private SettingsWindowViewModel _settingsWindowViewModel;

        private PasswordBox _passwordBox;
        private string _userName;
        private string _password;
        private string _serverIp;
        private int? _serverPort;
        private ProxyAuthenticationType _proxyAuthenticationType;
        private ServerProxyType _serverProxyType;
        private bool _isCustomAuthenticationEnabled;
        private bool _isCustomProxyServerEnabled;
        private bool _isProxyAuthenticationEnabled;

        /// <summary>
        /// WhenChanged hands out this subject, but nothing in this class pushes values into it.
        /// </summary>
        private System.Reactive.Subjects.ISubject<object> _whenChanged = new System.Reactive.Subjects.Subject<object>();
        private System.Reactive.Subjects.ISubject<object> _whenCloseRequested = new System.Reactive.Subjects.Subject<object>();

        #endregion

        /// <summary>
        ///     Initializes a new instance of the <see cref = "NetworkSettingsViewModel" /> class.
        /// </summary>
        public NetworkSettingsViewModel(IAgentSettingsProvider settingsProvider, IDialogService dialogService, SettingsWindowViewModel settingsWindowViewModel)
        {
            this._settingsProvider = settingsProvider;
            this._dialogService = dialogService;
            this._settingsWindowViewModel = settingsWindowViewModel;

            HeaderText = Translations.SettingsWindow_NetworkTab;
            IsEnabled = true;

            // The check-state subscription is registered before the change-evaluation one, because
            // OnUpdateErrors reads the flags that UpdateCheckStates sets from the same property
            // changes.
            SetupCheckstateUpdates();

            SetupIsChangedUpdates();
        }

        private void SetupIsChangedUpdates()
        {
            // Names of the property changes that trigger re-evaluation. Password is left out
            // because its edits arrive through the password box event stream instead.
            var changeComparisonMembers = new HashSet<string>() {
                nameof(UserName),
                nameof(ServerIp),
                nameof(ServerPort),
                nameof(ProxyAuthenticationType),
                nameof(ServerProxyType)
            };

            // Carries password edits coming from the view's PasswordBox, which are merged below
            // with the ordinary property-change stream.
            var passwordHasChanged = new System.Reactive.Subjects.Subject<string>();
            
            // Whenever the view assigns a PasswordBox, hook its PasswordChanged event so that
            // typed passwords flow into this view model.
            this.WhenPropertyChanged
                .Where(name => name == nameof(this.PasswordBox))
                .Select(d => this.PasswordBox)
                .Where(d => d != null)
                .Subscribe(box => {
                    var callback = new RoutedEventHandler((sender, args) => passwordHasChanged.OnNext(nameof(this.Password)));

                    box.PasswordChanged -= callback;
                    box.PasswordChanged += callback;
                });

            passwordHasChanged.Subscribe(name => {
                    // Copies the box's current text into Password, so that validation and
                    // GetUserSettingsFromView see what the user typed.
                    this.Password = this.PasswordBox.Password;
                });

            // Any compared field or password edit re-runs EvaluateCanSave, so HasChanges, the
            // errors and the save bar stay in step with the form.
            this.WhenPropertyChanged
                .Where(name => changeComparisonMembers.Contains(name))
                .Merge(passwordHasChanged)
                .Subscribe(name => {
                    Log.Debug("The ChangeUpdate field {Name} changed.", name);
                    this.EvaluateCanSave();
                });
        }

        /// <summary>
        /// Builds a ProxySettings from the current form state, converting the two enum properties
        /// back with the same converters used when loading. The result is used both for change
        /// detection and for saving.
        /// </summary>
        private ProxySettings GetUserSettingsFromView()
        {
            return new ProxySettings() {
                Type = new ServerProxyTypeConverter().Convert(ServerProxyType),
                ProxyAuth = new ProxyAuthenticationTypeConverter().Convert(ProxyAuthenticationType),
                Host = ServerIp,
                Port = ServerPort,
                Uid = UserName,
                Pwd = Password
            };
        }

        /// <summary>
        /// Gets a PasswordBox instance used by the view
        /// </summary>
        public PasswordBox PasswordBox
        {
            get { return this._passwordBox; }
            set { this.SetValue(ref this._passwordBox, value); }
        }

        /// <summary>
        /// Loads the agent network settings and stores it
        /// inside this viewModel.
        /// </summary>
        private async Task<bool> LoadAgentNetworkSettingsAsync()
        {
            Log.Debug("Loading the settings from the agent and setting up the viewModel accordingly.");

            var settings = await this._settingsProvider.GetSettingsAsync();

            // The logged anonymous object leaves out Pwd, so the password does not reach the log.
            Log.Debug("Received settings - Setting up values using {@Settings}.",
                settings == null ? null : new { settings.Type, settings.ProxyAuth, settings.Host, settings.Port, settings.Uid });

            // A null result shows an error dialog, raises a close request and reports failure,
            // leaving the previous values and baseline untouched.
            if (settings == null) {
                await this._dialogService.DisplayErrorAsync("An error occured while loading application settings. Try again later.");
                this.Close();
                
                return false;
            }

            // Each assignment raises a property change, so the subscriptions may run
            // EvaluateCanSave while the baseline still holds the older snapshot. LoadAsync
            // therefore evaluates again once loading has finished.
            this.ServerProxyType = new ServerProxyTypeConverter().Convert(settings.Type);
            this.ProxyAuthenticationType = new ProxyAuthenticationTypeConverter().Convert(settings.ProxyAuth);
            this.ServerIp = settings.Host;
            this.ServerPort = settings.Port;
            this.UserName = settings.Uid;
            this.Password = settings.Pwd;

            // The baseline is stored only after all the properties are filled, so that later
            // comparisons measure user edits against exactly what was loaded.
            this._mostRecentSettings = settings;
            
            return true;
        }

        /// <summary>
        /// It is async void, so callers such as LoadAsync and the change subscriptions continue
        /// without waiting for it. The order matters: compute HasChanges, rebuild errors, then set
        /// the save bar from the error count.
        /// </summary>
        private async void EvaluateCanSave()
        {
            Log.Debug("Evaluating if saving is possible now.");

            var currentSettings = GetUserSettingsFromView();

            this.HasChanges = !currentSettings.EqualsWithoutPassword(this._mostRecentSettings);

            Log.Debug("The result is {Value}", HasChanges);

            this.UpdateErrors();

            this._settingsWindowViewModel.IsSaveBarEnabled = ShouldSaveButtonBeEnabled();

            // After awaiting UIHelper.Thread, WPF's CommandManager is told to re-query CanExecute
            // on the commands, so that buttons reflect the new state.
            await UIHelper.Thread;
            CommandManager.InvalidateRequerySuggested();
        }

        protected override void OnUpdateErrors()
        {
            // Credentials are required only when authentication is usable and set to custom.
            // Example: ServerProxyType System with ProxyAuthenticationType Custom requires both
            // UserName and Password.
            if (this.IsProxyAuthenticationEnabled && this.IsCustomAuthenticationEnabled) {
                if (string.IsNullOrEmpty(this.UserName))
                    AddError(nameof(this.UserName), "User name can not be empty.");

                if (string.IsNullOrEmpty(this.Password))
                    AddError(nameof(this.Password), "Password can not be empty.");
            }

            if (this.IsCustomProxyServerEnabled) {
                if (string.IsNullOrEmpty(this.ServerIp))
                    AddError(nameof(this.ServerIp), "Host can not be empty.");

                // A null port gives a null string from ?.ToString(), which is reported as empty.
                // Otherwise the range 1 to 65535 applies. For example, 0 and 65536 fail, while
                // 8080 passes.
                if (string.IsNullOrEmpty(this.ServerPort?.ToString()))
                    AddError(nameof(this.ServerPort), "Port can not be empty and must be a numeric value.");
                else if (this.ServerPort < 1 || ServerPort > ushort.MaxValue)
                    AddError(nameof(this.ServerPort), $"The port number must be a value between 1 and {ushort.MaxValue}.");
            }
        }

        private bool ShouldSaveButtonBeEnabled()
        {
            // Saving is allowed only when the last error rebuild produced no errors. It does not
            // depend on HasChanges.
            return Errors.Count == 0;
        }

        private void SetupCheckstateUpdates()
        {
            var enableStateCandidates = new HashSet<string>() {
                nameof(ServerProxyType),
                nameof(ProxyAuthenticationType)
            };

            this.WhenPropertyChanged
                .Where(propertyName => enableStateCandidates.Contains(propertyName))
                .Subscribe(OnCheckStateUpdateRequired);
        }

        private void OnCheckStateUpdateRequired(string obj)
        {
            UpdateCheckStates();
        }

        private void UpdateCheckStates()
        {
            Log.Debug("Updating check states.");

            // Example: Custom enables proxy authentication and the custom server fields, System
            // enables only proxy authentication, and any other type disables both.
            this.IsProxyAuthenticationEnabled = ServerProxyType.In(ServerProxyType.System, ServerProxyType.Custom);
            this.IsCustomAuthenticationEnabled = ProxyAuthenticationType.In(ProxyAuthenticationType.Custom);
            this.IsCustomProxyServerEnabled = ServerProxyType.In(ServerProxyType.Custom);
        }

        #region IPartialViewModel

        /// <summary>
        /// Gets the display priority of this viewModel
        /// </summary>
        public override int Order => 0;

        #endregion

        #region Implementation of ISettingsTab

        /// <inheritdoc />
        public override async Task<bool> LoadAsync(bool firstTime)
        {
            try {
                // A failed load, including the case where the error dialog was shown, returns
                // false without evaluating.
                if (!await this.LoadAgentNetworkSettingsAsync())
                    return false;

                // This final evaluation runs after the baseline is set, so HasChanges starts out
                // false and the save bar reflects validation of the loaded values.
                EvaluateCanSave();

                return true;
            } catch (Exception ex) {
                Log.Error(ex, "Failed to load network settings");
                return false;
            }
        }

        #endregion

        private ICommand _saveCommand;

        /// <summary>
        /// Gets or sets a command that saves the current state of this viewModel to the agent
        /// </summary>
        public ICommand SaveCommand
        {
            get { return _saveCommand; }
            set { SetValue(ref _saveCommand, value); }
        }

        private ICommand _cancelCommand;

        /// <summary>
        /// Gets or sets a command that cancels the current state of this viewModel
        /// </summary>
        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set { SetValue(ref _cancelCommand, value); }
        }

        #region Change updates

        /// <summary>
        /// Gets whether the custom proxy authentication is usable.
        /// </summary>
        public bool IsCustomAuthenticationEnabled
        {
            get { return this._isCustomAuthenticationEnabled; }
            set { SetValue(ref this._isCustomAuthenticationEnabled, value); }
        }

        /// <summary>
        /// Gets whether the custom proxy is usable.
        /// </summary>
        public bool IsCustomProxyServerEnabled
        {
            get { return this._isCustomProxyServerEnabled; }
            set { SetValue(ref this._isCustomProxyServerEnabled, value); }
        }

        /// <summary>
        /// Gets whether any proxy authentication is usable.
        /// </summary>
        public bool IsProxyAuthenticationEnabled
        {
            get { return this._isProxyAuthenticationEnabled; }
            set { SetValue(ref this._isProxyAuthenticationEnabled, value); }
        }

        /// <summary>
        /// Gets or sets the UserName.
        /// </summary>
        [ValidationProperty]
        public string UserName
        {
            get { return this._userName; }
            set { SetValue(ref this._userName, value); }
        }

        /// <summary>
        /// Gets or sets the Password.
        /// </summary>
        [ValidationProperty]
        public string Password
        {
            get { return this._password; }
            set { SetValue(ref this._password, value); }
        }

        /// <summary>
        /// Gets or sets the ServerIp.
        /// </summary>
        [ValidationProperty]
        public string ServerIp
        {
            get { return this._serverIp; }
            set { SetValue(ref this._serverIp, value); }
        }

        /// <summary>
        /// Gets or sets the ServerPort.
        /// </summary>
        [ValidationProperty]
        public int? ServerPort
        {
            get { return this._serverPort; }
            set { SetValue(ref this._serverPort, value); }
        }

        /// <summary>
        /// Gets or sets the ProxyAuthenticationType.
        /// </summary>
        public ProxyAuthenticationType ProxyAuthenticationType
        {
            get { return this._proxyAuthenticationType; }
            set { SetValue(ref this._proxyAuthenticationType, value); }
        }

        /// <summary>
        /// Gets or sets the ServerProxyType.
        /// </summary>
        public ServerProxyType ServerProxyType
        {
            get { return this._serverProxyType; }
            set { SetValue(ref this._serverProxyType, value); }
        }

        #endregion

        #region INotifyChanges

        /// <summary>
        /// Gets the underlying observable to receive notifications.
        /// </summary>
        public System.IObservable<object> WhenChanged
        {
            get { return this._whenChanged; }
        }

        #endregion 

        #region IClosable

        /// <summary>
        /// Gets the underlying observable to receive close requests.
        /// </summary>
        public System.IObservable<object> WhenCloseRequested
        {
            get { return this._whenCloseRequested; }
        }

        /// <summary>
        /// Sends a close request for this viewModel
        /// </summary>
        public void Close()
        {
            this._whenCloseRequested.OnNext(this);
        }

        #endregion

        #region IRevertible

        /// <summary>
        /// Reverts to data loaded upon introduction
        /// of this viewModel or the most recent time
        /// SaveAsync was called.
        /// </summary>
        public override async Task OnRevertAsync()
        {
            // Reloads from the agent, which overwrites the fields and the baseline. Because the
            // properties change, the subscriptions re-run EvaluateCanSave.
            await this.LoadAgentNetworkSettingsAsync();
        }

        #endregion

        #region ICommitable

        /// <summary>
        /// Tries to save the viewModels state to the agent.
        /// </summary>
        public override async Task<bool> TryCommitChangesAsync(bool force)
        {
            try {
                Log.Debug("Saving changes to agent.");

                // The snapshot includes the current password and the converted enum values,
                // exactly as the change comparison builds it.
                var settings = GetUserSettingsFromView();
                
                // A false result from the provider is logged and reported as failure. Exceptions
                // are caught below and also return false, so callers only ever see a bool.
                if (!await this._settingsProvider.TransmitSettingsAsync(settings)) {
                    Log.Error("Failed to save settings.");
                    return false;
                }

                Log.Debug("Saving completed successfully.");
                
                return true;
            } catch (Exception ex) {
                Log.Error(ex, "Saving the network sessions failed.");

                Console.WriteLine(ex);

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Gets the order for committing changes of this instance.
        /// </summary>
        public override int CommitOrder => int.MinValue;
    }
}
