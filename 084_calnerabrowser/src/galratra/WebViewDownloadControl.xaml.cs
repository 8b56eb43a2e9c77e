/*
 * Hosts a WebView2 page that shows the server's download dialog and turns the user's choice in it
 * into a download or cancel command. Setting Repository checks the connector's configuration and
 * connection; when InternalState reports Connected, DialogAddress is taken from the connector, and
 * its change handler validates it. Navigate needs three flags (WebView ready, valid address,
 * connector set) and is called from each of those three events, so whichever finishes last starts
 * navigation. Navigations away from the dialog address are cancelled and handled here: the target
 * URL is moved onto the API host, its JSON is fetched, and the first matching asset goes to
 * DownloadCommand.
 */
using static calnera.Browser;
using ImageAbstractionCS;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using OpenControl;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;

namespace calnera.browser.galratra
{
    public partial class WebViewDownloadControl
    {
        /// <summary>
        /// Used to log failures of the selection request made in WebviewControl_Navigating.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(WebViewDownloadControl));
        /// <summary>
        /// RepositoryChanged runs on every new value and starts the connection check.
        /// </summary>
        public static readonly DependencyProperty RepositoryProperty = DependencyProperty.Register(nameof(Repository), typeof(IGalraTraConnector), typeof(WebViewDownloadControl), new UIPropertyMetadata(RepositoryChanged));
        /// <summary>
        /// The default is a command that does nothing, so Execute calls still succeed when nothing
        /// is bound.
        /// </summary>
        public static readonly DependencyProperty DownloadCommandProperty = DependencyProperty.Register(nameof(DownloadCommand), typeof(ICommand), typeof(WebViewDownloadControl), new UIPropertyMetadata(new Vision.Wpf.Controls.RelayCommand(p => { })));
        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register(nameof(CancelCommand), typeof(ICommand), typeof(WebViewDownloadControl), new UIPropertyMetadata(new Vision.Wpf.Controls.RelayCommand(p => { })));
        public static readonly DependencyProperty AssetTypeProperty = DependencyProperty.Register(nameof(AssetType), typeof(AssetType), typeof(WebViewDownloadControl), new UIPropertyMetadata(AssetType.Dataset));
        /// <summary>
        /// Read-only to callers; it is set only through the key, from ConnectionStateChanged.
        /// </summary>
        private static readonly DependencyPropertyKey ConnectionStatePropertyKey = DependencyProperty.RegisterReadOnly(nameof(ConnectorState), typeof(ConnectorState), typeof(WebViewDownloadControl), new FrameworkPropertyMetadata(ConnectorState.Initializing));
        public static readonly DependencyProperty ConnectionStateProperty = ConnectionStatePropertyKey.DependencyProperty;
        /// <summary>
        /// Read-only to callers; DialogAddressChanged validates every new value and may start
        /// navigation.
        /// </summary>
        private static readonly DependencyPropertyKey DialogAddressPropertyKey = DependencyProperty.RegisterReadOnly(nameof(DialogAddress), typeof(string), typeof(WebViewDownloadControl), new FrameworkPropertyMetadata(string.Empty, DialogAddressChanged));
        public static readonly DependencyProperty DialogAddressProperty = DialogAddressPropertyKey.DependencyProperty;

        /// <summary>
        /// Starts as Initializing; every change to its Result is copied into ConnectorState by
        /// ConnectionStateChanged.
        /// </summary>
        private NotifyTaskCompletion<ConnectorState> InternalState { get; } = new NotifyTaskCompletion<ConnectorState>(token => ConnectorState.Initializing, ConnectorState.Initializing);

        /// <summary>
        /// All three flags must be true before Navigate does anything.
        /// </summary>
        private bool isWebViewInitialized = false;
        private bool isDialogAddressInitialized = false;
        private bool isGalraTraConnectorInitialized = false;

        public WebViewDownloadControl()
        {
            // Listens only for changes to InternalState.Result, through the weak event manager,
            // and is registered before any state update can happen.
            PropertyChangedEventManager.AddHandler(InternalState, ConnectionStateChanged, nameof(InternalState.Result));
            // Creation of the WebView core starts on the first Loaded event.
            Loaded += WebViewDownloadControl_Loaded;
            InitializeComponent();
        }

        public IGalraTraConnector Repository
        {
            get => (IGalraTraConnector)GetValue(RepositoryProperty);
            set => SetValue(RepositoryProperty, value);
        }

        public ICommand DownloadCommand
        {
            get => (ICommand)GetValue(DownloadCommandProperty);
            set => SetValue(DownloadCommandProperty, value);
        }

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }
        public AssetType AssetType
        {
            get => (AssetType)GetValue(AssetTypeProperty);
            set => SetValue(AssetTypeProperty, value);
        }

        public ConnectorState ConnectorState
        {
            get => (ConnectorState)GetValue(ConnectionStateProperty);
            private set => SetValue(ConnectionStatePropertyKey, value);
        }

        public string DialogAddress
        {
            get => (string)GetValue(DialogAddressProperty);
            private set => SetValue(DialogAddressPropertyKey, value);
        }

        public GalraTraConnector WebViewConnector { get; set; }

        private static void DialogAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WebViewDownloadControl downloadControl)
            {
                // The flag is true only for an absolute http or https address, so an empty or
                // relative address blocks navigation.
                downloadControl.isDialogAddressInitialized = Uri.TryCreate(downloadControl.DialogAddress, UriKind.Absolute, out var uri) &&
                                                             (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
                // Before the control is loaded the WebView is not ready; the initialization
                // handler calls Navigate later instead.
                if (downloadControl.IsLoaded)
                {
                    downloadControl.Navigate();
                }
            }
        }

        internal void UnloadWebview()
        {
            WebviewControl.Dispose();
        }

        private void Navigate()
        {
            // Returns until all three parts are ready; e.g., if the WebView finishes first, the
            // later DialogAddressChanged call navigates.
            if (!isWebViewInitialized || !isDialogAddressInitialized || !isGalraTraConnectorInitialized)
                return;

            // Cookies are written before navigation so the dialog page request carries the tokens.
            TryEnsureCookies();
            var webview = WebviewControl;

            if (string.IsNullOrEmpty(DialogAddress))
                return;

            // Skips navigation when the WebView already shows the dialog address, so the page is
            // not reloaded.
            if (webview.Source != null && new System.Uri(DialogAddress) == webview.Source)
                return;

            var uri = DialogAddress;

            // Navigates only when the connector has a configuration, which also supplies the
            // access token used for cookies.
            if (((Repository as GalraTraConnector).Configuration) != null)
            {
                webview.CoreWebView2.Navigate(uri);
            }
        }

        private void ConnectionStateChanged(object sender, PropertyChangedEventArgs e)
        {
            ConnectorState = InternalState.Result;
            // Only the Connected state computes the dialog address, and setting it runs
            // DialogAddressChanged, which navigates.
            if (ConnectorState is ConnectorState.Connected)
            {
                DialogAddress = WebViewConnector.GetDownloadDialogAddress(AssetType);
            }
        }

        private static void RepositoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is WebViewDownloadControl downloadControl))
                return;
            // Values that are not an IGalraTraConnector, null included, leave the control
            // unchanged.
            if (!(e.NewValue is IGalraTraConnector newRepository))
                return;

            if (!(newRepository is null))
            {
                downloadControl.isGalraTraConnectorInitialized = true;
                downloadControl.WebViewConnector = newRepository as GalraTraConnector;
                // With an invalid configuration the state becomes Uninitialized and no connection
                // check runs, though the connector flag is already set.
                if (!(newRepository.HasValidConfiguration()))
                {
                    downloadControl.InternalState.Update(token => ConnectorState.Uninitialized);
                    return;
                }

                // Shows Initializing while CheckConnectionState runs; its result then goes through
                // ConnectionStateChanged.
                downloadControl.InternalState.Update(token => ConnectorState.Initializing);
                downloadControl.InternalState.Update(downloadControl.WebViewConnector.CheckConnectionState);
                // Navigation still needs DialogAddress, which is set only after the check reports
                // Connected.
                downloadControl.Navigate();
            }
        }

        private async void WebviewControl_Navigating(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // The dialog page itself loads normally; every other navigation is cancelled in the
            // WebView and handled below.
            if (e.Uri == WebViewConnector.GetDownloadDialogAddress(AssetType))
                return;

            e.Cancel = true;

            var uriString = e.Uri;
            // Compares the last six characters; Math.Max keeps the start index at zero or more for
            // shorter URIs, so ".../cancel" matches and "a" does not.
            bool cancel = uriString.Substring(Math.Max(0, uriString.Length - 6)) == "cancel";


            VisionOpen visionOpen = null;

            if (!cancel)
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    try
                    {
                        //define Authorization request header value
                        httpClient.DefaultRequestHeaders.Authorization =
                            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", WebViewConnector.Configuration.AccessToken);

                        //The request always goes to the Galratra host.
                        //Some url will have incorrect Port and scheme, they need to equal Galratra Scheme and Port.
                        var url = new Uri((((VisiomHubPreferences)(WebViewConnector.Preferences))).ApiBaseAddress);
                        var uriBuilder = new UriBuilder(uriString);
                        uriBuilder.Host = url.Host;
                        //If the port is default port for the scheme, it is not included in Uri.Port property value. Instead, the Uri.IsDefaultPort property returns true.
                        uriBuilder.Port = url.IsDefaultPort ? -1 : url.Port;
                        uriBuilder.Scheme = url.Scheme;
                        Uri newUrl = uriBuilder.Uri;

                        //Get request and deserialize the result
                        string result = await httpClient.GetStringAsync(newUrl);
                        visionOpen = JsonConvert.DeserializeObject<VisionOpen>(result);
                    }
                    catch (Exception ex)
                    {
                        // On any failure the handler returns, so neither the download nor the
                        // cancel command runs.
                        Log4NetCompatibility.Error(Logger, ex.Message, ex);
                        return;
                    }
                }
            }

            // Stays null when the response has no entries of the requested asset type, and is then
            // passed to DownloadCommand as null.
            GalraTraDownloadInfo downloadInfo = null;
            if (visionOpen != null)
            {
                // Only the first entry of the matching list is used; Result and AnalysisJob are
                // handled the same way.
                switch (AssetType)
                {
                    case AssetType.Dataset:
                        if (visionOpen.Datasets != null && visionOpen.Datasets.Any())
                        {
                            var dataset = visionOpen.Datasets[0];
                            // Metadata is fetched synchronously before the download info is built
                            // and is null when that request fails.
                            dataset.MetaData = GetMetaData(dataset);
                            downloadInfo = new ImageDownloadInfo(dataset) { DownloadObjectsRequested = true };
                            break;
                        }
                        break;
                    case AssetType.Pipeline:
                        if (visionOpen.Pipelines != null && visionOpen.Pipelines.Any())
                        {
                            downloadInfo = new PipelineDownloadInfo(visionOpen.Pipelines[0]);
                            break;
                        }
                        break;
                    case AssetType.Result:
                    case AssetType.AnalysisJob:
                        if (visionOpen.AnalysisJobs != null && visionOpen.AnalysisJobs.Any())
                        {
                            var analysisJob = visionOpen.AnalysisJobs[0];
                            analysisJob.Dataset.MetaData = GetMetaData(analysisJob.Dataset);
                            downloadInfo = new AnalysisRunDownloadInfo(analysisJob);
                            break;
                        }
                        break;
                }
            }

            if (!cancel)
            {
                Download(downloadInfo);
            }
            else
            {
                // A "cancel" address never sends a request, so visionOpen is null here.
                CancelCommand.Execute(null);
            }
        }

        private GalraTraAsset GetMetaData(GalraTraDataset dataset)
        {
            try
            {
                // Sends a GET to the download URL with "?metadata" appended and reads only the
                // response headers.
                string metadataAddress = dataset.DownloadUrl + "?metadata";
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization =
                            new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", WebViewConnector.Configuration.AccessToken);
                    using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, metadataAddress))
                    {

                        using (HttpResponseMessage response = httpClient.Send(request, HttpCompletionOption.ResponseHeadersRead))
                        {
                            if (response.IsSuccessStatusCode)
                            {
                                // A missing length becomes 0 and a missing file name becomes
                                // empty; quotes around the file name are removed.
                                long? fileSizeBytes = response.Content.Headers.ContentLength;
                                string filename = response.Content.Headers.ContentDisposition?.FileName?.Replace("\"", string.Empty) ?? string.Empty;
                                return new GalraTraAsset() { DownloadUrl = metadataAddress, FileSizeBytes = fileSizeBytes.GetValueOrDefault(), Name = filename, Filename = filename };
                            }
                            return null;
                        }
                    }
                }
            }
            catch
            {
                // Any exception gives null, the same as a response without a success status.
                return null;
            }
        }

        private void Download(GalraTraDownloadInfo info)
        {
            // Forwards to the bound command, which is a no-op by default.
            DownloadCommand.Execute(info);
        }

        private void TryEnsureCookies()
        {
            var repository = Repository as GalraTraConnector;
            // Does nothing without a dialog address, a GalraTraConnector or a ready WebView core.
            if (!string.IsNullOrEmpty(DialogAddress) && repository != null)
            {
                if (WebviewControl?.CoreWebView2 != null)
                {
                    var dialogUri = new Uri(DialogAddress);
                    // Both cookies are scoped to the dialog host with path "/"; the access token
                    // is stored with a "Bearer " prefix.
                    var tokenCookie = WebviewControl.CoreWebView2.CookieManager.CreateCookie("auth._token.local", "Bearer " + repository.Configuration.AccessToken, dialogUri.Host, "/");
                    var refreshTokenCookie = WebviewControl.CoreWebView2.CookieManager.CreateCookie("auth._refresh_token.local", repository.RefreshToken, dialogUri.Host, "/");
                    // Not HttpOnly, so page script can read them, and not Secure, so they are also
                    // sent over http.
                    tokenCookie.IsHttpOnly = false;
                    tokenCookie.IsSecure = false;
                    refreshTokenCookie.IsHttpOnly = false;
                    refreshTokenCookie.IsSecure = false;
                    WebviewControl.CoreWebView2.CookieManager.AddOrUpdateCookie(tokenCookie);
                    WebviewControl.CoreWebView2.CookieManager.AddOrUpdateCookie(refreshTokenCookie);
                }
            }
        }

        private async void WebViewDownloadControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The WebView core is created only once; later Loaded events keep the existing one.
            Loaded -= WebViewDownloadControl_Loaded;
            // Subscribed before EnsureCoreWebView2Async so the completion event cannot be missed.
            WebviewControl.CoreWebView2InitializationCompleted += WebviewControl_CoreWebView2InitializationCompleted;
            // The user data folder is LocationService.DataPath; a null browser folder selects the
            // installed WebView2 runtime.
            var environment = await CoreWebView2Environment.CreateAsync(null, LocationService.DataPath);
            await WebviewControl.EnsureCoreWebView2Async(environment);
        }

        private void WebviewControl_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // Runs once; the handler removes itself before configuring the core.
            WebviewControl.CoreWebView2InitializationCompleted -= WebviewControl_CoreWebView2InitializationCompleted;
            WebviewControl.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            WebviewControl.CoreWebView2.Settings.IsStatusBarEnabled = false;
            // The flag is set before Navigate so a connector and address that are already ready
            // lead to navigation now.
            isWebViewInitialized = true;
            WebviewControl.CoreWebView2.SourceChanged += CoreWebView2_SourceChanged;
            Navigate();
        }

        private void CoreWebView2_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            var uriString = WebviewControl.Source.ToString();
            // Covers source changes, including ones that start no navigation; both handlers are
            // removed before CancelCommand so a cancel is handled only once here.
            if (uriString.Substring(Math.Max(0, uriString.Length - 6)) == "cancel")
            {
                WebviewControl.NavigationStarting -= WebviewControl_Navigating;
                WebviewControl.CoreWebView2.SourceChanged -= CoreWebView2_SourceChanged;
                CancelCommand.Execute(null);
            }
        }
    }
}
