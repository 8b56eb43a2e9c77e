/*
 * Backs a preferences form for a GalraTra connector: the constructor copies the stored web-view
 * preferences into editable properties, the user edits them, and SaveChanges writes them back and
 * persists them. The base address is held in two parts, a protocol picked from SupportedProtocols
 * and the remainder shown for editing, and BaseAddress and ApiBaseAddress rebuild full URLs from
 * those parts. Changing the address, user name or password resets LoggedIn, so an earlier login
 * result is not left showing for other values. CheckLoginCommand runs a new login attempt against
 * ApiBaseAddress.
 */
using Vision.Windows.Controls;
using Vision.Wpf.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
// using DataUtils = calnera.Shared.Utils.DataUtils; (no such type in this code base; nothing of it is used here)
using MessageBox = System.Windows.Forms.MessageBox;

namespace calnera.browser.galratra
{
    public class GalraTraPreferenceSettingsViewModel : PreferenceSettingsViewModel
    {
        public GalraTraPreferenceSettingsViewModel(GalraTraConnector connector) : base(connector)
        {
            DisplayedBaseAddress = ProcessBaseAddress(connector.WebViewPreferences.BaseAddress);
            Alias = connector.WebViewPreferences.Alias;
            DownloadDirectory = connector.WebViewPreferences.DownloadDirectory;
            Username = connector.WebViewPreferences.Username;
            Password = connector.WebViewPreferences.Password;
        }

        private const string HTTP_Prefix = "http://";
        private const string HTTPS_Prefix = "https://";

        /// <summary>
        /// Null whenever the base repository is not a GalraTraConnector, which HasChanges guards
        /// against.
        /// </summary>
        public GalraTraConnector Repository => base.Repository as GalraTraConnector;

        public List<string> SupportedProtocols { get; } = new List<string> { HTTP_Prefix,
            HTTPS_Prefix};

        /// <summary>
        /// Stays http until an address with an https scheme is processed.
        /// </summary>
        private string selectedProtocol = HTTP_Prefix;

        /// <summary>
        /// Holds the result of the last login check; c =&gt; default yields null, meaning not
        /// known, which is also the state after any address or credential edit.
        /// </summary>
        public NotifyTaskCompletion<bool?> LoggedIn { get; private set; } = new NotifyTaskCompletion<bool?>(c => default);
        public string BaseAddress
        {
            get
            {
                string address = SelectedProtocol + DisplayedBaseAddress;
                if (address.EndsWith("#/")) { address = address.Substring(0, address.Length - 2); }
                if (address.EndsWith("#")) { address = address.Substring(0, address.Length - 1); }
                return address;
            }
        }
        private string displayedBaseAddress;
        public string DisplayedBaseAddress
        {
            get => displayedBaseAddress;
            // The login result is reset before the value is stored, and the value goes through
            // ProcessBaseAddress, so pasting a full URL moves its scheme into SelectedProtocol and
            // keeps only the rest here.
            set { if (displayedBaseAddress != value) { LoggedIn.Update(c => default);  displayedBaseAddress = ProcessBaseAddress(value); OnPropertyChanged(); } }
        }

        public string SelectedProtocol
        {
            get => selectedProtocol;
            set { selectedProtocol = value; OnPropertyChanged(); }
        }

        public string ApiBaseAddress => BaseAddress.Trim('/') + "/api/";
        private string alias;
        public string Alias
        {
            get => alias;
            set { alias = value; OnPropertyChanged(); }
        }
        private string downloadDirectory;
        public string DownloadDirectory
        {
            get => downloadDirectory;
            set { downloadDirectory = value; OnPropertyChanged(); }
        }

        private string username;
        public string Username
        {
            get => username;
            set { if (username != value) { username = value; LoggedIn.Update(c => default); OnPropertyChanged(); } }
        }

        private string password;
        public string Password
        {
            get => password;
            // The login result is reset only when the password actually differs.
            set { if (password != value) { password = value; LoggedIn.Update(c => default); } }
        }
        public bool IsValidApiBaseAddress => IsValidURL(ApiBaseAddress);
        public bool IsValidBaseAddress => IsValidURL(BaseAddress);
        public bool IsValidAlias => !string.IsNullOrEmpty(Alias);
        /// <summary>
        /// Checks the file system on every read, so a folder removed after it was picked makes the
        /// data invalid again.
        /// </summary>
        public bool IsValidDownloadDirectory => Directory.Exists(DownloadDirectory);

        /// <summary>
        /// Credentials and the API address are not part of this check; only the address, alias and
        /// folder are required.
        /// </summary>
        public bool IsValidData => IsValidBaseAddress && IsValidAlias && IsValidDownloadDirectory;
        public bool HasChanges
        {
            get
            {
                // Without a GalraTraConnector there is nothing to compare against, so no changes
                // are reported.
                if (Repository != null)
                {
                    // BaseAddress is the rebuilt full URL, so a stored address that differs only
                    // by a trailing "#/" also counts as a change.
                    bool baseAddressChanged = BaseAddress != Repository.WebViewPreferences.BaseAddress;
                    bool aliasChanged = Alias != Repository.Preferences.Alias;
                    bool downloadDirectoryChanged = DownloadDirectory != Repository.Preferences.DownloadDirectory;
                    bool flag = Username != Repository.WebViewPreferences.Username;
                    bool passwordChanged = Password != Repository.WebViewPreferences.Password;

                    return baseAddressChanged || aliasChanged || downloadDirectoryChanged || flag || passwordChanged;
                }
                return false;
            }
        }

        private RelayCommand checkLoginCommand;
        /// <summary>
        /// Created on first access and then reused, so bindings always see the same command
        /// instance.
        /// </summary>
        public RelayCommand CheckLoginCommand => checkLoginCommand = (checkLoginCommand ?? new RelayCommand(p => UpdateLoggedIn()));
        private RelayCommand selectDownloadDirectoryCommand;
        public RelayCommand SelectDownloadDirectoryCommand => selectDownloadDirectoryCommand = (selectDownloadDirectoryCommand ?? new RelayCommand(ExecuteSelectDownloadDirectory));

        public override void SaveChanges()
        {
            Repository.WebViewPreferences.BaseAddress = BaseAddress;
            // A custom API address is kept; otherwise the derived one is saved along with the base
            // address.
            if (!Repository.WebViewPreferences.UsesCustomApiBaseAddress) { Repository.WebViewPreferences.ApiBaseAddress = ApiBaseAddress; }
            Repository.WebViewPreferences.Alias = Alias;
            Repository.WebViewPreferences.DownloadDirectory = DownloadDirectory;
            Repository.WebViewPreferences.Username = Username;
            Repository.WebViewPreferences.Password = Password;

            // Persist runs after every field is assigned, so it stores the full set together.
            Repository.Persist();
        }

        private void UpdateLoggedIn()
        {
            // Replaces the shown result with a new check run through CheckLogin.
            LoggedIn.Update(CheckLogin);
        }

        private void ExecuteSelectDownloadDirectory(object param)
        {
            using (var dlg = new FolderBrowserDialog())
            {
                // The folder is taken only when the dialog closes with OK; Cancel keeps the
                // current value, and the using block disposes the dialog either way.
                if (dlg.ShowDialog() is System.Windows.Forms.DialogResult.OK)
                {
                    DownloadDirectory = dlg.SelectedPath;
                }
            }
        }

        private bool IsValidURL(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp
                || uri.Scheme == Uri.UriSchemeHttps);
        }

        private string ProcessBaseAddress(string address)
        {
            // The input comes back unchanged unless it is an absolute URI whose host has at least
            // two characters and whose scheme is http or https.
            if (Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri.Host.Length >= 2)
            {
                if (uri.Scheme.ToLower() == Uri.UriSchemeHttps)
                {
                    SelectedProtocol = HTTPS_Prefix;
                    address = address.Replace(HTTPS_Prefix, string.Empty);
                }
                else if (uri.Scheme.ToLower() == Uri.UriSchemeHttp)
                {
                    SelectedProtocol = HTTP_Prefix;
                    address = address.Replace(HTTP_Prefix, string.Empty);
                }
            }
            return address;
        }

        private bool? CheckLogin(CancellationToken cancellation)
        {
            // Only a status of exactly 200 counts as logged in; any other code gives false.
            return Repository.Login(ApiBaseAddress, Username, Password, true) == 200;
        }
    }
}
