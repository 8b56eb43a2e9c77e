/*
 * Wraps the platform's connected client. It starts the client off-thread, polls until it connects,
 * keeps the list of bound things, and forwards scan cycles and service calls. bindThing fills the
 * list that runClient iterates and AreThingsInitialized checks. Dispose and a failed connection
 * loop both end in shutdown.
 */
using System;
using System.Collections.ObjectModel;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using com.quararex.common.exceptions;
using com.quararex.communications.client;
using com.quararex.communications.client.things;
using com.quararex.types;
using com.quararex.types.collections;
using NLog;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol;
using Zenlelio.PA.TWX.Shared.Helpers;

namespace Zenlelio.PA.TWX.Shared.Quararex
{
    public class ZenlelioClient : ConnectedThingClient, IDisposable, ITwxClient
    {
        private static readonly ILogger Log = LogManager.GetLogger("ZenlelioClient");
        /// <summary>
        /// Holds the wrappers passed to bindThing, in binding order; nothing here removes entries.
        /// </summary>
        private Collection<IZenlelioThingBase> thingList = new Collection<IZenlelioThingBase>();

        /// <summary>
        /// Poll interval in milliseconds. With the limit of 10 attempts below, the client gives up
        /// after about 20 seconds.
        /// </summary>
        private const int ConnectionLoopWait = 2000;

        /// <summary>
        /// Stored from the constructor and handed out only through GetScanRate; the parameterless
        /// constructor leaves it at 0.
        /// </summary>
        int scanRate = 0;

        public ZenlelioClient(ClientConfigurator config, bool encryptionEnabled = true, int scanRate = 0) : base(config)
        {
            this.scanRate = scanRate;

            if (Log.IsDebugEnabled)
                Log.Debug("Setting Encryption to: {Enabled}", encryptionEnabled);

            // Encryption is turned off on the base client only when explicitly disabled; otherwise
            // the base default stays in place.
            if (!encryptionEnabled)
            {
                BaseClient.disableEncryption();
            }
        }

        public ZenlelioClient() : base(new ClientConfigurator())
        { }

        /// <summary>
        /// Startup of the client. Start() is called asynchronously
        /// to make sure the StartQuararexClient method does not time out from the TrayIcon.
        /// A loop is then entered that checks if the connection has been established.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="ConnectionException"></exception>
        public virtual async Task startClientAsync()
        {
            try
            {
                // Queuing returns at once, so this catch only sees failures to queue the work.
                // Errors during the start itself reach only the queued method's own catches.
                ThreadPool.QueueUserWorkItem(startQuararexClient);
            }
            catch (Exception ex)
            {
                Log.Info("Initial Start Failed due to " + ex.GetType().ToString() + " : " + ex.Message);
                Log.Info(ex.StackTrace);
                Console.WriteLine("Initial Start Failed : " + ex.Message);
            }

            int connectionAttempt = 0;
            try
            {
                await Task.Run(async () =>
                {
                    Log.Info("Attempting to connect to client");

                    // The connection is checked before each wait, so an already connected client
                    // returns without any delay.
                    while (!isConnected())
                    {
                        connectionAttempt++;
                        await Task.Delay(ConnectionLoopWait);
                        if (Log.IsDebugEnabled)
                            Log.Debug("Client connecting using config file {ConfigFile} ... Attempt {Attempt}", AppSettings.CurrentConfigFile, $"{connectionAttempt} / {10}");

                        // The counter rises before each 2 s wait. After the tenth wait the loop
                        // sends an offline status and throws, without checking the connection
                        // again.
                        if (connectionAttempt >= 10)
                        {
                            Log.Warn("Client could not connect to platform after {0} attempts", connectionAttempt);
                            TrayIconHelper.SendDisconnectedStatus(DisconnectionReason.OFFLINE);
                            throw new ConnectionException();
                        }
                    }
                });

            }
            catch (ConnectionException ex)
            {
                Log.Warn(ex, "Failed connecting to platform after several attempts. Shutting down client now.");
                // The client is shut down before the exception is rethrown, so the caller gets a
                // stopped client together with the ConnectionException.
                shutdown();
                throw;
            }
        }

        /// <summary>
        /// The attribute lets the catch below receive AccessViolationException. The .NET Framework
        /// runtime otherwise treats it as process-corrupting and does not deliver it to catch
        /// blocks.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private void startQuararexClient(object state)
        {
            try
            {
                // Cleaning the temp directory is best-effort: a failure is logged and the start
                // still runs.
                LogfileFilterHelper.CleanLogFilesTempDir();
                Log.Info("Successfully cleaned up temporary logfile directory.");
            }
            catch (Exception e)
            {
                Log.Error(e, "Could not clean up temporary logfile directory");
            }

            try
            {
                // Blocks this pool thread until the base start returns. Only access violations and
                // API exceptions are caught and logged here.
                start();
            }
            catch (AccessViolationException memEx)
            {
                Log.Error(memEx, "Error starting quararex client due to AccessViolation in Memory.");
            }
            catch (TwApiException ex)
            {
                Log.Error(ex, "Error starting quararex client.");
            }
        }

        /// <summary>
        /// Cycles the things and processes.
        /// </summary>
        public virtual void runClient()
        {
            /* Perform action for each thing */
            foreach (IZenlelioThingBase thing in thingList)
            {
                try
                {
                    // A failing thing is logged with its name and inner message, and the remaining
                    // things are still scanned.
                    thing.processScanRequest();
                }
                catch (Exception ex)
                {
                    var message = "Error Processing Scan Request for [" + thing.GetBaseThing().getName() + "] : " + ex.Message;

                    if (ex.InnerException != null)
                    {
                        message += " InnerException message: " + ex.InnerException.Message;
                    }
                    Log.Error(ex, message);
                }
            }
        }

        public bool AreThingsInitialized()
        {
            // An empty list counts as not initialized, so CanOperate stays false until at least
            // one thing is bound.
            if (thingList.Count == 0) return false;

            foreach (var thing in thingList)
            {
                if (!thing.isInitialized()) return false;
            }
            return true;
        }
        public virtual bool isConnected()
        {
            return base.isConnected();
        }

        public virtual bool isShutdown()
        {
            return base.isShutdown();
        }

        public virtual void bindThing(IZenlelioThingBase thing)
        {
            // The base thing is bound on the platform client first, and the wrapper is added to
            // the list only if that call returns normally.
            base.bindThing(thing.GetBaseThing());
            thingList.Add(thing);
        }

        public virtual InfoTable invokeService(com.quararex.relationships.RelationshipTypes.QuararexEntityTypes entityType,
                                               string entityName,
                                               string service,
                                               ValueCollection parameters,
                                               int timeout)
        {
            return base.invokeService(entityType, entityName, service, parameters, timeout);
        }

        public void Dispose()
        {
            Log.Info("Disposing ZenlelioClient...");
            // Disposing means shutting down; the same shutdown also runs when the connection loop
            // gives up.
            shutdown();
        }

        public virtual int GetScanRate()
        {
            return this.scanRate;
        }

    }
}
