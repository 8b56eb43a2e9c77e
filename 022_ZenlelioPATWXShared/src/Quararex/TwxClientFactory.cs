/*
 * Builds the connected platform client from app settings and records which config file was used.
 * Construction failures are logged, reported to the tray icon as a disconnection reason, and
 * rethrown. On success the static config file path is set, and the client's connection loop later
 * logs it.
 */
using System;
using System.IO.Abstractions;
using NLog;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using Zenlelio.PA.TWX.Shared.Quararex;
using Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol;
using Zenlelio.PA.TWX.Shared.Helpers;
using com.quararex.common.exceptions;
using com.quararex.communications.client;
using Zenlelio.PA.TWX.Shared.Domain.Services.Quararex;

namespace Zenlelio.PA.TWX.Shared.Quararex
{
    public class TwxClientFactory : ITwxClientFactory
    {
        private static readonly ILogger Log = LogManager.GetLogger("TwxClientFactory");
        private const int ERROR_CODE_WRONG_PROXY = 101;

        public ZenlelioClient InitializeClient(string configFile, AppSettings appSettings)
        {
            Log.Info("Preparing Zenlelio Client Configuration...");

            ZenlelioClient client;

            // The configurator is built outside the try, so a failure here is neither logged by
            // this method nor reported to the tray icon.
            var configurator = new QuararexClientConfigurator(appSettings).getClientConfigurator();

            try
            {
                client = new ZenlelioClient(configurator, encryptionEnabled: appSettings.EncryptionEnabled,
                    scanRate: appSettings.ScanRate);
            }
            catch (TwApiException twApiEx)
            {
                Log.Error(twApiEx, "An Quararex configuration error occured while initializing Quararex Client.");
                // For this error code, the reason depends on the proxy auth setting: NOAUTH
                // reports WRONG_PROXY and any other setting reports OFFLINE. Every other API error
                // code reports OFFLINE.
                if (twApiEx.Code == ERROR_CODE_WRONG_PROXY)
                {
                    if (!ProxyAuthType.NOAUTH.Equals(appSettings.ProxyAuthType))
                        TrayIconHelper.SendDisconnectedStatus(DisconnectionReason.OFFLINE);
                    else
                        TrayIconHelper.SendDisconnectedStatus(DisconnectionReason.WRONG_PROXY);
                }
                else
                {
                    TrayIconHelper.SendDisconnectedStatus(DisconnectionReason.OFFLINE);
                }

                throw;
            }
            catch (Exception ex)
            {
                // Failures that are not API exceptions are logged and rethrown without sending any
                // tray icon status.
                Log.Error(ex, "An error occured while initializing Quararex Client.");
                throw;
            }

            // This static value is set only after the client was constructed, and the connection
            // loop logs it on each attempt.
            AppSettings.CurrentConfigFile = configFile;
            Log.Info("Zenlelio Client configured using config file {Path}", configFile);

            return client;
        }
    }
}
