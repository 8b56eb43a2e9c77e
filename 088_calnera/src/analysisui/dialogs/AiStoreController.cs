/*
 * Drives the AI model store window: it lists locally downloaded model versions and, when allowed,
 * versions offered online, and turns user commands into download, cancel and delete requests
 * against the shared model support object. Each listed item carries a status that this class moves
 * between available, waiting, downloading, downloaded, failed and incompatible states, and
 * download events from the model support update those statuses by matching version id. Initialize
 * rebuilds the whole list and maps each kind of failure to a warning with a call-to-action;
 * Refresh, restarts and authentication property changes rerun it. Dispose drops the event
 * subscriptions made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using calnera.analysis;
using calnera.browser.cloud;
using BrowserControls;
using ContainerApps.AiModels.Data;
using ContainerApps.Containers;
using Refit;
using System.Collections.ObjectModel;
using calnera.visioncore;
using Vision.Wpf.Controls;
using MessageBox = System.Windows.MessageBox;

namespace calnera.analysisui.dialogs
{
    public class AiStoreController : IDisposable
    {
        private readonly AiStoreModel m_store;
        /// <summary>
        /// Taken from a shared provider; its queued and active downloads are read back whenever the
        /// list is rebuilt.
        /// </summary>
        private calnera.analysis.utils.AiModelSupport m_modelSource;

        private calnera.browser.cloud.IAuthenticationSupport? m_authSupport;

        public AiStoreModel StoreModel
        {
            get
            {
                return this.m_store;
            }
        }

        /// <summary>
        /// These texts are stored as the warning's call-to-action and compared again in
        /// AcknowledgeWarning, so editing one changes which action it triggers; the token and
        /// preferences texts both fall through to opening preferences.
        /// </summary>
        private const string CallToAction_Refresh = "Refresh";
        private const string CallToAction_Token = "Change access token";
        private const string CallToAction_Preferences = "Open preferences";
        private const string CallToAction_Login = "Login to calnera Cloud";

        public ICommand WarningAcknowledgeCommand { get; private set; }
        public ICommand DownloadSelectedItemsCommand { get; private set; }
        public ICommand RemoveSelectedItemsCommand { get; private set; }
        public ICommand DoModelActionCommand { get; private set; }
        public ICommand OpenPreferencesCommand { get; private set; }

        /// <summary>
        /// Commands are created before the store model, which receives this controller, and before
        /// any item model, since each item is handed DoModelActionCommand.
        /// </summary>
        public AiStoreController()
        {
            m_authSupport = VisionApplication.Current.GetApplicationService<IAuthenticationSupport>();
            m_authSupport.PropertyChanged += this.AuthSupport_PropertyChanged;

            WarningAcknowledgeCommand = RelayCommand.Create<string>((s) => this.AcknowledgeWarning(s));
            DownloadSelectedItemsCommand = RelayCommand.Create(this.DownloadSelectedItems);
            RemoveSelectedItemsCommand = RelayCommand.Create(this.RemoveSelectedItems);
            DoModelActionCommand = RelayCommand.Create<AiStoreItemModel>((m) => this.DoModelAction(m));
            OpenPreferencesCommand = RelayCommand.Create(this.OpenCalneraCloudPreferences);

            this.m_store = new AiStoreModel(this);
            this.m_modelSource = calnera.analysis.AiModelSupportProvider.AiModelSupport;
            this.m_modelSource.Restarted += AiModelSupportRestarted;
            this.m_modelSource.DownloadStarted += DownloadStarted;
            this.m_modelSource.DownloadProgress += DownloadProgress;
            this.m_modelSource.DownloadCompleted += DownloadCompleted;
        }

        public void Dispose()
        {
            if (m_authSupport != null)
            {
                m_authSupport.PropertyChanged -= this.AuthSupport_PropertyChanged;
            }
            this.m_modelSource.DownloadStarted -= DownloadStarted;
            this.m_modelSource.DownloadProgress -= DownloadProgress;
            this.m_modelSource.DownloadCompleted -= DownloadCompleted;
            this.m_modelSource.Restarted -= AiModelSupportRestarted;
        }

        /// <summary>
        /// The reload touches bound store state, so it is marshalled onto the UI thread with RunUI.
        /// </summary>
        private void AiModelSupportRestarted(object? sender, EventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                Refresh();
            });
        }

        /// <summary>
        /// Only an item still Waiting moves to Downloading; an item whose download was cancelled
        /// has already been set back to Available or Incompatible and stays there.
        /// </summary>
        private void DownloadStarted(object? sender, EventArgs e)
        {
            if (sender is AiModelVersion version)
            {
                var modelItem = this.m_store.StoreItems.FirstOrDefault((si) => si.ModelVersion.Id == version.Id);
                if (modelItem?.Status == AiModelStatus.Waiting)
                {
                    // Reset percentage and set status to downloading
                    modelItem.DownloadPercentage = 0;
                    modelItem.Status = AiModelStatus.Downloading;
                }
            }
        }

        /// <summary>
        /// Progress is applied only while the item is Downloading, so progress that arrives for a
        /// cancelled item is ignored.
        /// </summary>
        private void DownloadProgress(object? sender, calnera.analysis.utils.ModelDownloadProgressEventArgs e)
        {
            if (sender is AiModelVersion version)
            {
                var modelItem = this.m_store.StoreItems.FirstOrDefault((si) => si.ModelVersion.Id == version.Id);
                if (modelItem?.Status == AiModelStatus.Downloading)
                {
                    modelItem.DownloadPercentage = e.Percentage;
                }
            }
        }

        /// <summary>
        /// Success marks the item Downloaded at 100 percent and refreshes the filtered view; a
        /// failure marks DownloadFailed only if the item was still Downloading, so a cancel that
        /// already reset the status is not shown as a failure.
        /// </summary>
        private void DownloadCompleted(object? sender, calnera.analysis.utils.ModelDownloadEventArgs e)
        {
            BrowserUI.RunUI(new Action(() =>
            {
                if (sender is AiModelVersion version)
                {
                    var modelItem = this.m_store.StoreItems.FirstOrDefault((si) => si.ModelVersion.Id == version.Id);
                    if (modelItem is not null)
                    {
                        if (e.IsSuccessful)
                        {
                            modelItem.Status = AiModelStatus.Downloaded;
                            modelItem.DownloadPercentage = 100;
                            this.m_store.FilterCollection.Refresh();
                        }
                        else if (modelItem.Status == AiModelStatus.Downloading)
                        {
                            modelItem.Status = AiModelStatus.DownloadFailed;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Local versions start as Downloaded, or IncompatibleDownloaded when the model source says
        /// they cannot run; Initialize adds these first so AddOnlineModels can skip their ids.
        /// </summary>
        private async Task AddDownloadedModelsAsync(ICollection<AiStoreItemModel> items)
        {
            var localModels = await this.m_modelSource.GetLocallyAvailableModelVersionsAsync();
            foreach (var version in localModels)
            {
                var item = new AiStoreItemModel(this.DoModelActionCommand);
                item.Initialize(version.ParentModel, version);
                item.Status = AiModelStatus.Downloaded;
                if (!this.m_modelSource.IsModelVersionCompatible(version))
                {
                    item.Status = AiModelStatus.IncompatibleDownloaded;
                }
                items.Add(item);
            }
        }

        /// <summary>
        /// Adds store versions that match the supported schema and are not already listed, and
        /// restores queue state from the model source so the cancel action works on the real
        /// download.
        /// </summary>
        private async Task AddOnlineModels(ICollection<AiStoreItemModel> items)
        {
            var onlineModels = await this.m_modelSource.GetAvailableModelVersionsInStore();
            foreach (var version in onlineModels)
            {
                // Ignore versions in another API model schema format
                if (!this.m_modelSource.IsModelVersionSupported(version))
                {
                    continue;
                }

                var item = new AiStoreItemModel(this.DoModelActionCommand);
                item.Initialize(version.ParentModel, version);

                // Ignore versions that we already have locally
                if (items.Any((itm)=>itm.ModelVersion.Id == version.Id))
                {
                    continue;
                }
                
                if (!this.m_modelSource.IsModelVersionCompatible(version))
                {
                    item.Status = AiModelStatus.Incompatible;
                }

                // Queue state overrides Incompatible: a queued entry makes the item Waiting and
                // reuses the queued cancellation source, and the active download makes it
                // Downloading with the active source.
                var downloadInfo = this.m_modelSource.GetQueuedDownloadInfo(version);
                if (downloadInfo != null)
                {
                    item.Status = AiModelStatus.Waiting;
                    item.CancellationTokenSource = downloadInfo.Item2;
                }
                else if (this.m_modelSource.ActiveDownload?.Item1.Id == version.Id)
                {
                    item.Status = AiModelStatus.Downloading;
                    item.CancellationTokenSource = this.m_modelSource.ActiveDownload?.Item2 ?? item.CancellationTokenSource;
                }
                
                items.Add(item);
            }
        }

        /// <summary>
        /// Starts the model source on first use, then replaces StoreItems with a fresh collection
        /// before loading anything, so a failure leaves an empty list behind the warning. Online
        /// models require a signed-in user only when single sign-on is used; otherwise they are
        /// fetched directly.
        /// </summary>
        public async Task Initialize()
        {
            this.m_store.IsProgressBarIndeterminate = true;
            try
            {
                if (!this.m_modelSource.IsInitialized)
                {
                    await this.m_modelSource.StartAsync();
                }
                this.CheckLoginStatus();
                var items = new ObservableCollection<AiStoreItemModel>();
                this.m_store.StoreItems = items;

                // The start attempt can leave the source uninitialized; then only the general
                // warning is shown, and the finally block still marks the store initialized.
                if (!this.m_modelSource.IsInitialized)
                {
                    this.ShowGeneralDockerWarning();
                    return;
                }
                
                await AddDownloadedModelsAsync(items);

                // Add online models if possible
                if (this.m_store.UseSingleSignOn)
                {
                    if (m_authSupport is null || !m_authSupport.IsAuthenticated)
                    {
                        this.ShowLoginWarning();
                    }
                    else
                    {
                        await AddOnlineModels(items);
                    }
                }
                else
                {
                    await AddOnlineModels(items);
                }
            }
            catch (TimeoutException)
            {
                this.ShowGeneralDockerWarning();
            }
            catch (ApiException apiException)
            {
                // A rejected store request is treated as an authentication problem: with single
                // sign-on the user is asked to log in, otherwise to replace the access token.
                Log4NetCompatibility.Debug(LogManager.GetLogger(typeof(calnera.analysis.utils.AiModelSupport)), "Accessing AI Model Store failed!", apiException);
                if (this.m_store.UseSingleSignOn)
                {
                    this.ShowLoginWarning();
                }
                else
                {
                    this.ShowTokenWarning();
                }
            }
            catch (HttpRequestException httpException)
            {
                Log4NetCompatibility.Error(LogManager.GetLogger(typeof(calnera.analysis.utils.AiModelSupport)), "Network error while accessing AI Model Store", httpException);
                this.ShowWarning("A network error occurred", callToActionText: CallToAction_Refresh);
            }
            catch (ContainerException containerException)
            {
                Log4NetCompatibility.Error(LogManager.GetLogger(typeof(calnera.analysis.utils.AiModelSupport)), "Querying available models failed!", containerException);
                this.ShowWarning("Unable to communicate with your Docker environment", containerException.Message, CallToAction_Refresh);
            }
            catch (Exception exception)
            {
                Log4NetCompatibility.Error(LogManager.GetLogger(typeof(calnera.analysis.utils.AiModelSupport)), "Querying available models failed!", exception);
                this.ShowWarning("Unable to communicate with your Docker environment", "Check the error log for more details", CallToAction_Refresh);
            }
            finally
            {
                // Runs after success and after every handled failure, so the progress bar stops
                // and the filter is re-evaluated against the new list.
                this.m_store.FilterCollection.Refresh();
                this.m_store.IsProgressBarIndeterminate = false;
                this.m_store.IsInitialized = true;
            }
        }

        private void ShowGeneralDockerWarning()
        {
            this.ShowWarning("Unable to communicate with Docker. \r\nMake sure your Docker environment is running.",
                "To download and use Al instance segmentation models from ZENLELIO calnera Cloud you need a running Docker environment.",
                callToActionText: CallToAction_Preferences);
        }

        /// <summary>
        /// Also clears IsLoggedIn so the view shows the missing sign-in at once.
        /// </summary>
        private void ShowLoginWarning()
        {
            this.m_store.IsLoggedIn = false;
            this.ShowWarning("calnera Cloud login needed",
                "To download and use Al models from ZENLELIO calnera Cloud, you need to authenticate yourself with your calnera Cloud credentials.",
                callToActionText: CallToAction_Login);
        }

        private void ShowTokenWarning()
        {
            this.ShowWarning("Access token is invalid or expired", 
                "To download and use Al models from ZENLELIO calnera Cloud, you need to authenticate yourself with an access token.",
                callToActionText: CallToAction_Token);
        }

        /// <summary>
        /// An uninitialized source is restarted rather than reloaded, leaving the reload to the
        /// Restarted handler when that event is raised; an initialized source is refreshed
        /// directly.
        /// </summary>
        internal void RestartIfNotInitialized()
        {
            if (!this.m_modelSource.IsInitialized)
            {
                this.m_modelSource.RestartAsync();
            }
            else
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Hides any current warning first so a failure during the reload shows its own warning.
        /// </summary>
        private async void Refresh()
        {
            this.HideWarning();
            this.CheckLoginStatus();
            await this.Initialize();
        }

        /// <summary>
        /// Setting ShowWarning to false before filling the texts and back to true makes the flag
        /// change even when a warning is already visible, so the view picks up the new one.
        /// </summary>
        private void ShowWarning(string warningText, string? detailsText = null, string? callToActionText = CallToAction_Refresh) 
        {
            this.m_store.ShowWarning = false;
            this.m_store.WarningHeadline = warningText;
            this.m_store.WarningText = detailsText;
            this.m_store.WarningCallToAction = callToActionText;
            this.m_store.ShowWarning = true;
        }
        
        private void HideWarning()
        {
            this.m_store.ShowWarning = false;
        }
        
        /// <summary>
        /// Any text other than the refresh and login texts, including the empty default, opens the
        /// preferences page.
        /// </summary>
        private void AcknowledgeWarning(string callToAction = "")
        {
            if (callToAction.Equals(CallToAction_Refresh))
            {
                Refresh();
            }
            else if (callToAction.Equals(CallToAction_Login))
            {
                this.Login();
            }
            else
            {
                this.OpenCalneraCloudPreferences();
            }
        }

        /// <summary>
        /// Only items actually on disk are removed, one after another; the selection is then
        /// cleared by assigning a new list and the filtered view refreshed.
        /// </summary>
        private async void RemoveSelectedItems()
        {
            var modelsToRemove = this.m_store.SelectedItems.Cast<AiStoreItemModel>()
                .Where(m => m.Status == AiModelStatus.Downloaded || m.Status == AiModelStatus.IncompatibleDownloaded);

            foreach (var model in modelsToRemove)
            {
                await RemoveModelVersion(model);
            }

            this.m_store.SelectedItems = new List<object>();
            this.m_store.FilterCollection.Refresh();
        }

        /// <summary>
        /// The status switches to Available or Incompatible before the delete so the item looks
        /// removed at once; if deleting fails it is set back to Downloaded and the user is pointed
        /// to the log. Versions the source refuses to delete are reported as in use.
        /// </summary>
        private async Task RemoveModelVersion(AiStoreItemModel container)
        {
            if (this.m_modelSource.CanDeleteModelVersion(container.ModelVersion))
            {
                if (this.m_modelSource.IsModelVersionCompatible(container.ModelVersion))
                {
                    container.Status = AiModelStatus.Available;
                }
                else
                {
                    container.Status = AiModelStatus.Incompatible;
                }

                var success = await this.m_modelSource.DeleteLocalModelVersionAsync(container.ModelVersion);
                if (!success)
                {
                    container.Status = AiModelStatus.Downloaded;
                    MessageBox.Show("The selected model version " + container.Name +
                        " cannot be deleted, check the error log for more info.",
                        "Model deletion failed", MessageBoxButton.OK);
                }
            }
            else
            {
                MessageBox.Show("The selected model version " + container.Name + " cannot be deleted as it is currently in use.",
                    "Model deletion failed", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Queues selected items that are Available or DownloadFailed; Incompatible items are
        /// queued only through the per-item action. Processing is started here only when no
        /// download is active.
        /// </summary>
        private void DownloadSelectedItems()
        {
            var models = this.m_store.SelectedItems.Cast<AiStoreItemModel>()
                .Where(m => m.Status == AiModelStatus.Available || m.Status == AiModelStatus.DownloadFailed);

            foreach (var model in models)
            {
                this.AddToQueue(model);
            }

            if (this.m_modelSource.ActiveDownload == null)
            {
                DownloadModels();
            }

            this.m_store.SelectedItems = new List<object>();
        }

        /// <summary>
        /// Lets commands start queue processing without awaiting it.
        /// </summary>
        private async void DownloadModels()
        {
            await this.m_modelSource.StartDownloadsAsync();
        }

        /// <summary>
        /// Per-item button: available, failed or incompatible items are queued, waiting or
        /// downloading ones are cancelled, downloaded ones are deleted; any other status throws.
        /// </summary>
        private async void DoModelAction(AiStoreItemModel? model)
        {
            if (model is not null)
            {
                switch (model.Status)
                {
                    case AiModelStatus.Available:
                    case AiModelStatus.DownloadFailed:
                    case AiModelStatus.Incompatible:
                        AddToQueue(model);
                        if (this.m_modelSource.ActiveDownload == null)
                        {
                            DownloadModels();
                        }
                        break;
                    case AiModelStatus.Waiting:
                    case AiModelStatus.Downloading:
                        // The status is reset before cancelling so the completion handler does not
                        // record this cancel as a failure.
                        if (this.m_modelSource.IsModelVersionCompatible(model.ModelVersion))
                        {
                            model.Status = AiModelStatus.Available;
                        }
                        else
                        {
                            model.Status = AiModelStatus.Incompatible;
                        }
                        model.CancellationTokenSource.Cancel();
                        // A cancelled token source stays cancelled, so the item gets a fresh one
                        // for any later download.
                        model.CancellationTokenSource = new CancellationTokenSource();
                        break;
                    case AiModelStatus.Downloaded:
                    case AiModelStatus.IncompatibleDownloaded:
                        await RemoveModelVersion(model);
                        this.m_store.FilterCollection.Refresh();
                        break;
                    default:
                        throw new Exception("AI Store Item action button in an unknown state.");
                }

                // Reassigning a copy after removing the item replaces the selection instance
                // instead of only changing its contents.
                this.m_store.SelectedItems.Remove(model);
                this.m_store.SelectedItems = this.m_store.SelectedItems.ToList();
            }
        }

        /// <summary>
        /// Status becomes Waiting before AddDownload so the item already shows as queued; if the
        /// source rejects the entry it becomes DownloadFailed. Items in any other state are left
        /// unchanged.
        /// </summary>
        private void AddToQueue(AiStoreItemModel item)
        {
            if (item.Status == AiModelStatus.Available || item.Status == AiModelStatus.DownloadFailed ||
                item.Status == AiModelStatus.Incompatible)
            {
                item.Status = AiModelStatus.Waiting;
                if (!this.m_modelSource.AddDownload(item.ModelVersion, item.CancellationTokenSource))
                {
                    item.Status = AiModelStatus.DownloadFailed;
                }
            }
        }

        public void OpenCalneraCloudPreferences()
        {
            BrowserUI.PreferencePageRegistry.ShowPreferencesDialog("calnera Cloud");
        }

        /// <summary>
        /// A login is attempted only when an authentication service exists and reports not
        /// authenticated; a false result shows an error box.
        /// </summary>
        private async void Login()
        {
            this.HideWarning();
            CheckLoginStatus();
            if (m_authSupport is not null && !m_authSupport.IsAuthenticated)
            {
                var success = await m_authSupport.LoginAsync(default);
                if (success == false)
                {
                    MessageBox.Show("Could not login to calnera Cloud.", "Login failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Without an authentication service the store shows logged out with an empty user name.
        /// </summary>
        public void CheckLoginStatus()
        {
            this.m_store.IsLoggedIn = m_authSupport?.IsAuthenticated ?? false;
            this.m_store.UserName = m_authSupport?.Username ?? string.Empty;
        }

        /// <summary>
        /// Any property change of the authentication service reloads the whole store, so logging in
        /// or out refreshes the list and warnings.
        /// </summary>
        private void AuthSupport_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            this.Refresh();
        }
    }
}
