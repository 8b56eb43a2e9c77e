/*
 * Drives a web-view chat frontend through browser-based sign-in, sanctions screening, backend
 * session setup and token refresh, and exposes the result as bindable view state. InitializeAsync
 * runs the steps in a fixed order: endpoints, connectivity, login, bearer token, screening, client
 * info, session, state data, refresh timer, frontend navigation. Each later step reads fields the
 * earlier ones filled: tokenResponse, userInfo, bearerToken and sessionId. Web-view events feed
 * back through the two handler commands, which inject auth cookies or switch CopilotViewType to an
 * error view. Logout, the timer callback and ClearLocalData all tear down that same shared state.
 */
namespace Zenlelio.Micro.Copilot.ViewModels
{
   using System;
   using System.Collections.Generic;
   using System.Globalization;
   using System.Net.Http;
   using System.Net.Http.Json;
   using System.Text;
   using System.Text.Json;
   using System.Text.Json.Nodes;
   using System.Threading;
   using System.Threading.Tasks;
   using System.Windows.Input;

   using CommunityToolkit.Mvvm.ComponentModel;
   using CommunityToolkit.Mvvm.Input;

   using Microsoft.Extensions.Logging;
   using Microsoft.Web.WebView2.Core;

   using Zenlelio.Micro.Copilot.Interfaces;
   using Zenlelio.Micro.Copilot.Internal.Utils;
   using Zenlelio.Micro.Copilot.Resources;
   using Zenlelio.Micro.Copilot.Responses;
   using Zenlelio.Micro.Authentication.SanctionScreening;
   using Zenlelio.Micro.Authentication.LorlaNia;
   using Zenlelio.Micro.Authentication.LorlaNia.Interfaces;

   /// <summary>
   /// Main view-model for the Microscopy Copilot user interface.
   /// </summary>
   public class CopilotViewModel : ObservableObject, IDisposable
   {
      /// <summary>
      /// The logger is the only dependency stored without a null check; every other required
      /// service throws ArgumentNullException in the constructor.
      /// </summary>
      private readonly ILogger logger;
      private readonly ICopilotStateData copilotStateDataService;
      private readonly ICopilotClientInfo copilotClientInfoService;
      private readonly IAuthenticationFactory authenticationFactory;
      private readonly ICopilotConfigurationService copilotConfigurationService;
      private readonly IInternetConnectionChecker internetConnectionChecker;
      private readonly IHttpClientFactory httpClientFactory;
      private readonly ISanctionsScreening sanctionsScreeningService;
      private readonly IUsageLoggingService usageLoggingService;

      /// <summary>
      /// Created fresh on each InitializeAsync and released through DisposeAuthentication; login,
      /// refresh, logout and token revocation all go through it, so they fail once it is null.
      /// </summary>
      private IRalnoNiaAuthentication? authentication;
      /// <summary>
      /// Gets or sets the decoded ID token payload for the authenticated user.
      /// </summary>
      private IdTokenPayload? userInfo;
      /// <summary>
      /// Starts true and is cleared only for the duration of a logout, so the UI cannot start a
      /// second logout while one is running.
      /// </summary>
      private bool isLogoutEnabled;
      /// <summary>
      /// Holds the ID, access and refresh tokens from login and is replaced on every refresh;
      /// ClearLocalData sets it back to null.
      /// </summary>
      private TokenResponse? tokenResponse;
      /// <summary>
      /// Assigned from the backend's session response; when it is null or empty, cookies are not
      /// written and ending the session does nothing.
      /// </summary>
      private string? sessionId;
      /// <summary>
      /// Stores the access token with a "Bearer " prefix, so a token "abc" is stored as "Bearer
      /// abc"; this exact value goes into both the request header and the auth cookie.
      /// </summary>
      private string? bearerToken;
      /// <summary>
      /// A one-shot timer that the callback reschedules itself, so at most one refresh is pending
      /// at any time.
      /// </summary>
      private System.Threading.Timer? refreshTokenTimer;
      /// <summary>
      /// Set once the backend session exists and used as the start time of both the login and the
      /// logout usage events.
      /// </summary>
      private DateTime sessionStartTimeStamp;
      /// <summary>
      /// Its token is passed to the browser login and to the screening retry, so cancelling it in
      /// DisposeAuthentication aborts either wait.
      /// </summary>
      private System.Threading.CancellationTokenSource? authenticationCancellationSource;

      /// <summary>
      /// How many seconds before token expiry the refresh runs; for example, ExpiresIn 3600 gives a
      /// refresh after 3540 seconds.
      /// </summary>
      private const int RefreshTokenThresholdInSeconds = 60;
      /// <summary>
      /// Upper bound in seconds handed to the screening service's retry loop at login.
      /// </summary>
      private const int ScreeningMaxWaitTimeSeconds = 60;
      /// <summary>
      /// Logout reasons recorded in the logout usage event; a null or empty reason is recorded as
      /// LogoutReasonManual, and LogoutReasonBlocked also keeps the Blocked view during logout.
      /// </summary>
      private const string LogoutReasonError = "ErrorLogout";
      private const string RefreshTokenFailure = "RefreshTokenFailure";
      private const string LogoutReasonManual = "Manual";
      private const string LogoutReasonBlocked = "SanctionsBlocked";
      /// <summary>
      /// Logout navigates here; InitializeAsync and HandleNavigationCompleted treat a page starting
      /// with this URI as the logged-out state.
      /// </summary>
      private const string LogoutRedirectUrl = "about:blank";
      /// <summary>
      /// Opened in the system's default handler by OpenSupportLink.
      /// </summary>
      private const string SupportUrl = "https://www.zenlelio.com/microscopy/en/service-support/support/contact-us.html?vaURL=www.zenlelio.com/microscopy/contact";
      /// <summary>
      /// Backing field for CopilotViewType; several computed properties read it.
      /// </summary>
      private CopilotViewType copilotViewType;

      /// <summary>
      /// The current WebView navigation URI.
      /// </summary>
      private Uri? pageSource;

      /// <summary>
      /// Backing field for <see cref="IsCopilotWindowVisible"/>.
      /// </summary>
      private bool isVisible;

      /// <summary>
      /// Created lazily on first access to the matching public property and reused afterwards.
      /// </summary>
      private IRelayCommand<IWebResourceRequestedArgs>? webResourceRequestedCommand;
      private IRelayCommand<INavigationCompletedArgs>? navigationCompletedCommand;

      /// <summary>
      /// Backing field for <see cref="IsUserAuthenticated"/>.
      /// </summary>
      private bool isUserAuthenticated;

      /// <summary>
      /// Initializes a new instance of the <see cref="CopilotViewModel"/> class.
      /// </summary>
      /// <param name="copilotClientInfoService"> The service to provide client information. </param>
      /// <param name="authenticationFactory"> The factory to create authentication instances. </param>
      /// <param name="usageLoggingService"> The service responsible for logging usage events. </param>
      /// <param name="cookieManager"> The cookie manager service. </param>
      /// <param name="copilotConfigurationService"> The service for managing Copilot configuration. </param>
      /// <param name="internetConnectionChecker"> The service to check internet connectivity. </param>
      /// <param name="httpClientFactory"> Provides a configured <see cref="HttpClient"/>. </param>
      /// <param name="sanctionsScreeningService"> The service for sanctions screening. </param>
      /// <param name="logger"> The logger instance for logging. </param>
      /// <param name="scriptingService"> The service for executing JavaScript. </param>
      /// <param name="copilotStateDataService"> The service to provide current application state. </param>
      /// <exception cref="ArgumentNullException"> Thrown when any required parameter is <see langword="null"/>. </exception>
      public CopilotViewModel(
          ICopilotClientInfo copilotClientInfoService,
          IAuthenticationFactory authenticationFactory,
          IUsageLoggingService usageLoggingService,
          ICookieManager cookieManager,
          ICopilotConfigurationService copilotConfigurationService,
          IInternetConnectionChecker internetConnectionChecker,
          IHttpClientFactory httpClientFactory,
          ISanctionsScreening sanctionsScreeningService,
          ILogger<CopilotViewModel> logger,
          IScriptingService scriptingService,
          ICopilotStateData? copilotStateDataService = null)
      {
         // The logger is stored without a null check.
         this.logger = logger;
         this.copilotClientInfoService = copilotClientInfoService ?? throw new ArgumentNullException(nameof(copilotClientInfoService));
         this.authenticationFactory = authenticationFactory ?? throw new ArgumentNullException(nameof(authenticationFactory));
         this.usageLoggingService = usageLoggingService ?? throw new ArgumentNullException(nameof(usageLoggingService));
         this.CookieManager = cookieManager ?? throw new ArgumentNullException(nameof(cookieManager));
         this.copilotConfigurationService = copilotConfigurationService ?? throw new ArgumentNullException(nameof(copilotConfigurationService));
         this.internetConnectionChecker = internetConnectionChecker ?? throw new ArgumentNullException(nameof(internetConnectionChecker));
         this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
         this.sanctionsScreeningService = sanctionsScreeningService ?? throw new ArgumentNullException(nameof(sanctionsScreeningService));
         // The null-forgiving operator only silences the compiler; the field can still be null,
         // which is why SendStateDataAsync checks it.
         this.copilotStateDataService = copilotStateDataService!;
         this.ScriptingService = scriptingService ?? throw new ArgumentNullException(nameof(scriptingService));

         // Login only resets state and shows the waiting page; the browser sign-in itself runs in
         // InitializeAsync through InitializeSessionCommand.
         this.LoginCommand = new RelayCommand(this.LoginCommandOnExecute);
         this.OpenSupportLinkCommand = new RelayCommand(this.OpenSupportLink);

         // The handler takes object, so the null-forgiving operator lets it bind to the string?
         // command signature; the argument becomes the logout reason.
         this.LogoutCommand = new AsyncRelayCommand<string>(this.LogoutCommandOnExecuteAsync!);
         this.BackToLoginCommand = new AsyncRelayCommand(this.BackToLoginOnExecuteAsync);
         this.InitializeSessionCommand = new AsyncRelayCommand(this.InitializeAsync);
         // Logout is available from the start and is disabled only while
         // LogoutCommandOnExecuteAsync runs.
         this.isLogoutEnabled = true;
      }

      /// <summary>
      /// Current view type in the main user interface.
      /// </summary>
      public CopilotViewType CopilotViewType
      {
         get => this.copilotViewType;
         set
         {
            // Notifications are also raised for the two computed properties that read the view
            // type, because they have no setters of their own to raise them.
            _ = this.SetProperty(ref this.copilotViewType, value);
            this.OnPropertyChanged(nameof(this.IsAuthenticationProcessStarted));
            this.OnPropertyChanged(nameof(this.ShouldShowBanner));
         }
      }

      /// <summary>
      /// Gets the command invoked when the login action is requested.
      /// </summary>
      public ICommand LoginCommand { get; }

      /// <summary>
      /// Gets the command invoked to open the web page on support.
      /// </summary>
      public ICommand OpenSupportLinkCommand { get; }

      /// <summary>
      /// Gets the command invoked when logout is requested.
      /// </summary>
      public IAsyncRelayCommand<string?> LogoutCommand { get; }

      /// <summary>
      /// Gets or sets the URI of the current WebView content.
      /// </summary>
      public Uri? PageSource
      {
         get
         {
            return this.pageSource;
         }

         set
         {
            // Uri overloads != to compare by value, so assigning an equal URI again raises no
            // notifications.
            if (this.pageSource != value)
            {
               this.pageSource = value;
               this.OnPropertyChanged(nameof(this.PageSource));
               // IsAuthenticationProcessStarted depends on the page URI, so it is notified
               // together with PageSource.
               this.OnPropertyChanged(nameof(this.IsAuthenticationProcessStarted));
            }
         }
      }

      /// <summary>
      /// Gets or sets a value indicating whether the Microscopy Copilot window is visible.
      /// </summary>
      public bool IsCopilotWindowVisible
      {
         get => this.isVisible;
         set
         {
            if (this.isVisible != value)
            {
               this.isVisible = value;

               // The started usage event is logged only on a false-to-true change; a repeated
               // true, or false, logs nothing.
               if (this.isVisible)
               {
                  this.LogCopilotStartedEventInPredictiveService();
               }
            }
         }
      }

      /// <summary>
      /// Gets a value indicating whether the banner should be shown.
      /// Shows banner when there's no banner to display (Start/Web views) or when user is authenticated.
      /// </summary>
      public bool ShouldShowBanner
      {
         get
         {
            // && binds tighter than ||, so this reads as (not NoInternet and not Error) or
            // authenticated; for example, the Error view with an authenticated user still shows
            // the banner.
            return this.CopilotViewType is not CopilotViewType.NoInternet &&
                   this.CopilotViewType is not CopilotViewType.Error ||
                   this.IsUserAuthenticated;
         }
      }

      /// <summary>
      /// Gets a value indicating whether the authentication process has started.
      /// </summary>
      public bool IsAuthenticationProcessStarted
      {
         get
         {
            // True only while the user is unauthenticated, and then either the view has left Start
            // or the page URI contains the frontend URL anywhere in it.
            return (this.CopilotViewType is not CopilotViewType.Start && !this.IsUserAuthenticated) ||
                   ((this.PageSource != null) && this.PageSource.AbsoluteUri.Contains(this.copilotConfigurationService.CopilotConfiguration.CopilotFrontendUrl) && !this.IsUserAuthenticated);
         }
      }

      /// <summary>
      /// Gets the command invoked when a WebResource request is about to be performed.
      /// </summary>
      public IRelayCommand<IWebResourceRequestedArgs> WebResourceRequestedCommand => this.webResourceRequestedCommand ??= new RelayCommand<IWebResourceRequestedArgs>(this.HandleWebResourceRequested);

      /// <summary>
      /// Gets the command invoked when a navigation has been completed.
      /// </summary>
      public IRelayCommand<INavigationCompletedArgs> NavigationCompletedCommand => this.navigationCompletedCommand ??= new RelayCommand<INavigationCompletedArgs>(this.HandleNavigationCompleted);

      /// <summary>
      /// Gets the command invoked when the user navigates back to the login view.
      /// </summary>
      public IAsyncRelayCommand BackToLoginCommand { get; }

      /// <summary>
      /// Gets the command invoked when the session is initialized.
      /// </summary>
      public IAsyncRelayCommand InitializeSessionCommand { get; }

      /// <summary>
      /// Gets or sets a value indicating whether the user is currently authenticated.
      /// </summary>
      public bool IsUserAuthenticated
      {
         get => this.isUserAuthenticated;
         internal set
         {
            // Raising PropertyChanged with an empty name tells bindings that every property
            // changed, so computed values such as ShouldShowBanner and HelloText update too.
            _ = this.SetProperty(ref this.isUserAuthenticated, value);
            this.OnPropertyChanged(string.Empty);
         }
      }

      /// <summary>
      /// Gets a value indicating whether the logout action is currently available.
      /// </summary>
      public bool IsLogoutEnabled
      {
         // Set only inside LogoutCommandOnExecuteAsync.
         get => this.isLogoutEnabled;
         private set => _ = this.SetProperty(ref this.isLogoutEnabled, value);
      }

      /// <summary>
      /// Gets a greeting string for the logged-in user, otherwise empty.
      /// </summary>
      public string HelloText => string.Format(CultureInfo.InvariantCulture, ResourceStrings.CopilotWindow_HelloText, this.userInfo?.GivenName ?? string.Empty);

      internal ICookieManager CookieManager { get; set; }

      internal IScriptingService ScriptingService { get; set; }

      /// <inheritdoc/>
      public void Dispose()
      {
         // The timer is stopped first so that a refresh cannot fire against authentication that is
         // being disposed.
         this.StopRefreshTokenTimer();
         this.DisposeAuthentication();
      }

      /// <summary>
      /// Sends json data to the backend with the given http method on the given endpoint.
      /// </summary>
      /// <param name="endpoint">The path of the endpoint on the backend.</param>
      /// <param name="method">The http method to use.</param>
      /// <param name="jsonContent">The data to transmit.</param>
      /// <returns>The string content from the http request.</returns>
      internal async Task<string> SendJsonRequest(string endpoint, HttpMethod method, JsonObject jsonContent)
      {
         // The named client comes from the factory, so its timeout and handlers are set wherever
         // that name is registered.
         var httpClient = this.httpClientFactory.CreateClient("CopilotClientWithTimeout");
         // The endpoint is appended to the backend URL as a raw string, so it must start with "/",
         // as in "/sessions".
         using var request = new HttpRequestMessage(method, this.copilotConfigurationService.CopilotConfiguration.CopilotBackendUrl + endpoint);
         request.Content = new StringContent(jsonContent.ToString(), Encoding.UTF8, "application/json");
         // bearerToken must already be set by SetBearerToken or a refresh; otherwise the header
         // carries a null value.
         httpClient.DefaultRequestHeaders.Add("Copilot-Authorization", this.bearerToken);
         var response = await httpClient.SendAsync(request);
         try
         {
            // The body is read and logged before EnsureSuccessStatusCode throws
            // HttpRequestException, so the server's error text lands in the log.
            if (!response.IsSuccessStatusCode)
            {
               var responseBody = await response.Content.ReadAsStringAsync();
               this.logger.LogError("HTTP request to {Endpoint} failed with status {StatusCode}. Response: {ResponseBody}", endpoint, (int)response.StatusCode, responseBody);
            }

            _ = response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
         }
         finally
         {
            // The response is disposed on both the success and the failure path.
            response.Dispose();
         }
      }

      /// <summary>
      /// Initializes the window and ensures the Microscopy Copilot app.
      /// </summary>
      /// <returns>A task representing the asynchronous operation.</returns>
      internal async Task InitializeAsync()
      {
         try
         {
            // Endpoints are refreshed before anything reads the backend or frontend URL.
            await this.copilotConfigurationService.ReadLatestEndpointsAsync();

            // Without connectivity the method stops at the NoInternet view and never starts a
            // login.
            if (!await this.internetConnectionChecker.IsInternetAvailableAsync())
            {
               this.CopilotViewType = CopilotViewType.NoInternet;
               return;
            }

            // A page at the logout URI means a logout has just finished, so no new login starts
            // automatically.
            if (this.PageSource != null && !string.IsNullOrEmpty(LogoutRedirectUrl) && this.PageSource.AbsoluteUri.StartsWith(LogoutRedirectUrl, StringComparison.InvariantCultureIgnoreCase))
            {
               return;
            }

            // An already-authenticated user on the frontend keeps the current session instead of
            // signing in again.
            if (this.IsUserAuthenticated && this.PageSource != null)
            {
               if (this.copilotConfigurationService.CopilotConfiguration?.CopilotFrontendUrl != null &&
                   this.PageSource.AbsoluteUri.StartsWith(this.copilotConfigurationService.CopilotConfiguration.CopilotFrontendUrl, StringComparison.InvariantCultureIgnoreCase))
               {
                  return;
               }
            }

            // The previous authentication and its cancellation source are released before new ones
            // are created, so an older login wait gets cancelled.
            this.DisposeAuthentication();

            // Create cancellation source for authentication operations
#pragma warning disable CA2000 // Dispose objects before losing scope
            this.authenticationCancellationSource = new System.Threading.CancellationTokenSource();
#pragma warning restore CA2000 // Dispose objects before losing scope
            // Each login gets a new authentication instance built from the current options.
            this.authentication = this.authenticationFactory.CreateAuthentication(this.copilotConfigurationService.RalnoNiaAuthenticationOptions);
            try
            {
               // Waits until the user finishes sign-in in the default browser, or until the token
               // is cancelled.
               this.tokenResponse = await this.authentication.LoginViaDefaultBrowserAsync(this.authenticationCancellationSource.Token);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
               // A failed login is logged and ends initialization without changing the view.
               this.logger.LogError(ex, "Error during Microscopy Copilot login process");
               return;
            }

            // userInfo and bearerToken must be filled before screening, which reads the token
            // subject, the e-mail and the access token.
            this.SetBearerToken();
            // Authenticated is set before screening, so a blocked user goes through the full
            // logout, which needs the live authentication and tokens.
            this.IsUserAuthenticated = true;

            // Perform sanctions screening after successful authentication
            if (!await this.PerformSanctionsScreeningAsync())
            {
               // User is blocked or screening timed out - do not proceed
               return;
            }

            // The client-info id feeds the session request, and the session id feeds the
            // state-data path, so these three calls must stay in this order.
            var clientInfoId = await this.SendClientInfoAsync();
            await this.RequestCopilotSessionAsync(clientInfoId);
            await this.SendStateDataAsync();

            // The timestamp is set before the login event, which reports it as the session start.
            this.sessionStartTimeStamp = DateTime.UtcNow;

            // Runs after the session request, so the event carries the new session id.
            this.LogUserLoggedInEventInPredictiveService();

            // Tokens that live 61 seconds or less refresh at their full lifetime; otherwise the
            // refresh is 60 seconds early. For example, ExpiresIn 62 gives 2 seconds and ExpiresIn
            // 61 gives 61.
            var timerDueInSeconds = this.tokenResponse!.ExpiresIn <= RefreshTokenThresholdInSeconds + 1 ? this.tokenResponse.ExpiresIn : this.tokenResponse.ExpiresIn - RefreshTokenThresholdInSeconds;
            this.StartRefreshTokenTimer(TimeSpan.FromSeconds(timerDueInSeconds));
            // Navigation to the frontend comes last; by then the session id and bearer token
            // exist, so the cookie handler can attach them.
            this.PageSource = new Uri(this.copilotConfigurationService.CopilotConfiguration.CopilotFrontendUrl);
         }
         catch (Exception ex)
         {
            // Any exception that escapes, including a failed backend call from SendJsonRequest,
            // ends in the Error view.
            this.logger.LogError(ex, "Error initializing Microscopy Copilot WebView");
            this.CopilotViewType = CopilotViewType.Error;
         }
      }

      /// <summary>
      /// Handles the event when a web resource is requested.
      /// This method checks if the status code indicates a failed request and updates the view type accordingly.
      /// In the other case we add cookies.
      /// </summary>
      /// <param name="eventArgs">The event data for the web resource request.</param>
      internal void HandleWebResourceRequested(IWebResourceRequestedArgs eventArgs)
      {
         // Runs the connectivity check synchronously for each resource request, so the handler
         // blocks until the check finishes.
         if (!AsyncHelper.RunFromSync(this.internetConnectionChecker.IsInternetAvailableAsync))
         {
            this.CopilotViewType = CopilotViewType.NoInternet;
            return;
         }

         // A missing response gives a null status, which matches neither pattern, so the request
         // falls through to cookie handling; a 302 passes, while 404 or 0 go to
         // HandleErrorStatusCode.
         if (eventArgs.Response?.StatusCode is < 200 or >= 400)
         {
            // Response is non-null here, because only a non-null status code can match the pattern
            // above.
            this.HandleErrorStatusCode(eventArgs.Response!.StatusCode, eventArgs.Request.Uri);
            return;
         }

         // Cookie handling is reached only for requests that had no error response.
         this.AddCookiesForCopilotFrontEndUri(eventArgs.Request.Uri);
      }

      /// <summary>
      /// Adds cookies to a request for a authenticated Microscopy Copilot session for the given URI having the frontend url as prefix.
      /// </summary>
      /// <param name="uri">The URI the cookies are intended to.</param>
      internal void AddCookiesForCopilotFrontEndUri(string uri)
      {
         // Requires PageSource to be non-null. Cookies are refreshed only when both the current
         // page and the requested URI start with the frontend URL, compared case-insensitively, so
         // other hosts never receive them.
         if (!this.PageSource!.AbsoluteUri.StartsWith(this.copilotConfigurationService.CopilotConfiguration.CopilotFrontendUrl, StringComparison.InvariantCultureIgnoreCase) ||
             !uri.StartsWith(this.copilotConfigurationService.CopilotConfiguration.CopilotFrontendUrl, StringComparison.InvariantCultureIgnoreCase))
         {
            return;
         }

         this.AddOrUpdateCookies();
      }

      /// <summary>
      /// Clears all local user authentication and session data from the client.
      /// </summary>
      internal void ClearLocalData()
      {
         // Cookies are deleted before the tokens are cleared, so the web view loses the session
         // along with the in-memory state.
         this.CookieManager?.DeleteAllCookies();
         this.sessionId = null;
         // Clearing userInfo through SetUserInfo also raises HelloText, which then shows an empty
         // name.
         this.SetUserInfo(null);
         this.bearerToken = null;
         this.tokenResponse = null;
         // Resets the screening service's own state so that the next login is screened again.
         this.sanctionsScreeningService?.Reset();
         this.DisposeAuthentication();
         // Comes last, because its all-properties notification should reflect the state after
         // everything else has been cleared.
         this.IsUserAuthenticated = false;
      }

      /// <summary>
      /// Events triggered when the user wants to log out.
      /// </summary>
      /// <param name="logoutReason">Reason for the logout, "ErrorLogout" or "RefreshTokenFailure".</param>
      internal async Task LogoutCommandOnExecuteAsync(object logoutReason)
      {
            // A non-string argument becomes null and is recorded as the manual reason.
            var logoutReasonString = logoutReason as string;
            // A blocked logout must not overwrite the Blocked view that the caller already set.
            var isBlockedLogout = logoutReasonString == LogoutReasonBlocked;

            // Disabling logout and stopping the timer first keeps a refresh or a second logout
            // from running while the tokens are invalidated.
            this.IsLogoutEnabled = false;
            this.StopRefreshTokenTimer();

            // A failure to end the backend session is only logged, so logout goes on to invalidate
            // the tokens.
            try
            {
                // End the active session before logout
                await this.EndActiveSessionAsync();
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error closing the active Microscopy Copilot session");
            }

            // Each step runs only if the one before it returned true, because && short-circuits;
            // success means a silent logout, both revocations, and a final check that the access
            // token no longer validates. Any exception, including one from a null authentication,
            // goes to the catch.
            try
          {
              // Log out silently, revoke both tokens and verify that the access token is no longer valid
              var tokensInvalidated = await this.authentication!.LogoutSilentlyAsync(this.tokenResponse!.IdToken, CancellationToken.None)
                  && await this.authentication.RevokeTokenAsync(this.tokenResponse.AccessToken, "access_token", CancellationToken.None)
                  && await this.authentication.RevokeTokenAsync(this.tokenResponse.RefreshToken, "refresh_token", CancellationToken.None)
                  && !await this.authentication.ValidateAccessToken(this.tokenResponse.AccessToken, CancellationToken.None);

              // Either outcome still leads to local cleanup; an incomplete server logout only
              // changes the log level.
              if (tokensInvalidated)
              {
                  this.logger.LogInformation("Silent logout completed and verified successfully");
              }
              else
              {
                  this.logger.LogWarning("Silent logout may not have completed on server, but continuing with local cleanup");
              }

              if (!isBlockedLogout)
              {
                  this.CopilotViewType = CopilotViewType.Start;
              }

              // Navigating to the logout URI is what HandleNavigationCompleted and InitializeAsync
              // later recognize as the logged-out state.
              this.PageSource = new Uri(LogoutRedirectUrl);
          }
          catch (Exception ex)
          {
              this.logger.LogError(ex, "Error during Microscopy Copilot silent logout process");

              // On failure the Error view replaces Start, unless a blocked logout keeps the
              // Blocked view.
              if (!isBlockedLogout)
              {
                  this.CopilotViewType = CopilotViewType.Error;
              }
          }
          finally
          {
              // The logout event is logged before ClearLocalData, because clearing nulls the
              // session id that the event reports.
              this.LogUserLoggedOutEventInPredictiveService(logoutReasonString);
              this.ClearLocalData();
              // Logout becomes available again even if an earlier step threw.
              this.IsLogoutEnabled = true;
          }
      }

      /// <summary>
      /// Ends the active session for the logged-in user.
      /// </summary>
      /// <returns>A task that represents the asynchronous operation.</returns>
      internal async Task EndActiveSessionAsync()
      {
         // Without a session there is nothing to end, so the backend is not called.
         if (string.IsNullOrEmpty(this.sessionId))
         {
            return;
         }

         // For a session id "s1" this sends PATCH /sessions/s1 with {"active": false}; an error
         // status throws through SendJsonRequest.
         var endpoint = $"/sessions/{this.sessionId}";
         var data = new JsonObject
         {
            ["active"] = false,
         };

         await this.SendJsonRequest(endpoint, new HttpMethod("PATCH"), data);
      }

      /// <summary>
      /// Creates a data URI for the waiting page HTML.
      /// </summary>
      /// <returns>A data URI containing the waiting page HTML.</returns>
      private static Uri CreateWaitingPageUri()
      {
         // Shown while the external browser sign-in is in progress; it is plain inline HTML and
         // loads nothing from the network.
         var html = """

            <!DOCTYPE html>
            <html>
            <head>
                <title>Authenticating...</title>
                <style>
                    body {
                        margin: 0;
                        padding: 0;
                        background: #f5f5f5;
                        font-family: 'Segoe UI', Arial, sans-serif;
                        display: flex;
                        justify-content: center;
                        align-items: center;
                        height: 100vh;
                        flex-direction: column;
                    }
                    
                    .spinner {
                        width: 40px;
                        height: 40px;
                        border: 4px solid #e0e0e0;
                        border-top: 4px solid #0078d4;
                        border-radius: 50%;
                        animation: spin 1s linear infinite;
                        margin-bottom: 20px;
                    }
                    
                    @keyframes spin {
                        0% { transform: rotate(0deg); }
                        100% { transform: rotate(360deg); }
                    }
                    
                    .message {
                        color: #333;
                        font-size: 16px;
                        text-align: center;
                    }
                    
                    .logo {
                        margin-bottom: 30px;
                        color: #0078d4;
                        font-size: 24px;
                        font-weight: 300;
                    }
                </style>
            </head>
            <body>
                <div class='logo'>Microscopy Copilot</div>
                <div class='spinner'></div>
                <div class='message'>Authenticating with ZENLELIO ID...</div>
            </body>
            </html>
            """;

         // Base64 encoding lets the HTML go into a data URI without escaping quotes, spaces or
         // line breaks.
         var encodedHtml = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(html));
         return new Uri($"data:text/html;base64,{encodedHtml}");
      }

      /// <summary>
      /// Opens the ZENLELIO contact support page in the default browser.
      /// </summary>
      private void OpenSupportLink()
      {
         try
         {
            // The using only releases the process handle; the opened program keeps running.
            using var process = new System.Diagnostics.Process();
            // UseShellExecute is required to open a URL with the system's default handler rather
            // than treat it as an executable.
            process.StartInfo = new System.Diagnostics.ProcessStartInfo(SupportUrl)
            {
               UseShellExecute = true,
            };

            _ = process.Start();
         }
         catch (Exception ex)
         {
            // A failure only goes to the log; the UI gets no error view.
            this.logger.LogError(ex, "Failed to open support link {SupportUrl}", SupportUrl);
         }
      }

      /// <summary>
      /// Performs sanctions screening check for the authenticated user.
      /// </summary>
      /// <returns>True if the user is allowed to access the application; false otherwise.</returns>
      private async Task<bool> PerformSanctionsScreeningAsync()
      {
         // Returns true only for a compliant user or one matched by the internal-domain check;
         // every other outcome returns false, and the caller then stops initialization.
         try
         {
            // Extract account ID from userInfo.Subject (GUID)
            if (this.userInfo?.Subject == null || !Guid.TryParse(this.userInfo.Subject, out var accountId))
            {
               // The subject must parse as a GUID, because the screening service takes a Guid
               // account id.
               this.logger.LogError("Failed to extract account ID from user token for sanctions screening");
               this.CopilotViewType = CopilotViewType.Error;
               return false;
            }

            // Bypass screening for ZENLELIO employees (email ends with @zenlelio.com but not .ext@zenlelio.com)
            if (this.IsZenlelioInternalUser())
            {
               // Internal users skip screening, so neither the service nor the network is called
               // for them.
               this.logger.LogInformation("User is a ZENLELIO internal employee, skipping sanctions screening");
               return true;
            }

            // Screening happens only after the subject parsed and the internal-domain check
            // failed.
            this.logger.LogInformation("Starting sanctions screening for account {AccountId}", accountId);

            // Perform screening
            var result = await this.sanctionsScreeningService.CheckUserScreeningWithRetryAsync(
                accountId,
                this.tokenResponse!.AccessToken,
                ScreeningMaxWaitTimeSeconds,
                this.authenticationCancellationSource?.Token ?? CancellationToken.None);

            // The checks run in this order, so if a result reported more than one state, access
            // would win over blocked, and blocked over pending.
            if (result.IsAccessAllowed)
            {
               this.logger.LogInformation("Sanctions screening passed, user is compliant");
               return true;
            }

            if (result.IsBlocked)
            {
               // The Blocked view is set before logout, and the LogoutReasonBlocked reason then
               // keeps logout from replacing it with Start or Error.
               this.logger.LogWarning("User is blocked by sanctions screening. Account {AccountId}", accountId);
               this.LogSanctionsBlockedEvent(accountId);
               this.CopilotViewType = CopilotViewType.Blocked;

               // Logout and clear tokens
               await this.LogoutCommandOnExecuteAsync(LogoutReasonBlocked);
               return false;
            }

            if (result.IsPending)
            {
               // Still pending after the retry window is treated as a failure, so the user sees
               // the Error view and no session is created.
               this.logger.LogWarning("Sanctions screening timed out while pending");
               this.CopilotViewType = CopilotViewType.Error;
               return false;
            }

            // Unexpected state - treat as error
            this.logger.LogError("Sanctions screening returned unexpected result. Status {Status}, Error {ErrorMessage}", result.Status, result.ErrorMessage);
            // Any other status falls through to the Error view, with the status and error message
            // in the log.
            this.CopilotViewType = CopilotViewType.Error;
            return false;
         }
         catch (OperationCanceledException)
         {
            // Cancellation comes from DisposeAuthentication cancelling the login token; the view
            // is left unchanged because another flow is already in charge.
            this.logger.LogInformation("Sanctions screening was cancelled");
            return false;
         }
         catch (Exception ex)
         {
            this.logger.LogError(ex, "Error during sanctions screening");
            this.CopilotViewType = CopilotViewType.Error;
            return false;
         }
      }

      /// <summary>
      /// Performs a sanctions re-check during token refresh.
      /// </summary>
      /// <returns>True if user is still compliant, false if blocked.</returns>
      private async Task<bool> RecheckSanctionsScreeningAsync()
      {
         // Unlike the login check, this returns false only for an explicit blocked result; parse
         // failures, pending results and exceptions all return true.
         try
         {
            if (this.userInfo?.Subject == null || !Guid.TryParse(this.userInfo.Subject, out var accountId))
            {
               this.logger.LogError("Failed to extract account ID for sanctions re-check");
               return true; // Don't block on parsing errors during refresh
            }

            // ZENLELIO employees are exempt from binary sanctions screening
            if (this.IsZenlelioInternalUser())
            {
               // Internal users are exempt here as well, so no screening call is made for them.
               return true;
            }

            this.logger.LogInformation("Re-checking sanctions screening for account {AccountId}", accountId);

            // A single check without retries, so the timer callback does not wait for the retry
            // window.
            var result = await this.sanctionsScreeningService.CheckUserScreeningAsync(
                accountId,
                this.tokenResponse!.AccessToken,
                CancellationToken.None);

            if (result.IsBlocked)
            {
               this.logger.LogWarning("User is now blocked by sanctions screening during re-check. Account {AccountId}", accountId);
               return false;
            }

            // Pending results keep the user signed in, and the next refresh runs the check again.
            if (result.IsPending)
            {
               // Keep existing state during re-check if pending
               this.logger.LogInformation("Sanctions re-check returned pending, will check again on next refresh");
            }

            return true;
         }
         catch (Exception ex)
         {
            this.logger.LogError(ex, "Error during sanctions re-check");
            // Don't block on errors during refresh
            return true;
         }
      }

      /// <summary>
      /// Determines if the current user is a ZENLELIO internal employee.
      /// Users with @zenlelio.com email (excluding .ext@zenlelio.com) are considered internal.
      /// </summary>
      /// <returns>True if the user is a ZENLELIO internal employee; false otherwise.</returns>
      private bool IsZenlelioInternalUser()
      {
         // Users without an e-mail claim are treated as external, so they are always screened.
         if (this.userInfo?.Email == null)
         {
            return false;
         }

         // The address must end with the checked domain and must not contain the ".ext@" form of
         // it; an address of that ext form is treated as external even though it ends with the
         // domain.
         var email = this.userInfo.Email.ToLowerInvariant();
         var endsWithZenlelioDomain = email.EndsWith("@zenlelio.com", StringComparison.OrdinalIgnoreCase);
         var isExternalZenlelio = email.Contains(".ext@zenlelio.com", StringComparison.OrdinalIgnoreCase);

         return endsWithZenlelioDomain && !isExternalZenlelio;
      }

      /// <summary>
      /// Logs a sanctions blocked event.
      /// </summary>
      /// <param name="accountId">The account ID that was blocked.</param>
      private void LogSanctionsBlockedEvent(Guid accountId)
      {
         // Records the blocked account with no end time, separately from the later logout event.
         this.usageLoggingService.LogUsage(DateTime.UtcNow, null, new Dictionary<string, object>
          {
             ["Action"] = "SanctionsScreeningBlocked",
             ["AccountId"] = accountId.ToString(),
          });
      }

      /// <summary>
      /// Sets the user information if it differs from the current user information and updates the greeting text.
      /// </summary>
      /// <param name="newUserInfo">The new user information.</param>
      private void SetUserInfo(IdTokenPayload? newUserInfo)
      {
         // Compares by reference, so an equal payload held in a different instance still counts as
         // new and raises the HelloText notification.
         if (!ReferenceEquals(this.userInfo, newUserInfo))
         {
            this.userInfo = newUserInfo;
            this.OnPropertyChanged(nameof(HelloText));
         }
      }

      /// <summary>
      /// Adds or updates authentication cookies for the Microscopy Copilot session to the all cookies store.
      /// </summary>
      private void AddOrUpdateCookies()
      {
         // Needs both a bearer token and a session id; before the session exists, or after
         // cleanup, no cookies are written.
         if (this.CookieManager == null || string.IsNullOrEmpty(this.bearerToken) || string.IsNullOrEmpty(this.sessionId))
         {
            return;
         }

         // Cookies are scoped to the frontend host with path "/", so every page on that host
         // receives them.
         var host = new Uri(this.copilotConfigurationService.CopilotConfiguration.CopilotFrontendUrl).Host;
         // Only the auth cookie is HttpOnly, which keeps it out of page scripts; the other three
         // cookies stay readable by the frontend.
         var tokenCookie = this.CookieManager.CreateCookie("Copilot-Authorization", this.bearerToken!, host, "/");
         tokenCookie.IsHttpOnly = true;
         tokenCookie.IsSecure = true;
         tokenCookie.SameSite = CoreWebView2CookieSameSiteKind.Strict;

         var embeddedCookie = this.CookieManager.CreateCookie("Copilot-Embedded", "True", host, "/");
         embeddedCookie.IsSecure = true;
         embeddedCookie.SameSite = CoreWebView2CookieSameSiteKind.Strict;

         var sessionCookie = this.CookieManager.CreateCookie("Copilot-Session-Id", this.sessionId!, host, "/");
         sessionCookie.IsSecure = true;
         sessionCookie.SameSite = CoreWebView2CookieSameSiteKind.Strict;

         // Requires tokenResponse, which always holds here, because the checks above pass only
         // while a bearer token exists.
         var idCookie = this.CookieManager.CreateCookie("Copilot-ID", this.tokenResponse!.IdToken, host, "/");
         idCookie.IsSecure = true;
         idCookie.SameSite = CoreWebView2CookieSameSiteKind.Strict;

         // These calls are repeated on every matching request and after each token refresh, so the
         // cookies always carry the current bearer token.
         this.CookieManager.AddOrUpdateCookie(tokenCookie);
         this.CookieManager.AddOrUpdateCookie(embeddedCookie);
         this.CookieManager.AddOrUpdateCookie(sessionCookie);
         this.CookieManager.AddOrUpdateCookie(idCookie);
      }

      /// <summary>
      /// Sets the bearer token and user information based on the token response.
      /// </summary>
      private void SetBearerToken()
      {
         // Decodes the ID token payload into userInfo; screening and HelloText both read from it.
         this.SetUserInfo(this.authentication!.GetPayloadOfIdToken(this.tokenResponse!.IdToken));
         this.bearerToken = $"Bearer {this.tokenResponse.AccessToken}";
      }

      /// <summary>
      /// Sends client information to the backend and retrieves the client info ID.
      /// </summary>
      /// <returns>The client info ID.</returns>
      private async Task<string> SendClientInfoAsync()
      {
          // Client info is posted as the service provides it; the returned Id is needed to open a
          // session.
          var content = await this.SendJsonRequest("/client-info", HttpMethod.Post, this.copilotClientInfoService.ClientInfo);
          var response = JsonSerializer.Deserialize<ClientInfoResponse>(content)!;
          // A response without an Id returns null despite the operator, and
          // RequestCopilotSessionAsync then sends that null.
          return response.Id!;
      }

      /// <summary>
      /// Requests a Microscopy Copilot session by sending the client info ID to the backend.
      /// </summary>
      /// <param name="clientInfoId">The client info ID.</param>
      private async Task RequestCopilotSessionAsync(string clientInfoId)
      {
          var newBody = new JsonObject
          {
              ["clientInfoId"] = clientInfoId,
          };

          // Creates the backend session that cookies, state data and usage events refer to.
          var content = await this.SendJsonRequest("/sessions", HttpMethod.Post, newBody);
          var response = JsonSerializer.Deserialize<SessionResponse>(content)!;
          // A missing Id leaves sessionId null, which later disables the cookies and the session
          // end call.
          this.sessionId = response?.Id;
      }

      /// <summary>
      /// Provides the current application state data to Copilot.
      /// </summary>
      private async Task SendStateDataAsync()
      {
         // The state service is optional in the constructor, so without it no state data is sent.
         if (this.copilotStateDataService is not null)
         {
            // The path uses sessionId, so this call must run after RequestCopilotSessionAsync.
            await this.SendJsonRequest($"/sessions/{this.sessionId}/states", HttpMethod.Post, this.copilotStateDataService.StateData);
         }
      }

      /// <summary>
      /// Handles the completion of a navigation event, updating the app state or setting an
      /// error view type based on the outcome.
      /// </summary>
      /// <param name="e">An object containing information about the completed navigation event.</param>
      private void HandleNavigationCompleted(INavigationCompletedArgs e)
      {
         if (e.IsSuccess)
         {
            // HttpStatusCode may not be set on every CoreWebView2WebErrorStatus => throws exception then
            if (e.HttpStatusCode >= 400)
            {
               this.logger.LogError("Microscopy Copilot NavigationCompleted success but bad status on navigation complete: Got status code {0}, {1}", e.HttpStatusCode, e.WebErrorStatus);
               this.CopilotViewType = CopilotViewType.Error;
               return;
            }

            // Landing on the logout URI shows Start, unless the user was blocked, in which case
            // the Blocked view stays.
            if (this.PageSource!.AbsoluteUri.StartsWith(LogoutRedirectUrl, StringComparison.OrdinalIgnoreCase))
            {
               if (this.CopilotViewType is not CopilotViewType.Blocked)
               {
                  this.CopilotViewType = CopilotViewType.Start;
               }

               // Setting the URI again has no effect when it is already equal, because the setter
               // compares by value.
               this.PageSource = new Uri(LogoutRedirectUrl);
               return;
            }

            // The input is focused only on the exact frontend root URI; deeper frontend paths do
            // not match.
            if (this.PageSource == new Uri(this.copilotConfigurationService.CopilotConfiguration.CopilotFrontendUrl))
            {
               this.TryFocusInputField();
            }

            return;
         }

         switch (e.WebErrorStatus)
         {
            // Aborted or reset connections are only logged and keep the current view; every other
            // failure switches to Error.
            case CoreWebView2WebErrorStatus.ConnectionAborted:
            case CoreWebView2WebErrorStatus.ConnectionReset:
               this.logger.LogError("Microscopy Copilot NavigationCompleted handled error: {ErrorStatus}", e.WebErrorStatus);
               break;

            default:
               this.logger.LogError("Microscopy Copilot NavigationCompleted error status raising generic error: {ErrorStatus}", e.WebErrorStatus);
               this.CopilotViewType = CopilotViewType.Error;
               break;
         }
      }

      /// <summary>
      /// Attempts to focus the input field inside the Microscopy Copilot WebView.
      /// </summary>
      private void TryFocusInputField()
      {
         // When scripting is not ready the method returns without trying to focus.
         if (!this.ScriptingService.IsInitialized)
         {
            return;
         }

         this.ScriptingService.FocusWebview();

         // The script checks for the prompt textarea every 100 ms and gives up after 5000 ms,
         // resolving true if it focused the field and false on timeout.
         var focusScript = """
            new Promise(resolve => {

                const timeout = setTimeout(() => {
                    clearInterval(interval);
                    resolve(false);
                }, 5000);

                const interval = setInterval(() => {

                    const input = document.querySelector(
                        'textarea.prompt-section-input'
                    );

                    if (input) {
                        clearInterval(interval);
                        clearTimeout(timeout);

                        input.focus();
                        resolve(true);
                    }

                }, 100);

            });
            """;

         // The script's result is not awaited or checked here.
         this.ScriptingService.ExecuteJS(focusScript);
      }

      /// <summary>
      /// Handles navigation based on error status codes.
      /// </summary>
      /// <param name="statusCode">The error status code received.</param>
      /// <param name="uri">The URI that caused the error.</param>
      private void HandleErrorStatusCode(int statusCode, string uri)
      {
         this.logger.LogError("Error HTTP status code {StatusCode} from Microscopy Copilot website: {Uri}", statusCode, uri);

         // Status 0 means the request got no HTTP response, so it is shown as no internet rather
         // than a server error.
         if (statusCode == 0)
         {
            this.CopilotViewType = CopilotViewType.NoInternet;
            return;
         }

         this.CopilotViewType = CopilotViewType.Error;
      }

      /// <summary>
      /// Handles the execution of the login command.
      /// </summary>
      private void LoginCommandOnExecute()
      {
         // The timer is stopped first so that a pending refresh cannot run against the tokens
         // ClearLocalData is about to discard.
         this.StopRefreshTokenTimer();
         this.ClearLocalData();
         // Shows the local waiting page while sign-in runs in the external browser.
         this.PageSource = CreateWaitingPageUri();
         this.CopilotViewType = CopilotViewType.Web;
      }

      /// <summary>
      /// Starts the token refresh timer.
      /// </summary>
      /// <param name="tokenTimeSpan">The time span until the timer triggers.</param>
      private void StartRefreshTokenTimer(TimeSpan tokenTimeSpan)
      {
         // Any older timer is disposed first, so two refresh schedules can never overlap.
         this.StopRefreshTokenTimer();

         // Do the first callback after the given time span
         this.refreshTokenTimer = new System.Threading.Timer(this.RefreshTokenCallback, null, tokenTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);
      }

      /// <summary>
      /// Refreshes the authentication token and updates cookies.
      /// </summary>
      /// <param name="state">Timer state object used by the timer system.</param>
      private void RefreshTokenCallback(object? state)
      {
         try
         {
            // Runs on a thread-pool thread and blocks it until the refresh returns; if anything in
            // the try throws, the catch starts a logout with the refresh-failure reason.
            this.tokenResponse = AsyncHelper.RunFromSync(() => this.authentication!.RefreshAccessTokenAsync(this.tokenResponse!.RefreshToken, CancellationToken.None));
            // Only the tokens and the bearer token change here; userInfo keeps the payload decoded
            // at login.
            this.bearerToken = $"Bearer {this.tokenResponse.AccessToken}";

            // Re-check sanctions screening during token refresh
            var userStillAllowed = AsyncHelper.RunFromSync(this.RecheckSanctionsScreeningAsync);
            if (!userStillAllowed)
            {
               this.logger.LogWarning("User blocked during sanctions re-check, initiating logout");
               // UI state changes are marshalled through DispatchedAction, because this callback
               // does not run on the UI thread.
               DispatchedAction.Invoke(() =>
               {
                   this.CopilotViewType = CopilotViewType.Blocked;
               });
               // Logging out with the blocked reason keeps the Blocked view set just before, and
               // the return skips rescheduling, so no further refresh happens.
               DispatchedAction.InvokeAsync(async () => await this.LogoutCommand.ExecuteAsync(LogoutReasonBlocked), this.logger);
               return;
            }

            // Same schedule as at login; for example, a refreshed token with ExpiresIn 3600 is
            // refreshed again after 3540 seconds.
            var timerDueInSeconds = this.tokenResponse.ExpiresIn <= RefreshTokenThresholdInSeconds + 1 ? this.tokenResponse.ExpiresIn : this.tokenResponse.ExpiresIn - RefreshTokenThresholdInSeconds;
            // Cookies are rewritten so that the web view sends the new bearer token on its next
            // requests.
            DispatchedAction.Invoke(() => this.AddOrUpdateCookies());

            // Re-arms the one-shot timer for the next refresh, leaving the period infinite.
            this.refreshTokenTimer!.Change(TimeSpan.FromSeconds(timerDueInSeconds), System.Threading.Timeout.InfiniteTimeSpan);
         }
         catch (Exception ex)
         {
            this.logger.LogError(ex, "Refreshing the token for Microscopy Copilot failed");
            // A refresh failure signs the user out through the command on the dispatcher; the
            // timer is not re-armed.
            DispatchedAction.InvokeAsync(async () => await this.LogoutCommand.ExecuteAsync(RefreshTokenFailure), this.logger);
         }
      }

      /// <summary>
      /// Stops the token refresh timer and releases any associated resources.
      /// </summary>
      private void StopRefreshTokenTimer()
      {
         // Safe to call repeatedly; it does nothing once the field is null.
         if (this.refreshTokenTimer != null)
         {
            this.refreshTokenTimer.Dispose();
            this.refreshTokenTimer = null;
         }
      }

      /// <summary>
      /// Handles return to login screen command (used for errors of no internet).
      /// </summary>
      /// <returns>An asynchronous task representing the operation.</returns>
      private async Task BackToLoginOnExecuteAsync()
      {
         // If user is not authenticated, just return to start without logout
         if (!this.IsUserAuthenticated)
         {
            // An unauthenticated user has no tokens to revoke, so only the view is reset.
            this.CopilotViewType = CopilotViewType.Start;
            return;
         }

         // Otherwise, perform full logout
         await this.LogoutCommand.ExecuteAsync(LogoutReasonError);

         // Dispose authentication to free resources
         this.DisposeAuthentication();
      }

        /// <summary>
      /// Disposes the authentication instance with proper resource cleanup.
      /// </summary>
      private void DisposeAuthentication()
      {
         // Only runs while an authentication instance exists; without one, the cancellation source
         // is left untouched.
         if (this.authentication != null)
         {
            try
            {
               // Cancel operations and dispose cancellation source
               this.authenticationCancellationSource?.Cancel();
               this.authenticationCancellationSource?.Dispose();
               this.authenticationCancellationSource = null;

               this.authentication.Dispose();
            }
            catch (Exception ex)
            {
               this.logger.LogWarning(ex, "Error disposing authentication");
            }
            finally
            {
               // The field is cleared even when disposal throws, so a later InitializeAsync always
               // starts with a new instance.
               this.authentication = null;
            }
         }
      }

      /// <summary>
      /// Logs a user logged in event to the pcc predictive service.
      /// </summary>
      private void LogUserLoggedInEventInPredictiveService()
      {
         // Has a start time but no end time, and the logout event later reuses the same start
         // time.
         this.usageLoggingService.LogUsage(this.sessionStartTimeStamp, null, new Dictionary<string, object>
         {
            ["Action"] = "UserLoggedIn",
            ["MicroscopyCopilotSessionId"] = this.sessionId!,
         });
      }

      /// <summary>
      /// Logs a user logged out event to the pcc predictive service.
      /// </summary>
      private void LogUserLoggedOutEventInPredictiveService(string? logoutReason)
      {
         // A null or empty reason is recorded as LogoutReasonManual, which covers a logout command
         // run without an argument.
         this.usageLoggingService.LogUsage(this.sessionStartTimeStamp, DateTime.UtcNow, new Dictionary<string, object>
         {
            ["Action"] = "UserLoggedOut",
            ["Reason"] = string.IsNullOrEmpty(logoutReason) ? LogoutReasonManual : logoutReason,
            ["MicroscopyCopilotSessionId"] = this.sessionId!,
         });
      }

      /// <summary>
      /// Logs copilot started event to the pcc predictive service.
      /// </summary>
      private void LogCopilotStartedEventInPredictiveService()
      {
         // When the window is opened before login, the session id is null and IsUserAuthenticated
         // is false.
         this.usageLoggingService.LogUsage(DateTime.UtcNow, null, new Dictionary<string, object>
         {
            ["Action"] = "MicroscopyCopilotStarted",
            ["IsUserAuthenticated"] = this.IsUserAuthenticated,
            ["MicroscopyCopilotSessionId"] = this.sessionId!,
         });
      }
   }
}
