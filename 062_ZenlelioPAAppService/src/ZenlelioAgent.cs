/*
 * Hosts the agent as a Windows service. Main sets up logging and an Autofac container, makes it
 * SignalR's global resolver and runs the service resolved from it. OnStart checks the Quararex
 * framework directory, then starts RunAgentAsync in the background alongside the tray icon SignalR
 * host. RunAgentAsync waits for connection consent, obtains a connected client from CreateClient,
 * runs the updater once and then hands control to ClientLoop until the client shuts down. The
 * static Client and Thing are shared across these steps, and running out of time in either phase
 * ends the process.
 */
using Autofac;
using Autofac.Integration.SignalR;
using log4net.Appender;
using log4net.Config;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using NLog;
using NLog.Config;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.PA.App.Service.Dependencies;
using Zenlelio.PA.App.Service.Dependencies.Logging;
using Zenlelio.PA.App.Service.Dependencies.SignalR;
using Zenlelio.PA.App.Service.Helper;
using Zenlelio.PA.App.Service.Modules.Updater;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol;
using Zenlelio.PA.Shared.Resources;
using Zenlelio.PA.Shared.Resources.Properties;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Domain.Thing;
using Zenlelio.PA.TWX.Shared.Helpers;
using Zenlelio.PA.TWX.Shared.Quararex;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using Zenlelio.PA.Toolkit.Common.Registry;
using LogManager = NLog.LogManager;

namespace Zenlelio.PA.App.Service
{
    public class ZenlelioAgent : ServiceBase
    {
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger("ZenlelioAgent");
        /// <summary>
        /// Milliseconds to wait between connection attempts and between not-connected checks in
        /// ClientLoop.
        /// </summary>
        private const int START_AGENT_RETRY_WAIT = 5000;
        /// <summary>
        /// Each start attempt gets 60 seconds before CreateClient treats it as failed.
        /// </summary>
        private const int START_CLIENT_ASYNC_TIMEOUT = 60000;

        private static readonly string EventLogApplicationName = "Predictive Service Agent";
        /// <summary>
        /// Four hours, used for both the client-creation timer and the reconnection timer.
        /// </summary>
        private readonly TimeSpan ReconnectionTimeout = TimeSpan.FromHours(4);

        protected IAppSettingsIO AppSettingsIO = new AppSettingsIO();

        /// <summary>
        /// Set by StartClientAsync or by the safe-mode branch of CreateClient, and read by
        /// ClientLoop.
        /// </summary>
        protected static IZenlelioThingBase Thing;
        /// <summary>
        /// Assigned once CreateClient returns; OnStop, RunAgentAsync and ClientLoop all use it.
        /// </summary>
        protected static ZenlelioClient Client;
        private static string _agentVersion = "";
        /// <summary>
        /// CreateClient pushes these into a Stack, so the last entry is tried first:
        /// DigiCert_Root.cer, then Atos_Root.cer.
        /// </summary>
        private static List<string> certificateList = new List<string>() { @"Certificate\Atos_Root.cer", @"Certificate\DigiCert_Root.cer" };

        /// <summary>
        /// Starts as settings.json and switches to settings.json.booted once that file exists after
        /// a failed attempt.
        /// </summary>
        private string _settingsFile;

        private SignalRHubHost _host;

        public ILifetimeScope GlobalLifetimeScope { get; }

        /// <summary>
        /// Replaced on every CreateClient attempt; StartClientAsync reads the proxy type and system
        /// type from it.
        /// </summary>
        private AppSettings AppSettings { get; set; }

        public static void Main(string[] args)
        {
            try
            {
                // Logging is set up before anything else so that later startup steps can log; the
                // catch below writes to the console and flushes NLog for up to two seconds.
                ConfigureLogging();
                Log.Info("Starting service...");
                var containerBuilder = new ContainerBuilder();
                containerBuilder.RegisterModule(new ServiceInjectionModule());
                var container = containerBuilder.Build();

                // This must happen before Run, because OnStart, RunAgentAsync, CreateClient and
                // the safe-mode handler all resolve services through GlobalHost.
                GlobalHost.DependencyResolver = new AutofacDependencyResolver(container);
                // ServiceBase.Run blocks until the service stops.
                ServiceBase.Run(container.Resolve<ZenlelioAgent>());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                NLog.LogManager.Flush(TimeSpan.FromSeconds(2));
            }
        }

        public ZenlelioAgent(ILifetimeScope globalLifetimeScope)
        {
            GlobalLifetimeScope = globalLifetimeScope;
        }

        private static void ConfigureLogging()
        {
            string executionDir = Assembly.GetExecutingAssembly().Location;
            var nlogConfigLocation = Path.Combine(Path.GetDirectoryName(executionDir), "NLog.Service.config");
            NLog.LogManager.Configuration = new XmlLoggingConfiguration(nlogConfigLocation);

            // Attaches the forwarding appender to log4net's root logger, alongside the NLog
            // configuration loaded from the file next to the assembly.
            BasicConfigurator.Configure(new NLogForwardingAppender());
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
        protected override void OnStart(string[] args)
        {
            // Both handlers only log; they do not stop the service.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            // Kept in a static field so the thing factory calls can receive it.
            _agentVersion = GlobalHost.DependencyResolver.Resolve<IVersionHelper>().GetCurrentAgentVersion();
            Log.Info("Agent version {Version}", _agentVersion);

            var libDir = QuararexHelper.GetTwxFrameworkDirectory();
            if (!Directory.Exists(libDir))
            {
                Log.Error("Quararex framework directory {Directory} does not exist. Application is shutting down.", libDir);
                // If the directory is missing, the process ends here and the environment variable
                // is never set.
                Environment.Exit(-1);
            }
            else
            {
                // Set in this process's environment before RunAgentAsync starts, so everything
                // started afterwards in the process sees it.
                Environment.SetEnvironmentVariable("TWX_CSDK_PATH", libDir);
            }

            try
            {
                // The task is not awaited, so OnStart returns at once. Exceptions from
                // RunAgentAsync never reach this catch; they can only surface through the
                // UnobservedTaskException handler.
                Task.Run(async () =>
                {
                    await RunAgentAsync();
                });

                StartTrayIconAPIServer();
            }
            catch (Exception ex)
            {
                // This catch only covers scheduling the task and starting the SignalR host.
                HandleUnhandledException(ex);
            }

            Log.Info("Service started");
            EventLog.WriteEntry(EventLogApplicationName, "Service started", EventLogEntryType.Information, 101, (short)0);
        }

        private void StartTrayIconAPIServer ()
        {
            _host = GlobalLifetimeScope.Resolve<SignalRHubHost>();
            _host.Start();
        }

        protected override void OnStop()
        {
            try
            {
                // Client is still null if the service stops before a client has been created.
                Client?.shutdown();
            }
            catch (Exception e)
            {
                EventLog.WriteEntry(EventLogApplicationName, e.Message, EventLogEntryType.Error, 101, (short)0);
            }
            EventLog.WriteEntry(EventLogApplicationName, "Service stopped", EventLogEntryType.Information, 101, (short)0);
        }

        private void SetWorkingDirectoryToInstallationPath ()
        {
            var path = AppSettings.InstallDir();
            if (path != null)
            {
                Log.Info("Installation Directory: {Directory}", path);
                Directory.SetCurrentDirectory(path);
                return;
            }
            Log.Error("InstallDir could not be determined");
            throw new Exception("InstallDir could not be determined");
        }

        protected async Task RunAgentAsync()
        {
            SetWorkingDirectoryToInstallationPath();
            EventLog.WriteEntry(EventLogApplicationName, "Run Agent", EventLogEntryType.Information, 101, (short)0);
            Log.Info("Run Agent...");

            //Note this process' priority will be inherited by threads it creates
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;

            // Every run starts from settings.json; CreateClient may switch to the .booted file
            // later.
            SetConfigToLoad("settings.json");

            var timerTimeoutFactory = GlobalHost.DependencyResolver.Resolve<ITimeoutTimerFactory>();
            // This timer carries a SafeModeException, while the reconnection timer below carries a
            // TimeoutException. A timeout here therefore lands in CreateClient's safe-mode catch
            // rather than in the TimeoutException catches.
            var clientCreationTimeoutTimer = timerTimeoutFactory.CreateTimer("ClientCreation", ReconnectionTimeout, new SafeModeException($"Could not create client in time '{ReconnectionTimeout}'."));

            // No client is created until consent is granted, however long that takes.
            await WaitForLegalConsentLoopAsync();

            try
            {
                // CreateClient returns only once its client reports connected.
                Client = await Task.Run(() => CreateClient(clientCreationTimeoutTimer));
            }
            catch(System.TimeoutException ex)
            {
                Log.Error(ex, "TimeoutException. Will stop the agent. Should fix restart agent when taking too long to create Client.");
                Environment.Exit(-1);
            }

            IUpdater updater = GlobalHost.DependencyResolver.Resolve<IUpdater>();
            // The update check runs once here, after the client has connected.
            updater.Update();

            var connectionTimeoutTimer = timerTimeoutFactory.CreateTimer("ClientReconnection", ReconnectionTimeout, new System.TimeoutException($"Connection could not be established for '{ReconnectionTimeout}'."));
            try
            {
                // ClientLoop blocks a pool thread until the client shuts down or the reconnection
                // timer throws.
                await Task.Run(() => ClientLoop(connectionTimeoutTimer));
            }
            catch (System.TimeoutException ex)
            {
                Log.Error(ex, "TimeoutException. Will stop the agent. Should fix issue when platform was instable (see #9444).");
                Environment.Exit(-1);
            }

            // Polls every 50 ms until the client reports shutdown.
            while (!Client.isShutdown())
            {
                Thread.Sleep(50);
            }
        }

        protected async Task<ZenlelioClient> CreateClient(ITimeoutTimer timeoutTimer)
        {
            // A fresh stack is built on each call. The first Pop yields DigiCert_Root.cer and the
            // second yields Atos_Root.cer.
            Stack<string> certificateToTryList = new Stack<string>(certificateList);
            ZenlelioClient client = null;
            // The loop ends only with a non-null client that reports connected; a client that
            // starts but stays disconnected causes another pass.
            while (client == null || !client.isConnected())
            {
                try
                {
                    var clientManager = GlobalLifetimeScope.Resolve<IZenlelioClientManager>();
                    var twxClientFactory = GlobalLifetimeScope.Resolve<ITwxClientFactory>();

                    Log.Debug("Reading Appsettings from " + _settingsFile);
                    AppSettings = AppSettingsIO.ReadAppSettings(_settingsFile);
                    AppSettings.CurrentConfigFile = _settingsFile;
                    // If the stack is empty, Pop throws InvalidOperationException. That lands in
                    // the general catch, which refills the stack.
                    AppSettings.RootCAPath = certificateToTryList.Pop();
                    client = twxClientFactory.InitializeClient(_settingsFile, AppSettings);
                    clientManager.SetClient(client);

                    var timeout = START_CLIENT_ASYNC_TIMEOUT;
                    // The start begins before the timeout check, so the start task keeps running
                    // even if the check throws.
                    var startClientTask = StartClientAsync(client);

                    timeoutTimer.ThrowIfTimeoutReached();

                    // Races the start against a 60-second delay; whichever loses is not cancelled.
                    Task finishedTask = await Task.WhenAny(startClientTask, Task.Delay(timeout));
                    // A task returned by WhenAny is always completed, so the identity comparison
                    // is what decides the outcome.
                    if (finishedTask.IsCompleted && finishedTask == startClientTask)
                    {
                        if (finishedTask.IsFaulted)
                        {
                            // Rethrows the first inner exception instead of the
                            // AggregateException. This lets a SafeModeException raised in
                            // StartClientAsync reach the SafeModeException catch.
                            throw finishedTask.Exception?.InnerException ?? new Exception("Client could start. Start was Faulty but no specific Exception got Thrown. (This should never happen)");
                        }
                        Log.Info("Client could start in time");
                    }
                    else
                    {
                        Log.Error("Client could not start in time.");
                        // Thrown as a ConnectionException so that a slow start is handled like a
                        // certificate failure and the next root CA is tried.
                        throw new com.quararex.communications.client.ConnectionException("Client could not start in time with current configuration");
                    }
                    if (client.isConnected())
                    {
                        // A backup is written only when the current settings did not already come
                        // from the backup.
                        if (!AppSettings.IsBackupConfigUsed())
                        {
                            Log.Info("Creating a backup of the settings.json file after a succesful creation of client.");
                            AppSettings.CreateAppSettingsBackup();
                        }
                    }
                    else
                    {
                        Log.Info("Client could be created successfully but was not connected");
                    }
                }
                catch (SafeModeException safemodeException)
                {
                    // Things bound during an earlier attempt are unbound and cleared before the
                    // safe-mode thing is bound to the same client.
                    if (Thing != null)
                    {
                        client.unbindAllThings();
                        client.getThings().Clear();
                    }
                    var factory = GlobalLifetimeScope.Resolve<IThingFactory>();
                    Thing = factory.GetSafeModeThing(AppSettings.SystemType, client, AppSettings, _agentVersion);
                    client.bindThing(Thing);
                    Thing.InitializeThing();
                    Log.Error(safemodeException, "Error occured while starting client.");
                    Log.Error("SafeMode entered.");

                    var safeModeHandler = GlobalHost.DependencyResolver.Resolve<ISafeModeHandler>();
                    // With SafeModeHandler, this await never comes back, because its loop ends in
                    // Environment.Exit.
                    await safeModeHandler.Handle(Thing);
                }
                catch (Exception e)
                {
                    // A connection failure with certificates still left disposes the client, waits
                    // and retries with the next root CA on the same settings file. The fallback
                    // steps below are skipped.
                    if (e is com.quararex.communications.client.ConnectionException)
                    {
                        if (certificateToTryList.Count > 0)
                        {
                            Log.Warn(e, "Trying next RootCA on same settings file");
                            client?.Dispose();
                            client = null;
                            Log.Info("Waiting {Duration}ms before next connection retry ...", START_AGENT_RETRY_WAIT);
                            await Task.Delay(START_AGENT_RETRY_WAIT);
                            continue;
                        }
                        else
                        {
                            Log.Warn("Failed to connect to Quararex server - Check [settings.json] / [appkey.json]");
                        }
                    }

                    Log.Error(e, "Failed to start client with current configuration: {Settings}", _settingsFile);

                    TrayIconHelper.SendDisconnectedStatus(DisconnectionReason.OFFLINE);
                    client?.Dispose();
                    client = null;

                    //try again with a reboot version of settings
                    if(certificateToTryList.Count == 0)
                    {
                        // Example: DigiCert fails and the loop continues; Atos then fails and the
                        // stack is empty, so it is refilled and the .booted settings are used if
                        // that file exists.
                        Log.Debug("Settings.booted does not exist yet. Refilling certificate list to retry...");
                        certificateToTryList = new Stack<string>(certificateList);
                    }
                    
                    // The path is relative to the current directory. Failures other than
                    // ConnectionException also reach this point and can switch the file while
                    // certificates are still left.
                    var fileString = "settings.json" + ".booted";
                    if (File.Exists(fileString))
                    {
                        SetConfigToLoad(fileString);
                    }
                }
                // Every pass that reaches here waits a fixed 5 seconds; there is no backoff.
                Log.Info("Waiting {Duration}ms before next connection retry ...", START_AGENT_RETRY_WAIT);
                await Task.Delay(START_AGENT_RETRY_WAIT);
            }
            return client;
        }

        protected void ClientLoop(ITimeoutTimer connectionTimeoutTimer)
        {
            // The first phase polls every 100 ms until the thing is initialized, then runs
            // StartupScan once.
            while (!Client.isShutdown())
            {
                if (Thing.isInitialized())
                {
                    TrayIconHelper.SendConnectedStatus();
                    Log.Info("Thing initialized successfully .");
                    Thing.StartupScan();
                    break;
                }
                else
                {
                    Thread.Sleep(100);
                }
            }

            // Tracks the last status sent to the tray icon so that updates go out only when the
            // state changes. It starts false, so the first connected pass reports connected again.
            bool connected = false;
            Log.Info("Entering client scan loop.");

            while (!Client.isShutdown())
            {
                if (Client.isConnected())
                {
                    // Resetting on reconnect means the timer measures a single continuous outage,
                    // not the total time spent disconnected.
                    if (connectionTimeoutTimer.IsRunning())
                    {
                        connectionTimeoutTimer.ResetTimer();
                    }

                    if (!connected)
                    {
                        TrayIconHelper.SendConnectedStatus();
                        connected = true;
                    }
                    Client.runClient();
                }
                else
                {
                    if (!connectionTimeoutTimer.IsRunning())
                    {
                        connectionTimeoutTimer.StartTimer();
                    }

                    // Throws the TimeoutException supplied at creation after four hours without
                    // connection; RunAgentAsync catches it and exits.
                    connectionTimeoutTimer.ThrowIfTimeoutReached();

                    if (connected)
                    {
                        TrayIconHelper.SendDisconnectedStatus();
                        connected = false;
                    }

                    Log.Warn("Client not connected... Waiting for connection.");
                    // While disconnected, each pass waits 5 seconds plus the scan rate.
                    Thread.Sleep(START_AGENT_RETRY_WAIT);
                }
                Thread.Sleep(Client.GetScanRate());
            }
            Log.Info("Exited client scan loop.");
        }

        static async Task WaitForLegalConsentLoopAsync()
        {
            Log.Info("Waiting until user consent to perform a quararex connection is granted.");
            // Polls every 5 seconds with no upper limit.
            while (!IsConnectionConsentGranted())
            {
                Log.Debug("The user consent to perform a quararex connection is not granted. Connection to quararex platform is in disabled state.");
                await Task.Delay(TimeSpan.FromSeconds(5));
            }
            Log.Info("The user consent to perform a quararex connection was granted. ");
        }

        private static bool IsConnectionConsentGranted()
        {
            // A new registry session is opened for each check and disposed afterwards.
            using (var session = GlobalHost.DependencyResolver.Resolve<IRegistrySession>())
            {
                // The checks run in order and the first match grants consent. Example: activated,
                // V2 accepted at the current version, no connection permission, Windows 10: every
                // check fails and the method returns false.
                if (session.Activated && !session.IsLegalDocumentV2Accepted)
                {
                    Log.Warn("Consent is implicitly granted. Returning true. Disabeling software updates.");
                    return true;
                }

                if (session.Activated && session.IsLegalDocumentV2Accepted && session.LegalDocumentAcceptedVersion != Settings.Default.currentLegalVersion)
                {
                    Log.Warn("Consent is implicitly granted. Returning true.");
                    return true;
                }

                if (session.LegalPermissionConnection)
                {
                    Log.Info("Consent is granted. Returning true.");
                    return true;
                }

                // Windows 7 and below always pass this check.
                if (OSHelper.IsWindowsSevenOrBelow())
                {
                    Log.Warn("Consent implicitly granted on Windows 7 because SignalR is not supported and the tray icon does not run.");
                    return true;
                }
            }
            Log.Debug("Consent is not granted yet.");
            return false;
        }

        private async Task StartClientAsync(ZenlelioClient client)
        {
            // For NTLM proxies the client is started under the logged-on user's identity.
            if (AppSettings.ProxyAuthType.Equals(ProxyAuthType.NTLM))
            {
                Log.Info("Inpersonating for Client.startClient()");
                using (var context = ImpersonateHelper.LoggedOnUser.Impersonate())
                {
                    Log.Trace($"Using original user '{ImpersonateHelper.LoggedOnUser.Name}' to start client as NTLM is used as proxy authentication type");
                    Log.Info("Starting Client...");
                    await client.startClientAsync();
                    Log.Trace("Undoing impersonisazion");
                    context.Undo();
                }
            }
            else
            {
                Log.Info("Starting Client...");
                await client.startClientAsync();
            }

            Log.Info("Client started successfully. - Device is online. Configuring thing now...");
            // ETeds systems do not send the connected status at this point.
            if (!AppSettings.SystemType.Equals(AssetType.ETeds))
            {
                TrayIconHelper.SendConnectedStatus();
            }


            var thingFactory = GlobalLifetimeScope.Resolve<IThingFactory>() as IThingFactory;

            try
            {
                // The static Thing is replaced here; ClientLoop waits on it and the safe-mode
                // catch in CreateClient checks it.
                Thing = thingFactory.GetThing(AppSettings.SystemType, client, AppSettings, _agentVersion);
                client.bindThing(Thing);
                Log.Info("Thing bound to client.");
                Thing.InitializeThing();
            }
            catch (Exception e)
            {
                Log.Error("An error occured while initializing thing. Going into failsafe mode. Error: {message}", e.Message);
                // Every failure during thing setup becomes a SafeModeException, so CreateClient
                // switches to safe mode. Failures from startClientAsync itself are not wrapped and
                // follow the retry path instead.
                if (e is SafeModeException)
                    throw;
                throw new SafeModeException(e);
            }

            Log.Info("Initializing Thing.");
        }

        private void SetConfigToLoad(string file)
        {
            _settingsFile = file;
        }

        #region EventHandlers
        static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            HandleUnhandledException(e.Exception);
        }


        static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // A non-Exception object becomes null here and is logged without exception details.
            HandleUnhandledException(e.ExceptionObject as Exception);
        }
        
        static void HandleUnhandledException(Exception exception)
        {
            // log this exception
            Log.Error(exception, "An Unhandled Exception occured.");
        }
        #endregion
    }
}
