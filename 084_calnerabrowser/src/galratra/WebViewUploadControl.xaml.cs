/*
 * Hosts a WebView2 upload dialog page for a connector and turns the page's final redirect into an
 * upload or cancel command. Navigation waits on three flags: the WebView core has finished
 * initializing, a connector has been assigned through Repository, and DialogAddress holds an
 * absolute http or https URL. Each of those events calls Navigate, so whichever finishes last
 * loads the page. Assigning Repository starts a connection check through InternalState, and when
 * its Result becomes Connected the dialog address is fetched from the connector. SourceChanged
 * then watches the URL: a trailing "cancel" runs CancelCommand, and an "#upload?data={...}" URL is
 * parsed into a GalraTraUploadInfo for UploadCommand.
 */
using static calnera.Browser;
using ElnoNo;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Input;
using System.Windows.Interop;
using Vision.Wpf.Controls;

namespace calnera.browser.galratra;

/// <summary>
/// Interaction logic for WebViewUploadControl
/// </summary>
public partial class WebViewUploadControl : UserControl
{
    /// <summary>
    /// Setting Repository runs RepositoryChanged, which starts the connection check and tries to
    /// navigate.
    /// </summary>
    public static readonly DependencyProperty RepositoryProperty =
        DependencyProperty.Register(
            "Repository",
            typeof(IGalraTraConnector),
            typeof(WebViewUploadControl),
            new UIPropertyMetadata(RepositoryChanged));

    /// <summary>
    /// The default command does nothing, so Upload on a control with no bound command has no
    /// effect.
    /// </summary>
    public static readonly DependencyProperty UploadCommandProperty =
        DependencyProperty.Register(
            "UploadCommand",
            typeof(ICommand),
            typeof(WebViewUploadControl),
            new UIPropertyMetadata(new RelayCommand(_ => { })));

    public static readonly DependencyProperty CancelCommandProperty =
        DependencyProperty.Register(
            "CancelCommand",
            typeof(ICommand),
            typeof(WebViewUploadControl),
            new UIPropertyMetadata(new RelayCommand(_ => { })));

    /// <summary>
    /// AssetType picks which dialog address the connector returns and is copied into the upload
    /// info.
    /// </summary>
    public static readonly DependencyProperty AssetTypeProperty =
        DependencyProperty.Register(
            "AssetType",
            typeof(AssetType),
            typeof(WebViewUploadControl),
            new UIPropertyMetadata(AssetType.AIAModel));

    /// <summary>
    /// Read-only to outside code; it is only written by ConnectionStateChanged through the private
    /// setter.
    /// </summary>
    private static readonly DependencyPropertyKey ConnectionStatePropertyKey =
        DependencyProperty.RegisterReadOnly(
            "ConnectorState",
            typeof(ConnectorState),
            typeof(WebViewUploadControl),
            new FrameworkPropertyMetadata(ConnectorState.Disconnected)
        );

    public static readonly DependencyProperty ConnectionStateProperty =
        ConnectionStatePropertyKey.DependencyProperty;

    /// <summary>
    /// Read-only; each change runs DialogAddressChanged, which validates the URL and navigates once
    /// the control is loaded.
    /// </summary>
    private static readonly DependencyPropertyKey DialogAddressPropertyKey =
        DependencyProperty.RegisterReadOnly(
            "DialogAddress",
            typeof(string),
            typeof(WebViewUploadControl),
            new FrameworkPropertyMetadata("", DialogAddressChanged)
        );

    public static readonly DependencyProperty DialogAddressProperty =
        DialogAddressPropertyKey.DependencyProperty;

    /// <summary>
    /// FilePath is never sent to the page; it only passes through into the upload info.
    /// </summary>
    public static readonly DependencyProperty FilePathProperty =
        DependencyProperty.Register(
            "FilePath",
            typeof(string),
            typeof(WebViewUploadControl),
            new PropertyMetadata(string.Empty)
        );

    /// <summary>
    /// Filename and Description are added as "name" and "description" query parameters when
    /// navigating.
    /// </summary>
    public static readonly DependencyProperty FilenameProperty =
        DependencyProperty.Register(
            "Filename",
            typeof(string),
            typeof(WebViewUploadControl),
            new PropertyMetadata(null)
        );

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(
            "Description",
            typeof(string),
            typeof(WebViewUploadControl),
            new PropertyMetadata(null)
        );

    /// <summary>
    /// Navigate returns early until all three of these flags are true.
    /// </summary>
    private bool isWebViewInitialized;

    private bool isDialogAddressInitialized;

    private bool isGalraTraConnectorInitialized;

    /// <summary>
    /// Starts as Disconnected and is updated by RepositoryChanged; its Result changes reach the
    /// control through ConnectionStateChanged.
    /// </summary>
    private NotifyTaskCompletion<ConnectorState> InternalState { get; } =
        new NotifyTaskCompletion<ConnectorState>(
            _ => ConnectorState.Disconnected,
            ConnectorState.Disconnected
        );

    public IGalraTraConnector Repository
    {
        get => (IGalraTraConnector)GetValue(RepositoryProperty);
        set => SetValue(RepositoryProperty, value);
    }

    public ICommand UploadCommand
    {
        get => (ICommand)GetValue(UploadCommandProperty);
        set => SetValue(UploadCommandProperty, value);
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

    public string FilePath
    {
        get => (string)GetValue(FilePathProperty);
        set => SetValue(FilePathProperty, value);
    }

    public string Filename
    {
        get => (string)GetValue(FilenameProperty);
        set => SetValue(FilenameProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    /// <summary>
    /// Taken from Repository with an as-cast, so it is null when the assigned connector is another
    /// IGalraTraConnector type.
    /// </summary>
    public GalraTraConnector WebViewConnector { get; set; }

    public WebViewUploadControl()
    {
        // Listens only for changes to the "Result" property, so ConnectorState follows each
        // finished state update.
        PropertyChangedEventManager.AddHandler(InternalState, ConnectionStateChanged, "Result");
        Loaded += WebViewUploadControl_Loaded;
        InitializeComponent();
    }

    private static void DialogAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as WebViewUploadControl;

        Uri? uriResult;
        control.isDialogAddressInitialized = Uri.TryCreate(control.DialogAddress, UriKind.Absolute, out uriResult)
            && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

        // Before Loaded, navigation is left to WebView initialization, which calls Navigate
        // itself.
        if (control.IsLoaded)
        {
            control.Navigate();
        }
    }

    internal void UnloadWebview()
    {
        WebviewControl.Dispose();
    }

    private void Navigate()
    {
        if (!isWebViewInitialized || !isDialogAddressInitialized || !isGalraTraConnectorInitialized)
        {
            return;
        }

        // Cookies are written before navigating so the first request for the dialog already
        // carries the tokens.
        TryEnsureCookies();


        var webviewControl = WebviewControl;

        if (string.IsNullOrEmpty(DialogAddress))
        {
            return;
        }

        // Skips reloading when the view already shows exactly the dialog address.
        if (webviewControl.Source != null && new Uri(DialogAddress) == webviewControl.Source)
        {
            return;
        }

        if (Repository is GalraTraConnector connector)
        {
            try
            {
                var name = Filename;
                var description = Description;

                var queryParams = HttpUtility.ParseQueryString(string.Empty);
                var query = string.Empty;

                if (!string.IsNullOrEmpty(name))
                {
                    queryParams.Add("name", name);
                }
                if (!string.IsNullOrEmpty(description))
                {
                    queryParams.Add("description", description);
                }
                // The query starts with "&", so DialogAddress is expected to contain a "?"
                // already. For example, Filename "a b" with an empty Description gives
                // "&name=a+b".
                query = queryParams.Count > 0 ? $"&{queryParams.ToString()}" : "";

                // Any exception from building the Uri or from Navigate is swallowed by the catch
                // below.
                var uploadDialog = new Uri(DialogAddress + query);
                webviewControl.CoreWebView2.Navigate(uploadDialog.AbsoluteUri);
            }
            catch (Exception)
            {
                // Supress .NET.HttpClient exception, see comment in "TryEnsureCookies"
            }
        }
    }

    private void ConnectionStateChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the Connected state fetches a dialog address; other states leave the previous
        // DialogAddress as it is.
        ConnectorState = InternalState.Result;
        if (ConnectorState == ConnectorState.Connected)
        {
            DialogAddress = WebViewConnector.GetUploadDialogAddress(AssetType);
        }
    }

    private static void RepositoryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as WebViewUploadControl;
        var connector = e.NewValue as IGalraTraConnector;

        if (connector == null || connector == null)
        {
            return;
        }

        // The flag is set even for an invalid configuration. DialogAddress is only set after
        // Connected, so Navigate still waits.
        control.isGalraTraConnectorInitialized = true;
        control.WebViewConnector = connector as GalraTraConnector;

        if (!connector.HasValidConfiguration())
        {
            // With an invalid configuration no connection check runs, so DialogAddress is never
            // fetched.
            control.InternalState.Update(_ => ConnectorState.InvalidConfiguration);
            return;
        }

        // The state is reset to Disconnected before the check runs. The check's result arrives
        // later through the Result change handler.
        control.InternalState.Update(_ => ConnectorState.Disconnected);
        control.InternalState.Update(control.WebViewConnector.CheckConnectionState);

        // On a first assignment DialogAddress is still empty, so this returns early. It only
        // navigates when a connector is reassigned while a valid address is already set.
        control.Navigate();
    }

    private void Upload(GalraTraUploadInfo info)
    {
        UploadCommand.Execute(info);
    }

    private void TryEnsureCookies()
    {
        // There is an issue that requires to handle authorization cookies separately: https://github.com/MicrosoftEdge/WebView2Feedback/issues/3959
        // GalraTra requires an authorization token and a refresh token

        var connector = Repository as GalraTraConnector;
        // Cookies can only be created once the WebView core exists and the dialog host is known.
        if (!string.IsNullOrEmpty(DialogAddress) && connector != null)
        {
            if (WebviewControl?.CoreWebView2 != null)
            {
                var address = new Uri(DialogAddress);

                // Creating a valid cookie, the library is missing this mandatory path attributes
                // and the underlying C++ code fails strangely (no exception at least)
                var authToken = WebviewControl.CoreWebView2.CookieManager.CreateCookie("auth._token.local", "Bearer " + connector.Configuration.AccessToken, address.Host, "/");
                // The refresh token is scoped to the same host and path "/" as the access token.
                var refreshAuthToken = WebviewControl.CoreWebView2.CookieManager.CreateCookie("auth._refresh_token.local", connector.RefreshToken, address.Host, "/");

                // Secure is set only for https, so an http dialog still receives the cookies.
                var isHttps = address.Scheme == Uri.UriSchemeHttps;

                // HttpOnly is off, so scripts in the dialog page can read both tokens.
                authToken.IsHttpOnly = false;
                authToken.IsSecure = isHttps;

                refreshAuthToken.IsHttpOnly = false;
                refreshAuthToken.IsSecure = isHttps;

                WebviewControl.CoreWebView2.CookieManager.AddOrUpdateCookie(authToken);
                WebviewControl.CoreWebView2.CookieManager.AddOrUpdateCookie(refreshAuthToken);
            }
        }
    }

    private async void WebViewUploadControl_Loaded(object sender, RoutedEventArgs e)
    {
        // The WebView core is created only once; later Loaded events keep the existing one.
        Loaded -= WebViewUploadControl_Loaded;
        // Subscribing before EnsureCoreWebView2Async means the completion event cannot fire
        // unobserved.
        WebviewControl.CoreWebView2InitializationCompleted += WebBrowserControl_CoreWebView2InitializationCompleted;

        // The WebView user data is kept under LocationService.DataPath. A null browser folder
        // selects the installed WebView2 runtime.
        var environment = await CoreWebView2Environment.CreateAsync(null, LocationService.DataPath);
        await WebviewControl.EnsureCoreWebView2Async(environment);
    }

    private void WebBrowserControl_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        // Unsubscribing makes the setup below run once per control.
        WebviewControl.CoreWebView2InitializationCompleted -= WebBrowserControl_CoreWebView2InitializationCompleted;

        WebviewControl.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
        WebviewControl.CoreWebView2.Settings.IsStatusBarEnabled = false;

        isWebViewInitialized = true;

        // SourceChanged is attached only after the core exists, because it reads CoreWebView2 and
        // Source.
        WebviewControl.CoreWebView2.SourceChanged += CoreWebView2_SourceChanged;

        Navigate();
    }

    private void CoreWebView2_SourceChanged(object? sender, CoreWebView2SourceChangedEventArgs e)
    {
        var source = WebviewControl.Source.ToString();

        if (source.StartsWith(WebViewConnector.GetUploadDialogAddress(AssetType)))
        {
            // This is just the original upload url with an increased sequence number
            // It happens sometimes and we should not do anything (esp. cancel)

            return;
        }

        var cancel = source.Substring(Math.Max(0, source.Length - 6)) == "cancel";

        var pattern = @".+:\/\/.+\/#upload\?data=(\{.*\}).*";
        RegexOptions options = RegexOptions.Multiline;
        MatchCollection? matchesUrl = Regex.Matches(HttpUtility.UrlDecode(source), pattern, options);

        var upload = matchesUrl.Count > 0 && matchesUrl[0].Groups.Count > 1;

        // Cancel is checked first, so a URL ending in "cancel" is never treated as an upload.
        if (cancel)
        {
            // Detach before View change (see below)
            WebviewControl.CoreWebView2.SourceChanged -= CoreWebView2_SourceChanged;

            CancelCommand.Execute(null);
            return;
        }

        if (upload)
        {
            // GalraTra suggests redirecting after upload with upload data base64-encoded in the URL
            // We want to suppress this redirect and cancel the window. We then invoke the actual upload
            // on the client. Note, we should detach before manipulating the web view to avoid deadlocks

            WebviewControl.CoreWebView2.SourceChanged -= CoreWebView2_SourceChanged;

            // Any missing key yields a null field through the ?. operators rather than an
            // exception.
            var jsonData = JObject.Parse(matchesUrl[0].Groups[1].Value);

            var name = jsonData["name"]?.ToString();
            var description = jsonData["description"]?.ToString();
            var tileServerGUID = jsonData["tileserverGuid"]?.ToString();
            var datasetGroupGUID = jsonData["datasetGroupGuid"]?.ToString();

            // FilePath and AssetType come from the control, and the remaining fields come from the
            // page's JSON.
            Upload(new GalraTraUploadInfo() { AssetType = AssetType, FilePath = FilePath, Name = name, Description = description, TileServerGUID = tileServerGUID, DatasetGroupGUID = datasetGroupGUID });
        }
    }
}
