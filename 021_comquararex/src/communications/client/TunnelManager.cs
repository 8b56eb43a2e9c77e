/*
 * Wraps the native tunnel manager behind a single lazily created instance. Initialize takes the
 * tunnel server settings from an explicit TunnelManagerInfo or derives them from the client's Uri
 * and security settings. It passes them, with a state-change callback, to twWTunnelManager_Create
 * and then optionally sets proxy details. Native tunnel state changes arrive through that
 * callback, are logged, and are raised again as TunnelStateChanged events. The other methods
 * forward to single wrapper calls and turn any non-zero result code into a TwApiException.
 */
namespace com.quararex.communications.client
{
    using System;
    using com.quararex.common;
    using com.quararex.common.exceptions;
    using com.quararex.communications.common;
    using log4net;

    /// <summary>
    /// Handles the lifetime of TwTunnel objects.
    /// </summary>
    internal class TunnelManager : ITunnelManager
    {
        protected static readonly ILog LOG = LogManager.GetLogger(typeof(TunnelManager));

        private static TunnelManager _instance;

        /// <summary>
        /// The first read creates the instance and later reads return the same one; the constructor
        /// is private, so this is the only way to obtain it.
        /// </summary>
        internal static ITunnelManager Instance => _instance ?? (_instance = new TunnelManager());

        /// <summary>
        /// Set only at the end of a successful Initialize and cleared by Shutdown.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Built once in the constructor and held in a readonly field, so the same delegate
        /// instance stays referenced for the manager's lifetime after it is given to
        /// twWTunnelManager_Create.
        /// </summary>
        private readonly TwApiWrapper.TwTunnelDelegate _onTunnelStateChange;

        private TunnelManager()
        {
            _onTunnelStateChange = (started, tid, thingName, peerName, host, port, startTime, endTime, bytesSent, bytesRcvd, type, msg, userdata) =>
            {
                // The callback's started value becomes the Started flag. msg is only logged, and
                // userdata is neither logged nor forwarded in the event arguments.
                bool isStarted = Convert.ToBoolean(started);
                string action = isStarted ? "Started" : "Ended";
                LOG.InfoFormat("TunnelManager - Tunnel State Change. tunnelId: {0} {1} | ThingName: {2} | PeerName: {3} | Host: {4} | Port: {5} | StartTime: {6} | EndTime: {7} | BytesSent: {8} | BytesRcvd: {9} | Type: {10} | MSG: {11}",
                    tid, action, thingName, peerName, host, port, startTime, endTime, bytesSent, bytesRcvd, type, msg);
                // With no subscribers the null-conditional call does nothing, so the state change
                // is only logged.
                _tunnelStateChanged?.Invoke(this, new TunnelStateEventArgs()
                {
                    Started = isStarted,
                    TunnelId = tid,
                    ThingName = thingName,
                    PeerName = peerName,
                    Host = host,
                    Port = port,
                    StartTime = startTime,
                    EndTime = endTime,
                    BytesSent = bytesSent,
                    BytesReceived = bytesRcvd,
                    Type = type
                });
            };
        }

        /// <summary>
        /// This private event is what the callback raises; the public accessors below only add and
        /// remove handlers on it.
        /// </summary>
        private event EventHandler<TunnelStateEventArgs> _tunnelStateChanged;

        public event EventHandler<TunnelStateEventArgs> TunnelStateChanged
        {
            add => _tunnelStateChanged += value;
            remove => _tunnelStateChanged -= value;
        }

        /// <summary>
        /// Initializes the TunnelManager
        /// </summary>
        /// <param name="config">The ClientConfigurator object containing the configs for the TunnelManager.</param>
        /// <remarks>The configs can be specified by using the TunnelManagerInfo object exposed by Configurator object or using the base Client's Configurator object.</remarks>
        public void Initialize(ClientConfigurator config)
        {
            // A repeat call after success does nothing, even with a different config, so Shutdown
            // must run first for new settings to apply.
            if (_isInitialized)
            {
                return;
            }

            if (config == null)
            {
                throw new ArgumentException("config cannot be null.");
            }

            TunnelManagerInfo tunnelConfig = config.TunnelManagerInfo;
            // Without explicit tunnel settings, host and port come from the client's Uri, and the
            // remaining security settings are copied from the client configuration.
            if (tunnelConfig == null)
            {
                if (string.IsNullOrEmpty(config.Uri))
                {
                    throw new ArgumentException("The Uri property on the ClientConfigurator object cannot be null or empy.");
                }
                Uri uri = new Uri(config.Uri);
                string host = uri.Host;
                if (string.IsNullOrEmpty(host))
                {
                    throw new ArgumentException("The Host fragment of the Uri property on the ClientConfigurator object cannot be null or empy.");
                }

                int port = uri.Port;
                // Uri.Port is -1 when the Uri has no explicit port and its scheme has no known
                // default, so that case falls back to DefaultPort.
                if (port < 1)
                {
                    LOG.WarnFormat("The specified port number {0} is invalid. Using default port {1}.", port, ClientConfigurator.DefaultPort);
                    port = ClientConfigurator.DefaultPort;
                }

                // Ports above 32767 keep the same 16-bit pattern in the signed field; 40000, for
                // example, is stored as its unsigned 16-bit value reinterpreted.
                Int16 shortport = unchecked((Int16)port);
                tunnelConfig = new TunnelManagerInfo()
                {
                    Host = host,
                    Port = shortport,
                    Claims = config.Claims,
                    AllowSelfSignedCertificates = config.AllowSelfSignedCertificates,
                    DisableCertValidation = config.DisableCertValidation,
                    ProxyInfo = config.ProxyInfo,
                    X509FieldsInfo = config.X509FieldsInfo,
                    ServerCertFileInfo = config.ServerCertFileInfo,
                    ClientCertFileInfo = config.ClientCertFileInfo,
                    ClientKeyFileInfo = config.ClientKeyFileInfo
                };
            }

            // Configure the security claims.
            SecurityClaims.TwPasswordDelegate appKeyCallback = null;
            SecurityClaims claims = tunnelConfig.Claims;
            // The app key callback is passed only when the claims hold any; otherwise null goes to
            // the native call.
            if (claims.hasClaims())
            {
                appKeyCallback = (SecurityClaims.TwPasswordDelegate)claims.getClaims()[RESTAPIConstants.PARAM_APPKEY_CALLBACK];
            }

            // Set the TLS stuff
            // Setup server cert info
            CertFileInfo sInfo = tunnelConfig.ServerCertFileInfo ?? new CertFileInfo();

            // Setup client cert info
            CertFileInfo cInfo = tunnelConfig.ClientCertFileInfo ?? new CertFileInfo();

            // Setup key cert info
            KeyFileInfo kInfo = tunnelConfig.ClientKeyFileInfo ?? new KeyFileInfo();
            // The key password callback comes from the key info's claims. A default KeyFileInfo is
            // used when none was configured, and missing certificate and X509 settings are
            // likewise replaced by default objects, so their properties can always be read.
            SecurityClaims.TwPasswordDelegate keyCallback = (SecurityClaims.TwPasswordDelegate)kInfo.Claims.getClaims()[RESTAPIConstants.PARAM_PASSWORD_CALLBACK];

            // X509 fields
            X509FieldsInfo fieldsInfo = tunnelConfig.X509FieldsInfo ?? new X509FieldsInfo();

            // Create the tunnel manager.
            int result = TwApiWrapper.twWTunnelManager_Create(
                tunnelConfig.Host,
                tunnelConfig.Port,
                appKeyCallback,
                Convert.ToByte(tunnelConfig.AllowSelfSignedCertificates),
                Convert.ToByte(tunnelConfig.DisableCertValidation),
                fieldsInfo.Subject_cn,
                fieldsInfo.Subject_o,
                fieldsInfo.Subject_ou,
                fieldsInfo.Issuer_cn,
                fieldsInfo.Issuer_o,
                fieldsInfo.Issuer_ou,
                sInfo.FilePath,
                sInfo.CertType,
                cInfo.FilePath,
                kInfo.FilePath,
                keyCallback,
                kInfo.KeyType,
                _onTunnelStateChange);

            // A non-zero result from creation throws before any proxy setup and leaves
            // _isInitialized false, so a later Initialize runs the whole setup again.
            if (result != 0)
            {
                throw new TwApiException(result, "Error initializing the TunnelManager.", LOG, "twWTunnelManager_Create returned {0}.", result);
            }

            ProxyInfo proxyconfig = tunnelConfig.ProxyInfo;
            // Proxy setup runs only when a proxy is configured. The user id and password callback
            // stay null unless the proxy claims hold any.
            if (proxyconfig != null)
            {
                string userid = null;
                SecurityClaims.TwPasswordDelegate password = null;
                SecurityClaims pClaims = proxyconfig.Claims;
                if (pClaims != null && pClaims.hasClaims())
                {
                    userid = (string)pClaims.getClaims()[RESTAPIConstants.PARAM_USERID];
                    password = (SecurityClaims.TwPasswordDelegate)pClaims.getClaims()[RESTAPIConstants.PARAM_PASSWORD_CALLBACK];
                }
                result = TwApiWrapper.twTunnelManager_SetProxyInfo(proxyconfig.Host, proxyconfig.Port, userid, password);
                if (result != 0)
                {
                    throw new TwApiException(result, "Error setting proxy configuration for TunnelManager.", LOG, "twTunnelManager_SetProxyInfo return {0}.", result);
                }
            }
            // Reached only when creation and any proxy setup have both returned 0.
            _isInitialized = true;
        }

        /// <summary>
        /// Updates the tunnel server host, port, and/or security claims (App Key) being used by the TunnelManager. 
        /// </summary>
        /// <param name="host">The new tunnel server host</param>
        /// <param name="port">The new tunnel server port</param>
        /// <param name="appKeyCallback"></param>
        public void UpdateTunnelServerInfo(string host, ushort port, SecurityClaims.TwPasswordDelegate appKeyCallback)
        {
            // Takes the port as ushort, whereas Initialize passes a signed 16-bit value; a
            // non-zero result throws.
            int result = TwApiWrapper.twTunnelManager_UpdateTunnelServerInfo(host, port, appKeyCallback);
            if (result != 0)
            {
                throw new TwApiException(result, "Error Tunnel server info with the TunnelManager.", LOG, "twTunnelManager_UpdateTunnelServerInfo returned {0}.", result);
            }
        }

        /// <summary>
        /// Releases all native resources used by this instance.
        /// </summary>
        public void Shutdown()
        {
            // The native manager is deleted without checking initialization, and the flag is
            // cleared so a later Initialize creates it anew.
            TwApiWrapper.twWTunnelManager_Delete();
            _isInitialized = false;
        }

        /// <summary>
        /// Stops a specified tunnel.
        /// </summary>
        /// <param name="id">The Id of the tunnel to stop.</param>
        /// <param name="msg">An optional descriptive message.</param>
        public void StopTunnel(string id, string msg)
        {
            // A non-zero result throws, with the tunnel id included in the logged details.
            int result = TwApiWrapper.twTunnelManager_StopTunnel(id, msg);
            if (result != 0)
            {
                throw new TwApiException(result, "Error while trying to stop Tunnel.", LOG, "twTunnelManager_StopTunnel returned {0}. TunnelID: {1}", result, id);
            }
        }

        /// <summary>
        /// Stops all tunnels.
        /// </summary>
        public void StopAllTunnels()
        {
            // A non-zero result throws a TwApiException carrying that code.
            int result = TwApiWrapper.twTunnelManager_StopAllTunnels();
            if (result != 0)
            {
                throw new TwApiException(result, "Error while trying to stop all Tunnels.", LOG, "twTunnelManager_StopTunnel returned {0}.", result);
            }
        }
    }
}
