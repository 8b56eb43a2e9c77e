using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using com.quararex.common.exceptions;
using com.quararex.common.utils;
using com.quararex.communications.common;
using com.quararex.metadata;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using log4net;
using StringUtilities = com.quararex.common.utils.StringUtilities;
using QuararexEntityTypes = com.quararex.relationships.RelationshipTypes.QuararexEntityTypes;

namespace com.quararex.communications.client
{
    /// <summary>
    /// This abstract class represents the core functionality of the QuaraRex
    /// .NET SDK. As an abstract class it is extended into usable subclasses
    /// by other parts of the SDK.
    /// </summary>
    public abstract class BaseClient
    {
        /// <summary>
        /// One logger shared by all clients. It also records the SDK version during initialize().
        /// </summary>
        protected static readonly ILog LOG = LogManager.GetLogger(typeof(BaseClient));

        public const string GET_NAMED_PROPERTIES_SERVICE = "GetNamedPropertyValues";

        protected IRequestHandler _requestHandler;

        /// <summary>
        /// These flags are static. Every BaseClient in the process shares one started state and one
        /// initialized state, matching the single native wrapper below.
        /// </summary>
        private static bool _started = false;
        private static bool _initalized = false;

        protected bool _shutdown;

        protected ClientConfigurator _config;

        protected String _gatewayName = "";
        protected String _gatewayType = "";

        protected BaseClient(ClientConfigurator config)
        {
            if (config == null)
            {
                throw new ArgumentException("config cannot be null.");
            }
            _config = config;
            // Runs during construction, before any subclass constructor body. Overrides cannot
            // depend on subclass fields that are set there.
            initialize();
        }

        /// <summary>
        /// Returns this SDK's configuration
        /// </summary>
        /// <returns></returns>
        public ClientConfigurator getClientConfigurator()
        {
            return _config;
        }

        /// <summary>
        /// Initializes the client. If the client was not already initialized, the given
        /// ClientConfigurator's information will be used to initialize the client.
        /// </summary>
        protected void initialize()
        {
            // Once initialized, later clients skip this method completely. Their own configurator
            // is not passed to the wrapper, and their _gatewayName and _gatewayType stay empty.
            if (_initalized)
            {
                return;
            }
            ClientConfigurator config = getClientConfigurator();
            if (String.IsNullOrEmpty(config.getName()))
            {
                // A generated name is written back into the configurator the caller supplied. It
                // stays in that object after shutdown as well.
                config.setName(UniqueID.generateGUID("dotNetSDK_"));
            }

            _gatewayName = config.getName();
            _gatewayType = config.getType();

            //Log the .NET SDK Version Number
            getVersion();

            // Initialize is called before _initalized is set. If it throws, the flag stays false
            // and the next call tries again.
            TwApiWrapper.Initialize(config);
            _initalized = true;
        }

        /// <summary>
        /// Determine if the SDK has been shutdown.
        /// </summary>
        /// <returns>True if the client is shut down.</returns>
        public bool isShutdown()
        {
            return _shutdown;
        }

        public ITunnelManager getTunnelManager()
        {
            return TunnelManager.Instance;
        }

        /// <summary>
        /// Determine the SDK's gateway name. This can be configured via
        /// a set method, or through config files.
        /// </summary>
        /// <returns>The SDK's gateway name.</returns>
        public String getGatewayName()
        {
            return _gatewayName;
        }

        /// <summary>
        /// Determine the SDK's gateway type. This can be configured via
        /// a set method, or through config files.
        /// </summary>
        /// <returns>The SDK's gateway type.</returns>
        public String getGatewayType()
        {
            return _gatewayType;
        }

        /// <summary>
        /// Determine if this client is defined as a gateway.
        /// </summary>
        /// <returns>True if it is a gateway; false otherwise.</returns>
        public bool hasGateway()
        {
            return StringUtilities.isNonEmpty(_gatewayName) && StringUtilities.isNonEmpty(_gatewayType);
        }

        /// <summary>
        /// Attempts to connect to QuaraRex.
        /// Session(s) can be configured at startup via SDK configuration files.
        /// See /resource/config/config.xml for details and information about required parameters.
        /// </summary>
        public virtual void connect()
        {
            // The casts work on raw bits. The default ConnectRetries of -1 stays -1 as an Int16,
            // and a ConnectTimeout above Int32.MaxValue is passed through unchanged as a UInt32.
            TwApiWrapper.Connect((UInt32) getClientConfigurator().ConnectTimeout, (Int16) getClientConfigurator().ConnectRetries);
            // This is cleared only after Connect returns. If Connect throws, an earlier shutdown
            // state stays in place.
            _shutdown = false;
        }

        /// <summary>
        /// Disconnects from QuaraRex.  Client must previously have connected to QuaraRex via a connect() call.
        /// </summary>
        public virtual void disconnect()
        {
            disconnect(null);
        }

        /// <summary>
        /// Disconnects from QuaraRex.  Client must previously have connected to QuaraRex via a connect() call.
        /// </summary>
        /// <param name="reason">The optional reason for disconnecting.  If null or empty then "Normal" will be used.</param>
        public virtual void disconnect(String reason)
        {
            // A null reason is sent as an empty string and never as null.
            TwApiWrapper.Disconnect(reason ?? string.Empty);
        }

        /// <summary>
        /// Disables any encryption algorithm that is being used.
        /// </summary>
        /// <remarks>
        /// This method should only be used for testing remote server performance. It should never be used in a production environment.
        /// </remarks>
        public static void disableEncryption()
        {
            TwApiWrapper.DisableEncryption();
        }

        /// <summary>
        /// Returns the version of the QuaraRex .NET SDK in a string format.  This format
        /// is <i>"Major.Minor.Maintenance.Build"</i>.
        /// </summary>
        /// <returns>The QuaraRex .NET SDK version number.</returns>
        public static String getVersion()
        {
            String version = Assembly.GetAssembly(typeof (BaseClient)).GetName().Version.ToString();
            LOG.InfoFormat(".NET SDK Version: {0}", version);
            return version;
        }

        /// <summary>
        /// Executes a service on a remote entity.
        /// </summary>
        /// <remarks>
        /// The timeout is specified in milliseconds.
        /// </remarks>
        public InfoTable invokeService(QuararexEntityTypes entityType, String entityName, String service,
                                       ValueCollection parameters, int timeout)
        {
            InfoTable infoTableParams = null;
            InfoTable infoTableResult = null;

            if (parameters != null)
            {
                infoTableParams = parameters.toInfoTable();
            }

            TwApiWrapper.InvokeService(entityType, entityName, service, infoTableParams, out infoTableResult, timeout,
                                     getClientConfigurator().ForceConnectOnInvokeService, getClientConfigurator().ThrowOnOfflineMesssageSave);
            return infoTableResult;
        }

        /// <summary>
        /// Writes a property belonging to a remote entity.
        /// </summary>
        /// <remarks>
        /// The timeout is specified in milliseconds.
        /// </remarks>
        public void writeProperty(QuararexEntityTypes entityType, String entityName, String propertyName,
                                  IPrimitiveType value, int timeout)
        {
            ValueCollection properties = new ValueCollection();
            properties.Add(propertyName, value);
            writeProperties(entityType, entityName, properties, timeout);
        }

        /// <summary>
        /// Writes multiple properties belonging to a remote entity.
        /// </summary>
        /// <remarks>
        /// The timeout is specified in milliseconds.
        /// </remarks>
        public void writeProperties(QuararexEntityTypes entityType, String entityName, ValueCollection propertyValues,
                                    int timeout)
        {
            InfoTable infoTableParams = null;

            if (propertyValues != null)
            {
                infoTableParams = propertyValues.toInfoTable();
            }

            // "*" as the property name writes every field in the table in one call. A null
            // collection sends a null table.
            TwApiWrapper.WriteProperty(entityType, entityName, "*", infoTableParams, timeout, getClientConfigurator().ForceConnectOnWriteProperty,
                                     getClientConfigurator().ThrowOnOfflineMesssageSave);
        }

        /// <summary>
        /// Fires an event on a remote entity.
        /// </summary>
        /// <remarks>
        /// The timeout is specified in milliseconds.
        /// </remarks>
        public void fireEvent(QuararexEntityTypes entityType, String entityName, String eventName,
                              ValueCollection eventPayload, int timeout)
        {
            InfoTable infoTableParams = null;

            if (eventPayload != null)
            {
                infoTableParams = eventPayload.toInfoTable();
            }

            TwApiWrapper.FireEvent(entityType, entityName, eventName, infoTableParams, timeout, getClientConfigurator().ForceConnectOnFireEvent, getClientConfigurator().ThrowOnOfflineMesssageSave);
        }

        /// <summary>
        /// Reads all properties belonging to a remote entity.
        /// </summary>
        /// <remarks>
        /// The timeout is specified in milliseconds.
        /// </remarks>
        public InfoTable readProperties(QuararexEntityTypes entityType, String entityName, int timeout)
        {
            // "*" asks for all properties, and the result comes back as a table built under the
            // name "*".
            return readProperty(entityType, entityName, "*", timeout);
        }

        /// <summary>
        /// Reads named properties belonging to a remote entity.
        /// </summary>
        /// <remarks>
        /// The timeout is specified in milliseconds.
        /// </remarks>
        public InfoTable readNamedProperties(QuararexEntityTypes entityType, String entityName,
                                             List<string> propertyNames, int timeout)
        {
            ValueCollection parameters = new ValueCollection();

            InfoTable propertyNamesInfoTable = new InfoTable();
            propertyNamesInfoTable.getDataShape().addFieldDefinition(new FieldDefinition("name", BaseTypes.STRING));
            // propertyNames must not be null, or the foreach throws. An empty list sends an empty
            // one-column table.
            foreach (String propertyName in propertyNames)
            {
                ValueCollection propertyNameVC = new ValueCollection();
                propertyNameVC.Add("name", new StringPrimitive(propertyName));
                propertyNamesInfoTable.addRow(propertyNameVC);
            }

            // "propertyNames" and the column "name" are the parameter and field names
            // GetNamedPropertyValues is called with here.
            parameters.Add("propertyNames", new InfoTablePrimitive(propertyNamesInfoTable));

            return invokeService(entityType, entityName, GET_NAMED_PROPERTIES_SERVICE, parameters, timeout);
        }

        /// <summary>
        /// Reads a property belonging to a remote entity.
        /// </summary>
        /// <remarks>
        /// The timeout is specified in milliseconds.
        /// </remarks>
        public InfoTable readProperty(QuararexEntityTypes entityType, String entityName, String property, int timeout)
        {
            IPrimitiveType value = null;
            TwApiWrapper.ReadProperty(entityType, entityName, property, out value, timeout, getClientConfigurator().ForceConnectOnReadProperty,
                                     getClientConfigurator().ThrowOnOfflineMesssageSave);
            return InfoTableUtilities.createInfoTableFromPrimitive(property, value);
        }

        /// <summary>
        /// This checks only the wrapper's connection. Unlike isConnected(), it ignores _shutdown.
        /// </summary>
        protected void checkConnection()
        {
            if (!TwApiWrapper.IsConnected())
            {
                throw new ConnectionException("Client is not connected");
            }
        }

        /// <summary>
        /// Determines whether the client is currently connected to QuaraRex and is not shutdown.
        /// </summary>
        /// <returns>True if the client is both connected and not shutdown.</returns>
        public bool isConnected()
        {
            return !isShutdown() && TwApiWrapper.IsConnected();
        }

        /// <summary>
        /// Determines whether a connetion attempt is in progress.
        /// </summary>
        /// <returns>True if a connection attempt is in progress.</returns>
        public static bool isConnectionInProgress()
        {
            return TwApiWrapper.IsConnectionInProgress();
        }

        /// <summary>
        /// Stops any in progress connection attempt before completion.
        /// </summary>
        public static void stopConnectionAttempt()
        {
            TwApiWrapper.StopConnectionAttempt();
        }

        /// <summary>
        /// Sets the ProxyInfo structure specifying parameters for configuring a proxy server to route SDK
        /// traffic through at runtime.
        /// </summary>
        /// <param name="info">A ProxyInfo object.</param>
        public static void SetProxyInfo(ProxyInfo info)
        {
            TwApiWrapper.SetProxyInfo(info);
        }


        /// <summary>
        /// Starts the quararex client which will connect to your QuaraRex platform and perform any thing
        /// specific functions such as syncing properties, services, events, alerts, and subscriptions
        /// </summary>
        public virtual void start()
        {
            if (_started)
            {
                // _started is static, so this rejects a second start() from any instance until
                // shutdown() or a failed start() resets it. ExternalException is the type callers must catch.
                throw new ExternalException("Only one instance of ConnectedThingClient can be Started at a time. Please shutdown any other instances before starting this one.");
            }
            _started = true;

            // This has no effect when the constructor already initialized. It matters after
            // shutdown() has cleared _initalized.
            try
            {
                initialize();

                connect();
            }
            catch
            {
                _started = false;
                throw;
            }
        }

        /// <summary>
        /// Stops the client.
        /// </summary>
        public virtual void shutdown()
        {
            // This shuts down the shared wrapper for every client. The static flags are reset only
            // after that call returns, so a throw leaves _started set.
            TwApiWrapper.Shutdown();
            _shutdown = true;
            _started = false;
            _initalized = false;
        }
    }
}
