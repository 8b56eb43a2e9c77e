/*
 * Holds the settings a client is built from: endpoint, timeouts, retry and ping behaviour, message
 * and queue limits, TLS and proxy options, and the gateway name and type. The small info classes
 * group nested settings and hang off ClientConfigurator through properties that the constructor
 * leaves null. BaseClient reads the name and type when it initializes and passes the whole object
 * to TwApiWrapper.Initialize. It also reads ConnectTimeout, ConnectRetries, the ForceConnectOn
 * flags and ThrowOnOfflineMesssageSave on each connect or remote call. The get/set methods marked
 * Obsolete forward to the matching auto-properties, so either form reaches the same state.
 */
using System;
using com.quararex.common;
using com.quararex.communications.common;
using SecurityClaims = com.quararex.communications.common.SecurityClaims;

namespace com.quararex.communications.client
{
    /// <summary>
    /// Six certificate name fields, with subject and issuer each split into cn, o and ou; nothing
    /// here fills or checks them, so all start null.
    /// </summary>
    public class X509FieldsInfo
    {
        public String Subject_cn { get; set; }
        public String Subject_o { get; set; }
        public String Subject_ou { get; set; }
        public String Issuer_cn { get; set; }
        public String Issuer_o { get; set; }
        public String Issuer_ou { get; set; }
    }

    /// <summary>
    /// Proxy endpoint and credentials; BaseClient.SetProxyInfo passes an instance straight to
    /// TwApiWrapper, and ClientConfigurator and TunnelManagerInfo each hold one. Port is unsigned
    /// 16-bit, so it covers 0 to 65535.
    /// </summary>
    public class ProxyInfo
    {
        public String Host { get; set; }
        public UInt16 Port { get; set; }
        public SecurityClaims Claims { get; set; }
    }

    /// <summary>
    /// Path and type code of a certificate file; CertType starts at 0, and this class gives its
    /// values no meaning.
    /// </summary>
    public class CertFileInfo
    {
        public string FilePath { get; set; }
        public int CertType { get; set; }

        public CertFileInfo()
        {
            CertType = 0;
        }
    }

    public class KeyFileInfo
    {
        public String FilePath { get; set; }
        public SecurityClaims Claims { get; set; }
        public int KeyType { get; set; }

        public KeyFileInfo()
        {
            KeyType = 0;
            // fromPasswordCallback(null) still adds one claim whose value is null, so a fresh
            // KeyFileInfo reports hasClaims() true and count() 1 even though no callback is set.
            Claims = SecurityClaims.fromPasswordCallback(null);
        }
    }

    public class DutyCycleInfo
    {
        public byte DutyCycle { get; set; }
        public UInt32 Period { get; set; }

        public DutyCycleInfo()
        {
            // DutyCycle is a byte, so it holds 0 to 255; nothing here bounds it further or relates
            // it to Period.
            DutyCycle = 100;
            Period = 0;
        }
    }

    public class TunnelManagerInfo
    {
        public String Host { get; set; }
        /// <summary>
        /// Signed 16-bit, so this port holds at most 32767, unlike the unsigned ports in ProxyInfo
        /// and DefaultPort.
        /// </summary>
        public Int16 Port { get; set; }
        public SecurityClaims Claims { get; set; }
        public bool AllowSelfSignedCertificates { get; set; }
        public bool DisableCertValidation { get; set; }
        public ProxyInfo ProxyInfo { get; set; }
        public X509FieldsInfo X509FieldsInfo { get; set; }
        public CertFileInfo ServerCertFileInfo { get; set; }
        public CertFileInfo ClientCertFileInfo { get; set; }
        public KeyFileInfo ClientKeyFileInfo { get; set; }
    }

    public class FileTransferInfo
    {
        public uint BlockSize { get; set; }
        public UInt64 MaxFileSize { get; set; }
        public UInt16 MD5BlockSize { get; set; }
        public uint Timeout { get; set; }
        public String StagingDir { get; set; }

        public FileTransferInfo()
        {
            BlockSize = 128000;
            // 8,000,000,000 is above the UInt32 maximum of 4,294,967,295, which is why MaxFileSize
            // is UInt64; MD5BlockSize 6400 fits within UInt16's 65535.
            MaxFileSize = 8000000000;
            MD5BlockSize = 6400;
            Timeout = 30000;
            StagingDir = "/opt/quararex/tw_staging";
        }
    }

    public class ClientConfigurator
    {
        /// <summary>
        /// String values that setType stores and BaseClient exposes as the gateway type. They are
        /// static readonly rather than const, so other assemblies read them at run time instead of
        /// compiling in a copy.
        /// </summary>
        public static class ClientTypes
        {
            public static readonly String EMS = "EMSGateway";
            public static readonly String SDK = "SDKGateway";
            public static readonly String ConnectionServer = "ConnectionServer";
            public static readonly String QuararexServer = "QuararexServer";

        }

        internal static UInt16 DefaultPort = 443;
        internal static string DefaultResource = "/Quararex/WS";

        private string _type;
        
        /// <summary>
        /// Each value-type setting gets an explicit default here, while the certificate, key,
        /// proxy, tunnel, duty-cycle, file-transfer and X.509 properties stay null until a caller
        /// assigns them.
        /// </summary>
        public ClientConfigurator()
        {
            _type = ClientTypes.SDK;

            AllowSelfSignedCertificates = false;
            AutoReconnect = true;
            Claims = new SecurityClaims();
            // BaseClient.connect passes this as an Int16 retry count to TwApiWrapper.Connect,
            // together with ConnectTimeout cast to UInt32.
            ConnectRetries = -1;
            ConnectTimeout = 10000;
            DisableCertValidation = false;
            EnableTlsHostnameValidation = false;
            ForceConnectOnFireEvent = false;
            ForceConnectOnInvokeService = false;
            ForceConnectOnReadProperty = false;
            ForceConnectOnWriteProperty = false;
            IdlePingRate = 45;
            MaxApiTaskerThreadCount = 1;
            MaxConnectDelay = 10000;
            MaxMessages = 500;
            MaxMessageSize = 1048576;
            MaxMsgHandlerThreadCount = 4;
            MessageChunkSize = 8192;
            MessageFrameSize = 8192;
            MessageTimeout = 10000;
            // A null or empty Name makes BaseClient.initialize generate a GUID-based name prefixed
            // dotNetSDK_ and store it back through setName. Initializing a client therefore
            // changes this configurator.
            Name = null;
            OfflineMsgQueueSize = 16384;
            OfflineMsgStoreDir = "/opt/quararex";
            PongTimeout = 10000;
            ReconnectInterval = 60;
            SocketReadTimeout = 10;
            SocketSendTimeout = 30000;
            // Computed once from the value just assigned, 10000 * 5 = 50000. Later changes to
            // MessageTimeout do not update it, so set both if the ratio matters.
            StaleMsgCleanupRate = MessageTimeout * 5;
            StreamBlockSize = 256;
            ThrowOnOfflineMesssageSave = false;
            // toUri parses whatever string is stored here, so any value set later must be an
            // absolute URI for that call to succeed.
            Uri = "http://localhost" + RESTAPIConstants.WEBSOCKET_RELATIVE_URI;
        }

        /// <summary>
        /// Plain auto-properties with no validation. Because BaseClient reads the connect and
        /// ForceConnectOn values on each call, changing them after construction affects later
        /// calls.
        /// </summary>
        public Boolean AllowSelfSignedCertificates { get; set; }
        public Boolean AutoReconnect { get; set; }
        public SecurityClaims Claims { get; set; }
        public CertFileInfo ClientCertFileInfo { get; set; }
        public KeyFileInfo ClientKeyFileInfo { get; set; }
        public Int16 ConnectRetries { get; set; }
        public uint ConnectTimeout { get; set; }
        public Boolean DisableCertValidation { get; set; }
        public DutyCycleInfo DutyCycleInfo { get; set; }
        public Boolean EnableTlsHostnameValidation { get; set; }
        public FileTransferInfo FileTransferInfo { get; set; }
        public bool ForceConnectOnFireEvent { get; set; }
        public bool ForceConnectOnInvokeService { get; set; }
        public bool ForceConnectOnReadProperty { get; set; }
        public bool ForceConnectOnWriteProperty { get; set; }
        public UInt32 IdlePingRate { get; set; }
        public UInt32 MaxApiTaskerThreadCount { get; set; }
        public UInt32 MaxConnectDelay { get; set; }
        public UInt32 MaxMessages { get; set; }
        public UInt32 MaxMessageSize { get; set; }
        public UInt32 MaxMsgHandlerThreadCount { get; set; }
        public UInt16 MessageChunkSize { get; set; }
        public UInt16 MessageFrameSize { get; set; }
        public UInt32 MessageTimeout { get; set; }
        public String Name { get; set; }
        public UInt32 OfflineMsgQueueSize { get; set; }
        public String OfflineMsgStoreDir { get; set; }
        public UInt32 PongTimeout { get; set; }
        public ProxyInfo ProxyInfo { get; set; }
        public uint ReconnectInterval { get; set; }
        public CertFileInfo ServerCertFileInfo { get; set; }
        public UInt32 SocketReadTimeout { get; set; }
        public UInt32 SocketSendTimeout { get; set; }
        public UInt32 StaleMsgCleanupRate { get; set; }
        public UInt16 StreamBlockSize { get; set; }
        public bool ThrowOnOfflineMesssageSave { get; set; }
        public TunnelManagerInfo TunnelManagerInfo { get; set; }
        public String Uri { get; set; }
        public X509FieldsInfo X509FieldsInfo { get; set; }

        [Obsolete("Deprecated, use Claims property instead.")]
        public SecurityClaims getSecurityClaims()
        {
            return Claims;
        }

        /// <summary>
        /// Returns the Uri property as a Uri type instead of a String
        /// </summary>
        /// <returns></returns>
        public Uri toUri()
        {
            // new Uri throws ArgumentNullException when Uri is null, and UriFormatException when
            // it is empty, relative or malformed; nothing here catches either.
            return new Uri(getUri());
        }

        /// <summary>
        /// Returns the Uri property as a String instead of a Uri type
        /// </summary>
        /// <returns></returns>
        public String getUri()
        {
            return Uri;
        }

        /// <summary>
        /// Returns a flag indicating whether or not any errors encountered
        /// while negotiating an SSL/TLS session should be ignored.
        /// </summary>
        /// <returns>The flag value; <code>true</code> indicates that any SSL
        /// errors should be ignored; <code>false</code> indicates that any
        /// errors should be processed. Default is false.</returns>
        [Obsolete("Deprecated, use AllowSelfSignedCertificates property instead.")]
        public Boolean ignoreSSLErrors()
        {
            return AllowSelfSignedCertificates;
        }

        [Obsolete("Deprecated, use IdlePingRate property instead.")]
        public uint getIdlePingRate()
        {
            return IdlePingRate;
        }

        [Obsolete("Deprecated, use ConnectTimeout property instead.")]
        public uint getConnectTimeout()
        {
            return ConnectTimeout;
        }

        [Obsolete("Deprecated, use ReconnectInterval property instead.")]
        public uint getReconnectInterval()
        {
            return ReconnectInterval;
        }

        /// <summary>
        /// The name of the gateway. 
        /// </summary>
        /// <remarks>
        /// This must be unique across QuaraRex systems since it will ultimately
        /// become a named client in QuaraRex.
        /// </remarks>
        public String getName()
        {
            // Null until set, unless BaseClient.initialize has already filled it with a generated
            // name.
            return Name;
        }

        public String getType()
        {
            // BaseClient copies this into its gateway type when it initializes; hasGateway then
            // requires both this and the name to be non-empty.
            return _type;
        }

        /// <summary>
        /// Set the flag to ignore/not ignore SSL errors. If not set, the flag
        /// defaults to <code>false</code>.
        /// </summary>
        /// <param name="value">Flag value; <code>true</code> to ignore SSL errors,
        /// <code>false</code> otherwise.</param>
        [Obsolete("Deprecated, use AllowSelfSignedCertificates property instead.")]
        public void ignoreSSLErrors(Boolean value)
        {
            AllowSelfSignedCertificates = value;
        }

        [Obsolete("Deprecated, use Claims property instead.")]
        public void setSecurityClaims(SecurityClaims value)
        {
            Claims = value;
        }

        [Obsolete("Deprecated, use Uri property instead.")]
        public void setUri(String uri)
        {
            Uri = uri;
        }

        /// <summary>
        /// The idle ping rate is the hearbeat time period that ping messages will be sent
        /// if there is not other data traffic between the EMS client and the remote server.
        /// </summary>
        [Obsolete("Deprecated, use IdlePingRate property instead.")]
        public void setIdlePingRate(UInt32 value)
        {
            IdlePingRate = value;
        }

        [Obsolete("Deprecated, use ConnectTimeout property instead.")]
        public void setConnectTimeout(uint connectTimeout)
        {
            ConnectTimeout = connectTimeout;
        }

        [Obsolete("Deprecated, use ReconnectInterval property instead.")]
        public void setReconnectInterval(uint reconnectInterval)
        {
            ReconnectInterval = reconnectInterval;
        }


        public void setName(String value)
        {
            Name = value;
        }

        public void setType(String value)
        {
            // Any string is accepted, and a null or empty value makes BaseClient.hasGateway return
            // false. A client that has already initialized keeps the type it copied then.
            _type = value;
        }

        public void setAsSDKType()
        {
            setType(ClientTypes.SDK);
        }
        public void setAsConnectionServerType()
        {
            setType(ClientTypes.ConnectionServer);
        }
        public void setAsQuararexServerType()
        {
            setType(ClientTypes.QuararexServer);
        }

        public ClientConfigurator copyConfiguration()
        {
            // Shallow copy: Claims and the certificate, key, proxy, tunnel, duty-cycle,
            // file-transfer and X.509 objects are shared, so changing a field inside one of them
            // affects both configurators. _type is not copied, so the copy carries the
            // constructor's SDK type whatever the source had. StaleMsgCleanupRate is copied as a
            // value and is not recomputed from MessageTimeout.
            ClientConfigurator copy = new ClientConfigurator
                                      {
                                          AllowSelfSignedCertificates = AllowSelfSignedCertificates,
                                          AutoReconnect = AutoReconnect,
                                          Claims = Claims,
                                          ClientCertFileInfo = ClientCertFileInfo,
                                          ClientKeyFileInfo = ClientKeyFileInfo,
                                          ConnectRetries = ConnectRetries,
                                          ConnectTimeout = ConnectTimeout,
                                          DisableCertValidation = DisableCertValidation,
                                          DutyCycleInfo = DutyCycleInfo,
                                          EnableTlsHostnameValidation = EnableTlsHostnameValidation,
                                          FileTransferInfo = FileTransferInfo,
                                          ForceConnectOnFireEvent = ForceConnectOnFireEvent,
                                          ForceConnectOnInvokeService = ForceConnectOnInvokeService,
                                          ForceConnectOnReadProperty = ForceConnectOnReadProperty,
                                          ForceConnectOnWriteProperty = ForceConnectOnWriteProperty,
                                          IdlePingRate = IdlePingRate,
                                          MaxApiTaskerThreadCount = MaxApiTaskerThreadCount,
                                          MaxConnectDelay = MaxConnectDelay,
                                          MaxMessages = MaxMessages,
                                          MaxMessageSize = MaxMessageSize,
                                          MaxMsgHandlerThreadCount = MaxMsgHandlerThreadCount,
                                          MessageChunkSize = MessageChunkSize,
                                          MessageFrameSize = MessageFrameSize,
                                          MessageTimeout = MessageTimeout,
                                          Name = Name,
                                          OfflineMsgQueueSize = OfflineMsgQueueSize,
                                          OfflineMsgStoreDir = OfflineMsgStoreDir,
                                          PongTimeout = PongTimeout,
                                          ProxyInfo = ProxyInfo,
                                          ReconnectInterval = ReconnectInterval,
                                          ServerCertFileInfo = ServerCertFileInfo,
                                          SocketReadTimeout = SocketReadTimeout,
                                          SocketSendTimeout = SocketSendTimeout,
                                          StaleMsgCleanupRate = StaleMsgCleanupRate,
                                          StreamBlockSize = StreamBlockSize,
                                          ThrowOnOfflineMesssageSave = ThrowOnOfflineMesssageSave,
                                          TunnelManagerInfo = TunnelManagerInfo,
                                          Uri = Uri,
                                          X509FieldsInfo = X509FieldsInfo
                                      };
            return copy;
        }
    }
}
