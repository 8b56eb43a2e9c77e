/*
 * Builds the communication client's configuration from AppSettings. The constructor copies the
 * server URI, proxy, install directory, root CA path and scan rate once. getClientConfigurator
 * then fills a new ClientConfigurator with fixed thread, size and timeout limits, an app key
 * callback, an optional proxy and, for wss: URIs, a root certificate. It also writes back to the
 * shared AppSettings whether encryption is on, so that flag reflects the URI only after this
 * method has run.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using com.quararex.communications.client;
using com.quararex.communications.common;
using NLog;

namespace Zenlelio.PA.TWX.Shared
{
    /// <summary>
    /// Implements IClientConfiguratorProvider to return of full list of client parameters
    /// Warning: All properties must be set if this class is used, see also: ClientConfigurator(), ClientConfigurator(ClientConfigurator)
    /// </summary>
    public class QuararexClientConfigurator: IClientConfiguratorProvider
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(QuararexClientConfigurator));
        private const int DEFAULT_RECONNECT_INTERVAL = 15;
        private const int DEFAULT_CONNECT_TIMEOUT_INTERVAL = 5000;
        private const int DEFAULT_MESSAGE_TIMEOUT_INTERVAL = 5000;
        private string _serverName { get; set; }
        protected ISystemProxyProvider SystemProxyProvider { get; set; } = new SystemProxyProvider();
        private string _appKey;
        private ProxyInfo _proxyInfo;
        private string installDir;
        private AppSettings appSettings;
        private string rootCaPath;
        private int _scanRate;

        /// <summary>
        /// Supplies the app key on demand: each invocation reads it fresh from appkey.json,
        /// truncates it to maxLength - 1 characters, and copies its ANSI bytes into the native
        /// password buffer before freeing the temporary copy. For example, with maxLength 10 a
        /// 12-character key is cut to 9 characters and 9 bytes are copied.
        /// </summary>
        SecurityClaims.TwPasswordDelegate appKeyCallback = (password, maxLength) =>
        {
            var appSettingsIO = new AppSettingsIO();
            string appKey = appSettingsIO.ReadAppKeyData("appkey.json").AppKey;
            if (appKey.Length > maxLength - 1)
            {
                appKey = appKey.Substring(0, maxLength - 1);
            }

            var ptr = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(appKey);

            SecurityClaims.twCopyMemory(password, ptr, (uint)appKey.Length);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
        };

        public QuararexClientConfigurator(AppSettings appSettings)
        {
            this.appSettings = appSettings;
            _serverName = appSettings.ServerName;
            _appKey = appSettings.AppKey;
            // InstallDir comes from a static member of AppSettings, not from the instance passed
            // in.
            installDir = AppSettings.InstallDir();
            _proxyInfo = appSettings.ProxyInfo;
            rootCaPath = appSettings.RootCAPath;
            _scanRate = appSettings.ScanRate;
        }

        public ClientConfigurator getClientConfigurator()
        {
            ClientConfigurator configurator = new ClientConfigurator();
            configurator.MaxMsgHandlerThreadCount = 8;
            configurator.MaxApiTaskerThreadCount = 8;
            configurator.Uri = _serverName;
            configurator.ReconnectInterval = DEFAULT_RECONNECT_INTERVAL;
            configurator.ConnectTimeout = DEFAULT_CONNECT_TIMEOUT_INTERVAL;
            configurator.MessageTimeout = DEFAULT_MESSAGE_TIMEOUT_INTERVAL;
            configurator.MaxMessageSize = 1000000;
            configurator.FileTransferInfo = new FileTransferInfo() { BlockSize = 5000000, MaxFileSize = 600000000 };
            // Credentials reach the client through the callback, not through the _appKey captured
            // in the constructor.
            configurator.Claims = SecurityClaims.fromAppKeyCallback(appKeyCallback);
            configurator.setType(null);
            // The proxy is only set when its host is non-empty; otherwise the configurator keeps
            // its default.
            if (!string.IsNullOrEmpty(_proxyInfo.Host))
            {
                configurator.ProxyInfo = _proxyInfo;
            }
            // Offline messages are stored under the "tmp" subfolder of the install directory.
            configurator.OfflineMsgStoreDir = Path.Combine(installDir, @"tmp");
            configurator.OfflineMsgQueueSize = 16384;

            Regex rgx = new Regex("^wss:");
            if (rgx.IsMatch(configurator.Uri))
            {
                configurator.AllowSelfSignedCertificates = false;
                configurator.DisableCertValidation = false;
                // If rootCaPath is absolute, Path.Combine returns it unchanged; a relative path is
                // resolved under the install directory.
                var rootCAFullPath = Path.Combine(installDir, rootCaPath);
                Log.Info("Using root ca: {rootCaPath}", rootCaPath);
                // When the file is absent, no server certificate file is configured, but
                // certificate validation stays enabled.
                if (File.Exists(rootCAFullPath))
                {
                    configurator.ServerCertFileInfo = new CertFileInfo();
                    configurator.ServerCertFileInfo.FilePath = rootCAFullPath;
                }
                appSettings.EncryptionEnabled = true;
            }
            else
            {
                appSettings.EncryptionEnabled = false;
            }
            Log.Info("Using server: {Uri}", configurator.Uri);

            configurator.AutoReconnect = true;

            return configurator;
        }
    }
}
