using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Extensions;
using Zenlelio.PA.App.UI.ViewModels.Features.LicenseList;
using Zenlelio.PA.App.UI.ViewModels.Features.Legal;
using Zenlelio.PA.App.UI.ViewModels.Helpers;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.Toolkit.Common.Utility;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Settings
{
    /// <summary>
    ///     ViewModel for the settings pane.
    /// </summary>
    [RegisterAs(InjectionType.Singleton, typeof(SettingsWindowViewModel))]
    public class SettingsWindowViewModel : WindowViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger("SettingsWindowViewModel");

        private readonly IPlatformObserver _platformObserver;
        private readonly IUserChoiceManager _userChoiceManager;

        private readonly ISettingsTabProvider _settingsTabProvider;

        /// <summary>
        ///     Provides settings tabs for the UI.
        /// </summary>
        private readonly Lazy<IEnumerable<ISettingsTab>> _settingsTabs;

        private bool _anyTabHasChanges;

        private OkCancelRememberDialogViewModel _customerCompletionViewModel;

        /// <summary>
        ///     Command to save any changes made in the settings window.
        /// </summary>
        private IAsyncCommand<object> _saveCommand;

        /// <summary>
        ///     Command to cancel any changes made in the settings window.
        /// </summary>
        private ICommand _cancelCommand;

        /// <summary>
        ///     Indicates whether the save bar is enabled or not.
        /// </summary>
        private bool _isSaveBarEnabled;

        /// <summary>
        ///     Indicates whether the license overview is visible.
        /// </summary>
        private bool _isLicenseOverviewOpen;

        /// <summary>
        ///     ViewModel for the license overview.
        /// </summary>
        private LicenseOverviewViewModel _licenseOverview;

        /// <summary>
        ///     Options to select for tabs in the settings window.
        /// </summary>
        private ObservableCollection<ITabItem> _tabOptions;

        /// <summary>
        ///     Command to handle close gestures on the settings page or open tab.
        /// </summary>
        private ICommand _closeCommand;

        /// <summary>
        ///     Command to move to the next tab.
        /// </summary>
        private ICommand _nextTabCommand;

        /// <summary>
        ///     Command to move to the previous tab.
        /// </summary>
        private ICommand _previousTabCommand;

        /// <summary>
        ///     Command to toggle the license overview on and off.
        /// </summary>
        private ICommand _toggleLicenseOverviewCommand;

        /// <summary>
        ///     Command to open the help view.
        /// </summary>
        private ICommand _openHelpCommand;

        /// <summary>
        ///     Command to reload the settings.
        /// </summary>
        private ICommand _reloadCommand;

        /// <summary>
        ///     Gets a value indicating whether something failed to load.
        /// </summary>
        private bool _isLoadFailed;

        /// <summary>
        ///     Provides the settings tabs base on the DI configuration.
        /// </summary>
        private IEnumerable<ISettingsTab> ProvideSettingsTabs()
        {
            return _settingsTabProvider.GetTabs();
        }

        /// <summary>
        ///     Gets or sets the state of the tab loaders.
        /// </summary>
        private LoadState _tabLoaderState = new LoadState();

        /// <summary>
        ///     Initializes a new instance of the <see cref="SettingsWindowViewModel"/> class.
        /// </summary>
        /// <param name="loader">
        ///     The loader.
        /// </param>
        /// <param name="platformObserver">
        ///     The observer to use to determine whether the license overview should be shown or not.
        /// </param>
        /// <param name="userChoiceManager">
        ///     Manages user choices.
        /// </param>
        /// <param name="settingsTabProvider">
        ///     Provides the settings tabs from the DI configuration.
        /// </param>
        /// <param name="windowService">
        ///     The window service to handle window instantiation.
        /// </param>
        public SettingsWindowViewModel(
            ILoader loader,
            IPlatformObserver platformObserver,
            IUserChoiceManager userChoiceManager,
            ISettingsTabProvider settingsTabProvider,
            IWindowService windowService) : base(loader, windowService)
        {
            _platformObserver = platformObserver ?? throw new ArgumentNullException(nameof(platformObserver));
            _userChoiceManager = userChoiceManager ?? throw new ArgumentNullException(nameof(userChoiceManager));

            _settingsTabProvider = settingsTabProvider ?? throw new ArgumentNullException(nameof(settingsTabProvider));
            // Tabs are created once, on first use. Every later read, whether for save, revert or
            // enabled state, sees the same instances.
            _settingsTabs = new Lazy<IEnumerable<ISettingsTab>>(ProvideSettingsTabs);

            // The CanExecute predicate is always true, so the save can start even while another
            // save is still running.
            SaveCommand = new TaskCommand(SaveExecute, _ => true);
            CancelCommand = new TaskCommand(CancelExecute);
            NextTabCommand = new TaskCommand(NextTabExecute);
            PreviousTabCommand = new TaskCommand(PreviousTabExecute);
            ReloadCommand = new TaskCommand(ReloadExecute);

            IsSaveBarEnabled = true;

            CustomerCompletionViewModel = SetupCompletionDialog();

            // The subscription is never disposed. Its callback evaluates _settingsTabs, so the
            // first notification may create the tabs before GenerateTabOptions does.
            _platformObserver.WhenPlatformConnectedChanged.Subscribe(UpdateTabEnabledState);
        }

        /// <summary>
        ///     Updates the <see cref="ISettingsTab.IsEnabled"/> property for tabs that need it.
        /// </summary>
        /// <param name="connected">
        ///     <c>true</c> if the console is connected.
        /// </param>
        private void UpdateTabEnabledState(bool connected)
        {
            Log.Debug("Observed platform changed. Connected: {Value}", connected);
            // The tabs are materialised once because the provider sequence is enumerated lazily.
            // This array is taken from the same Lazy instance that TabOptions uses, so enabling a
            // tab here affects the displayed tab.
            var tabs = _settingsTabs.Value.ToArray();
            var termsAndConditionsTab = tabs.OfType<TermsAndConditionsContentViewModel>().FirstOrDefault();
            if (termsAndConditionsTab != null)
            {
                termsAndConditionsTab.IsEnabled = connected;
            }

            var customerAndSystemInfoTab = tabs.OfType<CustomerInformationViewModel>().FirstOrDefault();
            if (customerAndSystemInfoTab != null)
            {
                customerAndSystemInfoTab.IsEnabled = connected;
            }
        }

        /// <summary>
        ///     Executes the reload command.
        /// </summary>
        /// <param name="arg">
        ///     The argument.
        /// </param>
        private async Task ReloadExecute(object arg)
        {
            await LoadAsync(false);
        }

        /// <summary>
        ///     Sets up the customer completion dialog.
        /// </summary>
        /// <returns>
        ///     An instance with event handlers set up.
        /// </returns>
        private OkCancelRememberDialogViewModel SetupCompletionDialog()
        {
            var completionViewModel = new OkCancelRememberDialogViewModel();

            completionViewModel.WhenOk.Subscribe(model =>
            {
                // The Remember flag is stored for both OK and Cancel. Once it is set,
                // WhenCompletionRequested no longer shows this dialog.
                _userChoiceManager.SkipCustomerInformationCompletion = model.Remember;
                _userChoiceManager.Save();

                // If there is no customer information tab, FirstOrDefault returns null and
                // MoveCurrentTo(null) clears the current selection.
                var customerInformationTab = TabOptions.OfType<CustomerInformationViewModel>().FirstOrDefault();
                TabOptions.AsCollectionView().MoveCurrentTo(customerInformationTab);
                completionViewModel.IsVisible = false;
            });

            // This handler is async void. An exception thrown by the save is not observed by the
            // subject, and Close runs only after the save completes. Because the save is forced, a
            // tab's validation state may not block the commit.
            completionViewModel.WhenCancel.Subscribe(async model =>
            {
                _userChoiceManager.SkipCustomerInformationCompletion = model.Remember;
                _userChoiceManager.Save();

                completionViewModel.IsVisible = false;

                // The forced save closes the window itself when every commit succeeds. The Close
                // call below then runs a second time.
                await SaveCommand.ExecuteAsync(true);

                Close();
            });

            completionViewModel.WhenClose.Subscribe(model =>
            {
                completionViewModel.IsVisible = false;
            });
            return completionViewModel;
        }

        /// <summary>
        ///     Moves to the previous tab.
        /// </summary>
        /// <param name="arg">
        ///     The argument.
        /// </param>
        /// <returns>
        ///     A task.
        /// </returns>
        private Task PreviousTabExecute(object arg)
        {
            ICollectionView currentCollectionView = TabOptions.AsCollectionView();
            // Moving back from the first tab moves before the start, so the selection is returned
            // to the first tab.
            if (!currentCollectionView.MoveCurrentToPrevious())
            {
                currentCollectionView.MoveCurrentToFirst();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        ///     Moves to the next tab.
        /// </summary>
        /// <param name="arg">
        ///     The argument.
        /// </param>
        /// <returns>
        ///     A task.
        /// </returns>
        private Task NextTabExecute(object arg)
        {
            ICollectionView currentCollectionView = TabOptions.AsCollectionView();
            // Navigation clamps at the ends instead of wrapping around. MoveCurrentToNext on the
            // last item moves past the end, so the selection is brought back to the last tab.
            if (!currentCollectionView.MoveCurrentToNext())
            {
                currentCollectionView.MoveCurrentToLast();
            }

            return Task.CompletedTask;
        }

        public bool AnyTabHasChanges
        {
            get => _anyTabHasChanges;
            set
            {
                SetValue(ref _anyTabHasChanges, value);
            }
        }

        /// <summary>
        ///     Reverts changes done on any model.
        /// </summary>
        /// <param name="arg">
        ///     Not used.
        /// </param>
        private async Task CancelExecute(object arg)
        {
            Log.Debug("Reverting changes on settings tabs.");

            try
            {
                // Tabs are reverted one at a time. The first failure stops the remaining tabs from
                // reverting, but the window still closes.
                foreach (var tab in _settingsTabs.Value)
                {
                    await tab.RevertAsync();
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "An error occured while reverting the tabs");
            }
            

            Close();
        }

        /// <summary>
        ///     Initiates the save process for tabs.
        /// </summary>
        /// <param name="arg">
        ///     If <c>true</c>, forces the command to save.
        /// </param>
        /// <returns>
        ///     A task.
        /// </returns>
        private async Task SaveExecute(object arg)
        {
            Log.Info("Saving settings.");
            // Errors are refreshed on every tab, including disabled ones, before anything commits.
            UpdateErrors();
            // Only a boxed bool true forces the save. Any other argument, including null or a
            // non-bool value, means false.
            var forceSave = (arg as bool?) ?? false;
            Log.Debug("User requested save.");
            bool anyCommitFailed = false;

            Log.Debug("Committing changes according to descending order of {Name}.", nameof(ISettingsTab.CommitOrder));
            using (TabLoaderState.LoadSession())
            {
                TabLoaderState.Message = "Saving settings ...";

                // Execute changes first to get rid of validation errors interrupting us.
                foreach (var item in _settingsTabs.Value.OrderByDescending(d => d.CommitOrder))
                {
                    Log.Debug("Commiting changes for tab {Name}", item.GetType());
                    // Disabled tabs are skipped entirely. When the platform is disconnected, the
                    // terms and customer information tabs are never committed and cannot fail the
                    // save.
                    if (item.IsEnabled)
                    {
                        // NetworkSettingsViewModel gets a 5 second pause before its commit and
                        // every other tab gets zero. Because the tabs commit one after another,
                        // this pause also delays every tab with a lower CommitOrder.
                        await Task.Delay(GetCommitDelay(item));
                        Log.Debug("Commiting changes for {Name} with forceSave: {Save}", item.GetType(), forceSave);

                        if (!await item.TryCommitChangesAsync(forceSave))
                        {
                            Log.Debug("Commiting failed for {Name}", item.GetType());
                            anyCommitFailed = true;
                        }
                    }
                }
            }
            

            // The window stays open if any enabled tab failed to commit, so the user can see and
            // correct that tab. Tabs that committed before the failure stay committed.
            if (!anyCommitFailed)
            {
                Log.Info("Saving changes succeeded");
                Close();
            }
        }

        /// <summary>
        ///     Gets the delay before commiting.
        /// </summary>
        /// <param name="tab">
        ///     The tab.
        /// </param>
        /// <returns>
        ///     A delay to await. For <see cref="NetworkSettingsViewModel"/> it is 5 seconds.
        /// </returns>
        private TimeSpan GetCommitDelay(ISettingsTab tab)
        {
            if (tab is NetworkSettingsViewModel)
            {
                return TimeSpan.FromSeconds(5);
            }

            return TimeSpan.FromMilliseconds(0);
        }

        private void UpdateErrors()
        {
            foreach (var tab in _settingsTabs.Value)
            {
                tab.UpdateErrors();
            }
        }

        /// <summary>
        /// Gets a sequence of tab items, ordered by the <see cref="ISettingsTab.Order"/>.
        /// </summary>
        /// <returns>
        /// a sequence of tab items, ordered by the <see cref="ISettingsTab.Order"/>.
        /// </returns>
        private IEnumerable<ITabItem> GetTabItems()
        {
            // Tabs are displayed in ascending Order, which is independent of CommitOrder, the
            // order used for saving.
            foreach (var item in _settingsTabs.Value.OrderBy(d => d.Order))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Generates tab options.
        /// </summary>
        private async Task GenerateTabOptions()
        {
            // This switches to the UI thread because TabOptions is bound to the view.
            await UIHelper.Thread;
            TabOptions.Clear();
            foreach (var item in GetTabItems())
            {
                TabOptions.Add(BindTabHandlers(item));
            }

            // The collection view may be null, in which case no tab is selected.
            TabOptions.AsCollectionView()?.MoveCurrentToFirst();
        }

        /// <summary>
        ///     Binds handlers and additional logic to a tab.
        /// </summary>
        /// <param name="tab">
        ///     The tab to bind.
        /// </param>
        /// <returns>
        ///     The tab.
        /// </returns>
        private ITabItem BindTabHandlers(ITabItem tab)
        {
            if (tab is IClosable closeable)
            {
                // Any tab can close the whole window, and the close bypasses the save and revert
                // logic.
                closeable.WhenCloseRequested.Subscribe(source =>
                {
                    Close();
                });
            }

            if (tab is ISettingsTab settingsTab)
            {
                settingsTab.WhenHasChangesChanged.Subscribe(value =>
                {
                    // The flag is recomputed from all tabs rather than taken from the event value.
                    // One tab going clean must not hide changes that are still pending in another
                    // tab.
                    AnyTabHasChanges = _settingsTabs.Value.Any(any => any.HasChanges) ;
                });
            }

            // The null-conditional is needed because a null tab reaches this line after the type
            // checks. Nothing here unsubscribes, so each call to this method adds another set of
            // handlers.
            tab?.WhenFocusRequested.Subscribe(item => TabOptions.AsCollectionView()?.MoveCurrentTo(item));

            if (tab is CustomerInformationViewModel customerInformationTab)
            {
                customerInformationTab.WhenCompletionRequested.Subscribe(dir =>
                {
                    // The dialog is shown only while the stored choice does not skip it. Setting
                    // the choice can therefore hide a dialog that is already open.
                    CustomerCompletionViewModel.IsVisible = !_userChoiceManager.SkipCustomerInformationCompletion;
                });
            }

            return tab;
        }

        public OkCancelRememberDialogViewModel CustomerCompletionViewModel
        {
            get => _customerCompletionViewModel;
            set
            {
                SetValue(ref _customerCompletionViewModel, value);
            }
        }

        /// <summary>
        /// Gets or sets a command that saves the changes of the settings.
        /// </summary>
        public IAsyncCommand<object> SaveCommand
        {
            get => _saveCommand;
            set
            {
                SetValue(ref _saveCommand, value);
            }
        }

        /// <summary>
        /// Gets or sets a command that cancels changes on settings.
        /// </summary>
        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                SetValue(ref _cancelCommand, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the save bar is enabled.
        /// </summary>
        public bool IsSaveBarEnabled
        {
            get => _isSaveBarEnabled;
            set
            {
                SetValue(ref _isSaveBarEnabled, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the license overview is open.
        /// </summary>
        public bool IsLicenseOverviewOpen
        {
            get => _isLicenseOverviewOpen;
            set
            {
                SetValue(ref _isLicenseOverviewOpen, value);
            }
        }

        /// <summary>
        /// Gets or sets the view model for the license overview.
        /// </summary>
        public LicenseOverviewViewModel LicenseOverview
        {
            get => _licenseOverview;
            set
            {
                SetValue(ref _licenseOverview, value);
            }
        }

        /// <summary>
        /// Gets or sets the options for the settings tabs.
        /// </summary>
        public ObservableCollection<ITabItem> TabOptions
        {
            // TabOptions is created on first read, so it is never null. GenerateTabOptions can
            // clear and refill it without assigning a new collection.
            get => _tabOptions ?? (_tabOptions = new ObservableCollection<ITabItem>());
            set
            {
                SetValue(ref _tabOptions, value);
            }
        }

        /// <summary>
        /// Gets or sets the command that closes the <see cref="SettingsWindowViewModel"/>.
        /// </summary>
        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                SetValue(ref _closeCommand, value);
            }
        }

        /// <summary>
        /// Gets or sets a command that moves to the next tab in the settings window.
        /// </summary>
        public ICommand NextTabCommand
        {
            get => _nextTabCommand;
            set
            {
                SetValue(ref _nextTabCommand, value);
            }
        }

        /// <summary>
        /// Gets or sets a command that moves to the previous tab in the settings window.
        /// </summary>
        public ICommand PreviousTabCommand
        {
            get => _previousTabCommand;
            set
            {
                SetValue(ref _previousTabCommand, value);
            }
        }

        /// <summary>
        /// Gets or sets a command that toggles the license overview panel.
        /// </summary>
        public ICommand ToggleLicenseOverviewCommand
        {
            get => _toggleLicenseOverviewCommand;
            set
            {
                SetValue(ref _toggleLicenseOverviewCommand, value);
            }
        }

        /// <summary>
        /// Gets or sets a command that opens the help view.
        /// </summary>
        public ICommand OpenHelpCommand
        {
            get => _openHelpCommand;
            set
            {
                SetValue(ref _openHelpCommand, value);
            }
        }

        /// <summary>
        /// Gets or sets the command that reloads the window contents.
        /// </summary>
        public ICommand ReloadCommand
        {
            get => _reloadCommand;
            set
            {
                SetValue(ref _reloadCommand, value);
            }
        }

        /// <summary>
        /// Gets or sets the state of the tab loaders.
        /// </summary>
        public LoadState TabLoaderState
        {
            get => _tabLoaderState;

            set
            {
                SetValue(ref _tabLoaderState, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether something failed to load.
        /// </summary>
        public bool IsLoadFailed
        {
            get => _isLoadFailed;
            set
            {
                SetValue(ref _isLoadFailed, value);
            }
        }

        /// <summary>
        /// Closes the window.
        /// </summary>
        /// <param name="sender">
        /// the sender.
        /// </param>
        /// <param name="forceClose">
        /// not used.
        /// </param>
        public void CloseWindow(object sender, EventArgs forceClose)
        {
            Close();
        }

        /// <summary>
        /// Loads or reloads the contents of this VM.
        /// </summary>
        /// <param name="firstTime">
        /// if <c>true</c>, this is the first time the window is loaded. To apply more one-time setup logic, use this.
        /// </param>
        /// <returns>
        /// <c>true</c> if the load was successful.
        /// </returns>
        public override async Task<bool> LoadAsync(bool firstTime)
        {
            IsLoadFailed = false;

            var result = await TryLoadModelsAsync(firstTime);
            
            // IsLoadFailed is cleared before loading and set from the result, so a successful
            // reload hides an earlier failure.
            IsLoadFailed = !result;

            return !IsLoadFailed;
        }

        private async Task<bool> TryLoadModelsAsync(bool firstTime)
        {
            try
            {
                if (firstTime)
                {
                    OpenHelpCommand = new TaskCommand(OpenHelpExecute);
                    CloseCommand = new TaskCommand(CloseExecute);
                    ToggleLicenseOverviewCommand = new TaskCommand(ToggleLicenseOverviewExecute);
                    LicenseOverview = new LicenseOverviewViewModel();

                    // we need to call this only the first time, as the tabs themselves will be updated from the same source later.
                    await GenerateTabOptions();
                }

                if (!await LoadTabsAsync())
                {
                    Log.Error("An error occured during the load process for tabs.");
                    return false;
                }

                // The license overview is loaded only after all tabs have loaded successfully.
                if (!await Loader.LoadAsync(_licenseOverview))
                {
                    Log.Error("An error occured during the load process of the license model.");
                    return false;
                }

                return true;
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Loading failed.");
                return false;
            }
        }

        private async Task<bool> LoadTabsAsync()
        {
            try
            {
                Log.Debug("Loading tabs.");

                using (TabLoaderState.LoadSession())
                {
                    TabLoaderState.Message = "Loading agent settings";

                    // A fixed half-second delay is applied to every load and reload, while the
                    // loading message is shown.
                    await Task.Delay(500);

                    // The private field is read directly here. TabOptions was already created
                    // during the first load, because GenerateTabOptions goes through the property.
                    // If the field were still null, this loop would throw and the method would
                    // return false.
                    foreach (var tab in _tabOptions)
                    {
                        if (tab is ILoadable tabModel)
                        {
                            // Loading stops at the first tab that fails. The remaining tabs and
                            // the license overview stay unloaded.
                            if (!await Loader.LoadAsync(tabModel))
                            {
                                Log.Error("Failed to load tab {Name}", tab.HeaderText);
                                return false;
                            }
                        }
                    }
                }
                
                Log.Debug("Loaded tabs.");

                return true;
            }
            catch (Exception exception)
            {
                Log.Error(exception, "failed to load settings window.");
                return false;
            }
        }

        /// <summary>
        ///     Toggles the visibility of the license overview pane.
        /// </summary>
        /// <param name="arg">
        ///     The argument.
        /// </param>
        private Task ToggleLicenseOverviewExecute(object arg)
        {
            IsLicenseOverviewOpen = !IsLicenseOverviewOpen;
            return Task.CompletedTask;
        }

        /// <summary>
        ///     Opens the help view.
        /// </summary>
        /// <param name="arg">
        ///     The argument.
        /// </param>
        private Task OpenHelpExecute(object arg)
        {
            // Help is shown in the license overview pane, and this always opens that pane instead
            // of toggling it.
            IsLicenseOverviewOpen = true;

            return Task.CompletedTask;
        }

        /// <summary>
        ///     Closes any currently open panes or the window if no panes are open.
        /// </summary>
        /// <param name="arg">
        ///     Not used.
        /// </param>
        private Task CloseExecute(object arg)
        {
            // Only one layer is closed per gesture: the license overview first, then the
            // completion dialog, and the window only when neither is open.
            if (IsLicenseOverviewOpen)
            {
                IsLicenseOverviewOpen = false;
            }
            else if (CustomerCompletionViewModel.IsVisible)
            {
                CustomerCompletionViewModel.IsVisible = false;
            }
            else
            {
                Close();
            }

            return Task.CompletedTask;
        }
    }
}
