/*
 * View model for the AI model preference page. It loads stored AI model and Docker settings into
 * bindable properties, follows login state from the application's authentication service,
 * validates edits and writes them back on save. Every edited setter ends in ValidateSettings,
 * which marks the model dirty, clears the last test result and recomputes IsValid and
 * CanResetValues. The folder and URL setters first record field errors that feed HasErrors.
 * SaveSettingsAsync copies the values into the AiModelPreferences object and starts a restart of
 * AI model support, and TestConnection awaits that restart before probing the model store and
 * Docker. The constructor loads settings before subscribing to authentication changes, and Dispose
 * removes that subscription.
 */
using calnera.analysis;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.browser.cloud;
using calnera.visioncore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Vision.Wpf.Controls;
using Window = System.Windows.Window;

namespace calnera.analysisui.preferences
{
    internal class AiModelPreferenceModel : DataErrorInfoModel, IDisposable
    {
        private IAuthenticationSupport m_authSupport;

        /// <summary>
        /// Held as an int so it can be bound directly; its values are the casts of the DockerMode
        /// enum, and IsRemote compares it against the Remote member.
        /// </summary>
        private int m_dockerMode;
        private string m_destination;
        private string m_accessToken;
        private string m_remoteDockerUrl;

        private bool m_isDirty;
        private bool m_isValid;
        private bool m_canResetValues;

        private bool m_isLoggedIn;
        private string m_userName;
        private bool m_useSingleSignOn;

        private ConnectionTestResult m_connectionTestStatus;
        /// <summary>
        /// Starts completed so TestConnection can await it even when nothing has been saved yet;
        /// SaveSettingsAsync replaces it with the latest restart.
        /// </summary>
        private Task m_restartTask = Task.CompletedTask;

        public IRelayCommand LoginLogoutCommand { get; private set; }
        public ICommand SelectDestinationCommand { get; private set; }
        public ICommand ResetValuesCommand { get; private set; }
        public ICommand TestConnectionCommand { get; private set; }

        public bool IsLoggedIn
        {
            get => m_isLoggedIn;
            // LoggedInStatusText depends on this flag, so a change here also raises that property.
            set { if (SetProperty(ref m_isLoggedIn, value, nameof(IsLoggedIn))) OnPropertyChanged(nameof(LoggedInStatusText)); }
        }

        public string UserName
        {
            get => m_userName;
            set { SetProperty(ref m_userName, value, nameof(UserName)); }
        }

        public string LoggedInStatusText => IsLoggedIn ? "Logged in as " + UserName : "Please login to calnera Cloud";

        public bool UseSingleSignOn
        {
            get => m_useSingleSignOn;
            set
            {
                // Turning single sign-on on or off re-reads the login state, so AccessToken picks
                // up the service token when it is enabled, and then revalidates.
                if (SetProperty(ref m_useSingleSignOn, value, nameof(UseSingleSignOn)))
                {
                    CheckLoginStatus();
                    ValidateSettings();
                }
            }
        }

        public string AccessToken
        {
            get => m_accessToken;
            set
            {
                // The comparison uses the untrimmed input while the stored value is trimmed, so
                // entering "abc " over "abc" still raises a change and revalidates.
                if (m_accessToken != value)
                {
                    m_accessToken = value?.Trim();

                    OnPropertyChanged(nameof(AccessToken));
                    ValidateSettings();
                }
            }
        }

        public string Destination
        {
            get => m_destination;
            set
            {
                if (m_destination != value)
                {
                    m_destination = value?.Trim();

                    OnPropertyChanged(nameof(Destination));
                    // CheckDestinationFolder runs before ValidateSettings so that the folder error
                    // it sets or clears is already part of HasErrors when IsValid is computed.
                    CheckDestinationFolder();
                    ValidateSettings();
                }
            }
        }

        private List<string> m_folders = new();

        public List<string> Folders
        {
            get => m_folders;
            private set
            {
                m_folders = value;
                OnPropertyChanged(nameof(Folders));
            }
        }

        public int DockerMode
        {
            get => m_dockerMode;
            set
            {
                if (m_dockerMode != value)
                {
                    m_dockerMode = value;

                    OnPropertyChanged(nameof(DockerMode));
                    OnPropertyChanged(nameof(IsRemote));

                    // When switching to local mode while the remote URL holds an error, the URL is
                    // replaced by the default. CheckRemoteUrl then runs on that value, so a bad
                    // entry in the unused remote field is re-checked instead of staying on record
                    // as an error.
                    if (m_dockerMode == (int)calnera.analysis.preferences.DockerMode.Local
                        && GetErrors(nameof(RemoteDockerUrl)).OfType<string>().Any())
                    {
                        RemoteDockerUrl = AiModelPreferences.DockerRemoteUrlDefault;
                    }

                    ValidateSettings();
                }
            }
        }

        public bool IsRemote => DockerMode == (int)calnera.analysis.preferences.DockerMode.Remote;

        public string RemoteDockerUrl
        {
            get => m_remoteDockerUrl;
            set
            {
                if (m_remoteDockerUrl != value)
                {
                    m_remoteDockerUrl = value?.Trim();

                    OnPropertyChanged(nameof(RemoteDockerUrl));
                    // As with Destination, the URL check runs before revalidation so that its
                    // error state counts toward IsValid.
                    CheckRemoteUrl();
                    ValidateSettings();
                }

                m_remoteDockerUrl = value;
            }
        }

        private bool m_remoteDockerHasGPU = false;
        public bool RemoteDockerHasGPU
        {
            get => m_remoteDockerHasGPU;
            set
            {
                if (m_remoteDockerHasGPU != value)
                {
                    m_remoteDockerHasGPU = value;

                    OnPropertyChanged(nameof(RemoteDockerHasGPU));
                    ValidateSettings();
                }
            }
        }

        private int m_remoteDockerBasePort = 0;
        public int RemoteDockerBasePort
        {
            get => m_remoteDockerBasePort;
            set
            {
                if (m_remoteDockerBasePort != value)
                {
                    m_remoteDockerBasePort = value;

                    OnPropertyChanged(nameof(RemoteDockerBasePort));
                    ValidateSettings();
                }
            }
        }

        public bool IsValid
        {
            get => m_isValid;
            set
            {
                if (m_isValid != value)
                {
                    m_isValid = value;

                    OnPropertyChanged(nameof(IsValid));
                    // IsTestPossible depends on IsValid, so a change here also raises that
                    // property.
                    OnPropertyChanged(nameof(IsTestPossible));
                }
            }
        }

        public bool IsDirty
        {
            get => m_isDirty;
            set
            {
                if (m_isDirty != value)
                {
                    m_isDirty = value;

                    OnPropertyChanged(nameof(IsDirty));
                }
            }
        }

        /// <summary>
        /// False while a test is Validating, so the UI can refuse a second test until the running
        /// one sets a result.
        /// </summary>
        public bool IsTestPossible => IsValid && ConnectionTestStatus != ConnectionTestResult.Validating;

        public ConnectionTestResult ConnectionTestStatus
        {
            get => m_connectionTestStatus;
            set
            {
                if (m_connectionTestStatus != value)
                {
                    m_connectionTestStatus = value;

                    OnPropertyChanged(nameof(ConnectionTestStatus));
                    OnPropertyChanged(nameof(IsTestPossible));
                }
            }
        }

        public bool CanResetValues
        {
            get => m_canResetValues;
            set
            {
                if (m_canResetValues != value)
                {
                    m_canResetValues = value;

                    OnPropertyChanged(nameof(CanResetValues));
                }
            }
        }

        /// <summary>
        /// Read from the provider on every access rather than cached, so each use goes to the
        /// instance the provider holds at that moment.
        /// </summary>
        private static AiModelSupport AiModelSupport => AiModelSupportProvider.AiModelSupport;

        public AiModelPreferenceModel()
        {
            SelectDestinationCommand = new RelayCommand(SelectDestination);
            ResetValuesCommand = new RelayCommand(ResetValues);
            TestConnectionCommand = new RelayCommand(TestConnection);
            LoginLogoutCommand = RelayCommand.Create(LoginLogout);

            // Settings are loaded before m_authSupport is assigned, so any CheckLoginStatus
            // triggered by the UseSingleSignOn setter sees no service. The call at the end of the
            // constructor fills in the real login state and SSO token.
            LoadSettings();

            m_authSupport = VisionApplication.Current.GetApplicationService<IAuthenticationSupport>();
            if (m_authSupport != null)
                ((INotifyPropertyChanged)m_authSupport).PropertyChanged += Authentication_Changed;

            CheckLoginStatus();
        }

        private void CheckLoginStatus()
        {
            // A missing service counts as logged out with an empty user name.
            IsLoggedIn = m_authSupport?.IsAuthenticated == true;
            UserName = m_authSupport?.Username ?? string.Empty;
            // also update the access token for display if the user uses SSO
            if (UseSingleSignOn)
                AccessToken = m_authSupport?.AccessToken ?? string.Empty;
		}

        private async void LoginLogout()
        {
            // Without an authentication service the command does nothing.
            if (m_authSupport == null)
                return;

            // Refreshes IsLoggedIn first so that the branch below follows the service's current
            // state rather than a stale flag.
            CheckLoginStatus();

            if (!IsLoggedIn)
            {
                // A false result from LoginAsync is reported in a message box, and the state is
                // still re-read afterwards.
                if (await m_authSupport.LoginAsync() == false)
                {
                    MessageBox.Show("Could not login to calnera Cloud.", "Login failed", MessageBoxButton.OK,
                        MessageBoxImage.Error);
				}
            }
            else
            {
                await m_authSupport.LogoutAsync();
            }

            // Reads the service directly after the login or logout finishes, because the flags set
            // before the await are out of date.
            IsLoggedIn = m_authSupport.IsAuthenticated;
            UserName = m_authSupport.Username;
            if (UseSingleSignOn)
                AccessToken = m_authSupport.AccessToken ?? string.Empty;
        }

        private void Authentication_Changed(object sender, PropertyChangedEventArgs e)
        {
            CheckLoginStatus();
        }

        public void Dispose()
        {
            if (m_authSupport != null)
            {
                var np = m_authSupport as INotifyPropertyChanged;
                np.PropertyChanged -= Authentication_Changed;
            }
        }

        /// <summary>
        /// Each setter below revalidates only if its value actually changes. The access token is
        /// not reset here and is not compared in VerifyEqualsToDefaults.
        /// </summary>
        private void ResetValues(object param)
        {
            UseSingleSignOn = AiModelPreferences.UseSingleSignOnDefault;
            Destination = AiModelSupport.GetDefaultModelMetadataDirectory();
            DockerMode = (int)AiModelPreferences.DockerModeDefault;
            RemoteDockerUrl = AiModelPreferences.DockerRemoteUrlDefault;
            RemoteDockerBasePort = AiModelPreferences.ContainerPortDefault;
            RemoteDockerHasGPU = AiModelPreferences.ContainerUseGPUDefault;

            // Forced to false at the end because the defaults have just been applied, whatever the
            // intermediate ValidateSettings calls computed.
            CanResetValues = false;
        }

        /// <summary>
        /// Returns true only when all six resettable values match their defaults, and a null
        /// Destination counts as different. For example, DockerMode at its default with a changed
        /// RemoteDockerBasePort yields false, which enables reset.
        /// </summary>
        private bool VerifyEqualsToDefaults()
        {
            if (UseSingleSignOn != AiModelPreferences.UseSingleSignOnDefault)
                return false;
            if (Destination == null || !Destination.Equals(AiModelSupport.GetDefaultModelMetadataDirectory()))
                return false;
            if (DockerMode != (int)AiModelPreferences.DockerModeDefault)
                return false;
            if (RemoteDockerUrl != AiModelPreferences.DockerRemoteUrlDefault)
                return false;
            if (RemoteDockerBasePort != AiModelPreferences.ContainerPortDefault)
                return false;
            if (RemoteDockerHasGPU != AiModelPreferences.ContainerUseGPUDefault)
                return false;

            return true;
        }

        private void LoadSettings()
        {
            var settings = AiModelPreferences.Get();
            var aiModelSupport = AiModelSupport;

            UseSingleSignOn = settings.UseSingleSignOn;
            // With single sign-on the stored token is not shown; CheckLoginStatus later replaces
            // it with the service token.
            AccessToken = UseSingleSignOn ? string.Empty : settings.AccessToken;

            Destination = settings.ModelMetadataDirectory;
            // The loaded folder is registered as a known path before the known paths are read back
            // for the Folders list.
            Browser.LocationService.SetKnownPath(aiModelSupport.PathIdentifier, Destination);
            UpdateFolders();

            DockerMode = (int)settings.DockerMode;
            RemoteDockerUrl = settings.DockerRemoteUrl;
            RemoteDockerBasePort = settings.ContainerPort;
            RemoteDockerHasGPU = settings.ContainerUseGPU;

            // Each setter above ran ValidateSettings and marked the model dirty, so the freshly
            // loaded state is set back to clean here.
            IsDirty = false;
            CanResetValues = !VerifyEqualsToDefaults();
		}

        public async Task<bool> SaveSettingsAsync()
        {
            // Nothing is written and no restart is started when no setter has changed a value
            // since loading or since the last save.
            if (!IsDirty)
                return true;

            var settings = AiModelPreferences.Get();

            settings.UseSingleSignOn = UseSingleSignOn;
            // With single sign-on the stored token is left as it was, so the service token shown
            // in AccessToken is not written to the settings.
            if (!UseSingleSignOn)
                settings.AccessToken = AccessToken;

            // An empty or nonexistent folder leaves the stored directory unchanged.
            if (CheckDestinationFolder())
                settings.ModelMetadataDirectory = Destination;

            Browser.LocationService.SetKnownPath(AiModelSupport.PathIdentifier, Destination);

            settings.DockerMode = (calnera.analysis.preferences.DockerMode)DockerMode;
            settings.ContainerDataTransfer = settings.DockerMode == calnera.analysis.preferences.DockerMode.Local
                ? ContainerDataTransfer.File // When switching back to local mode, we want to make sure that we can connect to the local docker instance
                : ContainerDataTransfer.Streaming;

            // The same rule applies to the URL: an empty or non-absolute value keeps the
            // previously stored URL.
            if (CheckRemoteUrl())
                settings.DockerRemoteUrl = RemoteDockerUrl;

            settings.ContainerPort = RemoteDockerBasePort;
            settings.ContainerUseGPU = RemoteDockerHasGPU;

            // The restart is not awaited here, as the page's apply blocks the UI thread on this
            // method; TestConnection awaits it before checking initialization.
            m_restartTask = AiModelSupport.RestartAsync();

            IsDirty = false;

            return true;
        }

        private void SelectDestination(object obj)
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog opens on the current folder. Only OK writes back, through the Destination
            // setter, which checks the folder and revalidates.
            dlg.SelectedPath = Destination;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Destination = dlg.SelectedPath;
            }
        }

        private bool CheckDestinationFolder()
        {
            // Records at most one error on Destination and returns whether the folder can be
            // saved. Empty gives the first error and a path missing on disk gives the second;
            // otherwise the errors are cleared.
            if (string.IsNullOrEmpty(Destination))
            {
                SetError(nameof(Destination), $"Destination folder can not be empty.");
                return false;
            }

            if (!Directory.Exists(Destination))
            {
                SetError(nameof(Destination), $"Destination folder does not exist.");
                return false;
            }

            ClearErrors(nameof(Destination));
            return true;
        }

        private void UpdateFolders()
        {
            // if loading of known models is done asynchronously, the OnPropertyChanged event does not trigger and the combobox is empty when loading the settings.
            // therefore, we load the known models synchronously here and update the Folders property
            var aiModelMetadataDirs = new List<string>();

            var aiPaths = Browser.LocationService.GetAllKnownPath(AiModelSupport.PathIdentifier);
            if (aiPaths != null && aiPaths.Any())
                aiModelMetadataDirs.AddRange(aiPaths);

            // A null or empty result from the location service leaves Folders as an empty list
            // rather than null.
            Folders = aiModelMetadataDirs;
        }

        private bool CheckRemoteUrl()
        {
            if (string.IsNullOrEmpty(RemoteDockerUrl))
            {
                SetError(nameof(RemoteDockerUrl), $"Remote URL can not be empty.");
                return false;
            }

            if (!Uri.TryCreate(RemoteDockerUrl, UriKind.Absolute, out var uri))
            {
                SetError(nameof(RemoteDockerUrl), $"Invalid URL. Please enter a valid URL like http://127.0.0.1:2375");
                return false;
            }

            ClearErrors(nameof(RemoteDockerUrl));
            return true;
        }

        private void ValidateSettings()
        {
            // Called from every edited setter, so any change invalidates a previous connection
            // test result.
            IsDirty = true;
            ConnectionTestStatus = ConnectionTestResult.None;

            // Validity requires no field errors and a non-empty access token; with single sign-on
            // that token comes from the authentication service, so IsValid then depends on the
            // service providing one.
            IsValid = !HasErrors && !string.IsNullOrEmpty(AccessToken);
            CanResetValues = !VerifyEqualsToDefaults();
        }

        private async void TestConnection(object commandParameter)
        {
            // Unsaved edits must be saved before testing; declining the prompt ends the test
            // without changing the status.
            if (IsDirty)
            {
                var result = MessageBox.Show("Do you want to apply the settings and test the connection to ZENLELIO calnera Cloud and your Docker environment?",
                            "Apply and Test Settings",
                            MessageBoxButton.YesNo);

                if (result == MessageBoxResult.No)
                    return;

                if (!await SaveSettingsAsync())
					return;
			}

            // Validating makes IsTestPossible false until one of the results below replaces it.
            ConnectionTestStatus = ConnectionTestResult.Validating;

            try
            {
                // A restart begun by saving is awaited first, so a second restart does not overlap
                // it and its failure is reported as a failed test.
                await m_restartTask;

                // If support is still not initialized after the pending restart, one more restart
                // is tried before the test is declared a failure.
                if (!AiModelSupport.IsInitialized)
                   await AiModelSupport.RestartAsync();

                if (!AiModelSupport.IsInitialized)
                {
					ConnectionTestStatus = ConnectionTestResult.Failure;
					return;
				}

                // This call will fail and throw an exception in case the user has insufficient rights.
                await AiModelSupport.GetAvailableModelVersionsInStore();

                // Reached only when the store call succeeded; a false result means Docker was not
                // reached, though no exception was thrown.
                bool verified = await AiModelSupport.VerifyDockerConnectionAsync();

                if (verified == false)
                {
					ConnectionTestStatus = ConnectionTestResult.Failure;
					return;
				}

                ConnectionTestStatus = ConnectionTestResult.Success;
            }
            catch (TimeoutException)
            {
                // The catch order maps failures to statuses: a timeout or any unlisted exception
                // gives Failure, a Refit API error from the store gives AuthenticationError, and
                // an HTTP request failure gives NetworkError.
                ConnectionTestStatus = ConnectionTestResult.Failure;
            }
            catch (Refit.ApiException ae)
            {
                LogManager.GetLogger(typeof(AiModelPreferencePage)).Error("Connection Test: Accessing AI Model Store failed!", ae);
                ConnectionTestStatus = ConnectionTestResult.AuthenticationError;
            }
            catch (HttpRequestException ex)
            {
                LogManager.GetLogger(typeof(AiModelPreferencePage)).Error("Connection Test: Network error while accessing AI Model Store", ex);
                ConnectionTestStatus = ConnectionTestResult.NetworkError;
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(AiModelPreferencePage)).Error("Connection Test: Docker connection failed!", ex);
                ConnectionTestStatus = ConnectionTestResult.Failure;
            }
        }
    }
}
