/*
 * Keeps a registry of virtual things keyed by binding name. It binds and unbinds them with the
 * platform through TwApiWrapper, and it routes the platform's property read, property write and
 * service requests to the matching registered thing. The constructor may bind a gateway thing and
 * registers this object as the request handler. start() then attaches the connection, close,
 * authentication and bind event handlers, and shutdown() unbinds or clears the things and detaches
 * those handlers again. The bind and unbind methods set or clear a thing's bound flag only after
 * the matching wrapper call returns. OnBound can also set every flag when the wrapper reports a
 * binding with no entity name while not connected.
 */
namespace com.quararex.communications.client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using com.quararex.common;
    using com.quararex.common.exceptions;
    using com.quararex.common.interfaces;
    using log4net;
    using metadata;
    using metadata.collections;
    using types;
    using types.collections;
    using types.primitives;
    using things;

    public class ConnectedThingClient : BaseClient, IRequestHandler , IDataShapeDefinitionProvider
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ConnectedThingClient));

        /// <summary>
        /// Registry of things by binding name. getThing, the bind and unbind overloads and all
        /// three request handlers look things up here, so a thing must be added before the platform
        /// can reach it.
        /// </summary>
        protected VirtualThingCollection _virtualThings = new VirtualThingCollection();

        protected VirtualThingCollection _virtualThingsByIdentifier = new VirtualThingCollection();

        /// <summary>
        /// Holds the definitions added by defineDataShapeDefinition, which getDataShapeDefinition
        /// looks up by name.
        /// </summary>
        protected DataShapeDefinitionCollection _dataShapeDefinitions = new DataShapeDefinitionCollection();

        /// <summary>
        /// When a gateway is configured and the client type is SDK, a gateway thing is registered
        /// and bound before this client is registered as the wrapper's request handler. The
        /// gateway's bind call therefore runs from inside the constructor.
        /// </summary>
        public ConnectedThingClient(ClientConfigurator config) : base(config)
        {
            if (hasGateway() && _config.getType().Equals(ClientConfigurator.ClientTypes.SDK))
            {
                SDKGatewayThing gateway = new SDKGatewayThing(getGatewayName(), this);
                bindThing(gateway);
            }

            TwApiWrapper.RegisterRequestHandler(this);
        }

        /// <summary>
        /// ConnectedThingClient finalizer. If this object has not been shutdown, this deconstructor will automatically shut it down.
        /// </summary>
        ~ConnectedThingClient()
        {
            if(!isShutdown())
            {
                shutdown();
            }
        }

        /// <summary>
        /// Static pass-through that returns the wrapper's result code for loading the named
        /// extension library.
        /// </summary>
        public static uint CLoadExtensionLibrary(String libraryName)
        {
            return TwApiWrapper.twExt_LoadExtensionLibrary(libraryName);
        }

        protected virtual void OnConnected(object sender, EventArgs eventArgs)
        {
            LOG.Info("Websocket connected"); 
        }

        /// <summary>
        /// Only one case changes state: no entity name, isBinding true and no connection. Every
        /// registered thing is then marked bound without any wrapper call. All other bind events
        /// are only logged.
        /// </summary>
        protected virtual void OnBound(object sender, EventArgs eventArgs)
        {
            BindEventArgs args = (BindEventArgs)eventArgs;
            LOG.Info("Thing Bound");
                
            if (args.entityName == null && args.isBinding && !isConnected())
            {
                foreach (com.quararex.communications.client.things.VirtualThing thing in _virtualThings.Values)
                {
                    thing.setBound(true);
                } 
            }
        }

        protected virtual void OnDisconnected(object sender, EventArgs eventArgs)
        {
            LOG.Info("Websocket disconnected");
        }

        protected virtual void OnAuthenticated(object sender, EventArgs eventArgs)
        {
            LOG.Info("Application Key Authenticated");
        }

        /// <summary>
        /// Starts the client communication server and initializes the api wrapper
        /// </summary>
        public override void start()
        {
            // Handlers are attached before base.start() so that any of these events the wrapper
            // raises while starting already reach this client.
            TwApiWrapper.Connected += OnConnected;
            TwApiWrapper.Closed += OnDisconnected;
            TwApiWrapper.Authenticated += OnAuthenticated;
            TwApiWrapper.Bound += OnBound;
            base.start();
        }

        /// <summary>
        /// shuts down the client comm
        /// </summary>
        public override void shutdown()
        {
            // A failure while unbinding is logged and not rethrown, so the handlers are still
            // detached and base.shutdown() still runs.
            try
            {
                if (isConnected())
                {
                    // When connected, the things are unbound with the platform but stay in the
                    // registry. When not connected, no wrapper calls are made and the registry is
                    // emptied instead.
                    unbindAllThings();
                }
                else
                {
                    _virtualThings.Clear();   
                }
                
            }
            catch(Exception ex)
            {
                LOG.Warn("Error Unbinding all Things during shutdown.", ex);
            }
            // Removes the same four handlers attached in start(), so the wrapper no longer calls
            // into this client after it is shut down.
            TwApiWrapper.Connected -= OnConnected;
            TwApiWrapper.Closed -= OnDisconnected;
            TwApiWrapper.Authenticated -= OnAuthenticated;
            TwApiWrapper.Bound -= OnBound;
            base.shutdown();
        }

        public override void connect()
        {
            base.connect();
        }

        public override void disconnect(String reason)
        {
            base.disconnect(reason);
        }

        public DataShapeDefinitionCollection getDataShapeDefinitions()
        {
            return _dataShapeDefinitions;
        }

        public DataShapeDefinition getDataShapeDefinition(String name)
        {
            // Uses the collection's indexer, so a lookup of an unknown name behaves as that
            // indexer does.
            return getDataShapeDefinitions()[name];
        }

        public void defineDataShapeDefinition(String name, FieldDefinitionCollection fields)
        {
            DataShapeDefinition definition = new DataShapeDefinition(fields);
            this._dataShapeDefinitions.Add(name, definition);
        }

        public VirtualThingCollection getThings()
        {
            return _virtualThings;
        }

        /// <summary>
        /// Returns null for an unknown name rather than indexing the registry, which lets the bind,
        /// unbind and request-handler paths test for null.
        /// </summary>
        public com.quararex.communications.client.things.VirtualThing getThing(String boundName)
        {
            com.quararex.communications.client.things.VirtualThing thing = null;
            if (_virtualThings.ContainsKey(boundName))
            {
                thing = _virtualThings[boundName];
            }
            return thing;
        }

        /// <summary>
        /// Builds the GetEdgeThings reply: six columns and one row per registered name, with only
        /// the name varying. Example: things named A and B give two rows, A and B. Each row has the
        /// local host constant, port 0, empty path and proto, and keepalive 0.
        /// </summary>
        private InfoTable getEdgeThings()
        {
            InfoTable edgeThings = new InfoTable();
            edgeThings.addField(new FieldDefinition("name", BaseTypes.STRING));
            edgeThings.addField(new FieldDefinition("host", BaseTypes.STRING));
            edgeThings.addField(new FieldDefinition("port", BaseTypes.NUMBER));
            edgeThings.addField(new FieldDefinition("path", BaseTypes.STRING));
            edgeThings.addField(new FieldDefinition("proto", BaseTypes.STRING));
            edgeThings.addField(new FieldDefinition("keepalive", BaseTypes.NUMBER));
            IEnumerable<String> names = _virtualThings.getNames();
            foreach (String boundName in names)
            {
                ValueCollection row = new ValueCollection();
                row.Add("name", new StringPrimitive(boundName));
                row.Add("host", new StringPrimitive(RESTAPIConstants.LOCALHOST_STRING));
                row.Add("port", new NumberPrimitive(0d));
                row.Add("path", new StringPrimitive(""));
                row.Add("proto", new StringPrimitive(""));
                row.Add("keepalive", new NumberPrimitive(0d));
                edgeThings.addRow(row);
            }
            return edgeThings;
        }

        /// <summary>
        /// Adds a Thing to the Client Server and binds it to the QuaraRex Platform
        /// </summary>
        /// <param name="thing"></param>
        /// <exception cref="TwApiException"></exception>
        public void bindThing(com.quararex.communications.client.things.VirtualThing thing)
        {
            if (thing == null)
            {
                return;
            }

            // If a thing with the same binding name is already registered, the stored instance is
            // kept. This call still registers the new instance's callbacks, and bind(bindingName)
            // then acts on the stored one.
            String bindingName = thing.getBindingName();
            if (!_virtualThings.ContainsKey(bindingName))
            {
                _virtualThings.Add(bindingName, thing);
            }

            //Try to register the callbacks before binding
            TwApiWrapper.RegisterProperties(thing, this, getClientConfigurator().ThrowOnOfflineMesssageSave);
            TwApiWrapper.RegisterServices(thing, this, getClientConfigurator().ThrowOnOfflineMesssageSave);

            // Bind the thing here
            bind(bindingName);
        }

        /// <summary>
        /// Adds a list of Things to the Client Server and binds it to the QuaraRex Platform
        /// If the List is empty nothing is bound
        /// </summary>
        /// <param name="things"></param>
        /// <exception cref="TwApiException"></exception>
        public void bindThings(IList<VirtualThing> things)
        {
            if (things == null)
            {
                return;
            }

            // Names are collected so the whole set is bound with one wrapper call, after every
            // thing has been registered and its callbacks set up. An empty list still reaches
            // bind(List), with no names.
            List<String> thingList = new List<String>();
            foreach (VirtualThing thing in things)
            {
                String bindingName = thing.getBindingName();
                if (!_virtualThings.ContainsKey(bindingName))
                {
                    _virtualThings.Add(bindingName, thing);
                }

                //Try to register the callbacks before binding
                TwApiWrapper.RegisterProperties(thing, this, getClientConfigurator().ThrowOnOfflineMesssageSave);
                TwApiWrapper.RegisterServices(thing, this, getClientConfigurator().ThrowOnOfflineMesssageSave);

                thingList.Add(bindingName);
            }

            // Bind the thing here
            bind(thingList);
        }

        /// <summary>
        /// Removes a Thing to the Client Server and unbinds it to the QuaraRex Platform
        /// </summary>
        /// <param name="thing"></param>
        /// <exception cref="TwApiException"></exception>
        public void unbindThing(com.quararex.communications.client.things.VirtualThing thing)
        {
            if (thing == null)
            {
                return;
            }

            // The thing is removed from the registry only after unbind returns. If the wrapper
            // call throws, the thing stays registered and still marked bound.
            unbind(thing.getBindingName());

            _virtualThings.Remove(thing.getBindingName());
        }

        /// <summary>
        /// Binds all things in the list
        /// </summary>
        public void bindAllThings()
        {
            // Does nothing when disconnected or when no things are registered. Otherwise all
            // registered names go to the batch bind, which calls the wrapper even for things
            // already bound.
            if (isConnected() && _virtualThings != null && _virtualThings.Count > 0)
            {                
                bind(_virtualThings.getBindingNames());
            }
        }

        /// <summary>
        /// Unbinds all bound things in the list
        /// </summary>
        public void unbindAllThings()
        {
            // Unlike bindAllThings, this does not check the connection; shutdown() calls it only
            // when connected.
            if  (_virtualThings != null && _virtualThings.Count > 0)
            {
                unbind(_virtualThings.getBindingNames());
            }
        }

        /// <summary>
        /// Binds a single thing to the platform.
        /// </summary>
        /// <param name="thingName"></param>
        public void bind(String thingName)
        {
            com.quararex.communications.client.things.VirtualThing thing = getThing(thingName);
            // Unknown names and things already marked bound are skipped without a wrapper call.
            if (thing == null || thing.isBound())
            {
                return;
            }

            try
            {
                TwApiWrapper.BindThing(thingName, getClientConfigurator().ThrowOnOfflineMesssageSave);
                // The flag is set only after the wrapper call returns, so a failure leaves the
                // thing unbound.
                thing.setBound(true);
            }
            catch (TwApiException e)
            {
                // The wrapper's exception is replaced by one with the same code whose details
                // include the thing name.
                throw new TwApiException(e.Code, "Error binding VirtualThing.", LOG, "twApi_BindThing returned {0}. ThingName: {1}", e.Code, thingName);
            }
        }

        /// <summary>
        /// Binds a collection of things to the platform
        /// </summary>
        /// <param name="things"></param>
        public void bind(HashSet<String> things)
        {
            // ToList() yields a List, so the call resolves to the List overload rather than back
            // to this one.
            bind((List<String>)things.ToList());
        }

        /// <summary>
        /// Binds a collection of things to the platform
        /// </summary>
        /// <param name="things"></param>
        public void bind(List<String> things)
        {
            try
            {
                // All names go to the wrapper in one call, including names not in the registry and
                // things already bound, and flags are updated only after it returns. Example: for
                // A, B and X, where only A and B are registered and A is already bound, only B's
                // flag changes.
                TwApiWrapper.BindThings(things, getClientConfigurator().ThrowOnOfflineMesssageSave);
                foreach (String thingName in things)
                {
                    com.quararex.communications.client.things.VirtualThing thing = getThing(thingName);
                    if (thing != null && !thing.isBound())
                    {
                        thing.setBound(true);
                    }
                }
            }
            catch (TwApiException e)
            {
                // Rewrapped with the same code; unlike the single-name bind, the details do not
                // say which names were involved.
                throw new TwApiException(e.Code, "Error binding VirtualThings.", LOG, "twApi_BindThings returned {0}.", e.Code);
            }
        }

        /// <summary>
        /// Unbinds a single thing to the platform.
        /// </summary>
        /// <param name="thing"></param>
        public void unbind(String thing)
        {
            // A single name is sent through the list overload, so it gets the same
            // registered-and-bound check.
            List<String> thingList = new List<String>();
            thingList.Add(thing);
            unbind((List<String>)thingList);
        }

        /// <summary>
        /// Unbinds a collection of things to the platform
        /// </summary>
        /// <param name="things"></param>
        public void unbind(HashSet<String> things)
        {
            unbind((List<String>)things.ToList());
        }

        /// <summary>
        /// Unbinds a collection of things to the platform
        /// </summary>
        /// <param name="things"></param>
        public void unbind(List<String> things)
        {
            // Each name is unbound with its own wrapper call, and unknown names or things not
            // marked bound are skipped. There is no catch here: if a call throws, the names after
            // it are not processed and keep their bound flag.
            foreach (String thingName in things)
            {
                com.quararex.communications.client.things.VirtualThing thing = getThing(thingName);
                if (thing != null && thing.isBound())
                {
                    TwApiWrapper.UnbindThing(thingName, getClientConfigurator().ThrowOnOfflineMesssageSave);
                    thing.setBound(false);
                }
            }
        }

        /**
         * Request Handler Stuff
         */

        RESTAPIConstants.StatusCode IRequestHandler.handlePropertyRead(String entityName, String propertyName, out InfoTable value)
        {
            // Status starts as internal error and value as null. Value stays null on every failure
            // path, including an exception thrown by the thing.
            RESTAPIConstants.StatusCode statusCode = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
            value = null;

            com.quararex.communications.client.things.VirtualThing thing = getThing(entityName);
            if (thing == null)
            {
                LOG.ErrorFormat("Property Read APIRequest received for ThingName [{0}], but Thing does not exist.", entityName);
                statusCode = RESTAPIConstants.StatusCode.STATUS_NOT_FOUND;
            }
            else
            {
                try
                {                    
                    value = thing.handlePropertyRead(propertyName);
                    statusCode = RESTAPIConstants.StatusCode.STATUS_SUCCESS;
                }
                catch(GenericHTTPException ex)
                {
                    // A GenericHTTPException carries its own status code, which is returned to the
                    // platform; any other exception becomes an internal error.
                    LOG.ErrorFormat("Error in VirtualThing processing of ReadProperty request from Platform. {0} EntityName: {1} PropertyName: {2}", ex.getWebStatusMessage(), entityName, propertyName);
                    statusCode = ex.getStatusCode();
                }
                catch(Exception ex)
                {
                    LOG.ErrorFormat("Error in VirtualThing processing of ReadProperty request from Platform. {0} EntityName: {1} PropertyName: {2}", ex.Message, entityName, propertyName);
                    statusCode = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
                }
            }

            return statusCode;
        }

        RESTAPIConstants.StatusCode IRequestHandler.handlePropertyWrite(String entityName, String propertyName, InfoTable value)
        {
            RESTAPIConstants.StatusCode statusCode;
            com.quararex.communications.client.things.VirtualThing thing = getThing(entityName);
            if (thing == null)
            {
                LOG.ErrorFormat("Property Write APIRequest received for ThingName [{0}], but Thing does not exist.", entityName);
                statusCode = RESTAPIConstants.StatusCode.STATUS_NOT_FOUND;
            }
            else
            {
                try
                {
                    // Only the first row is written: a table with three rows writes row 0 and
                    // ignores the rest. A null or empty table is rejected as a bad request without
                    // calling the thing.
                    if (value != null && value.getRowCount() > 0)
                    {
                        ValueCollection row = value.getFirstRow();
                        thing.handlePropertyWrite(propertyName, row);
                        statusCode = RESTAPIConstants.StatusCode.STATUS_SUCCESS;
                    }
                    else
                    {
                        LOG.Error("handlePropertyWrite: A property write request was received from the server, but InfoTable value is either null or does not contain any rows. Aborting write request.");
                        statusCode = RESTAPIConstants.StatusCode.STATUS_BAD_REQUEST;
                    }
                }
                catch (GenericHTTPException ex)
                {
                    LOG.ErrorFormat("Error in VirtualThing processing of WriteProperty request from Platform. {0} EntityName: {1} PropertyName: {2}", ex.getWebStatusMessage(), entityName, propertyName);
                    statusCode = ex.getStatusCode();
                }
                catch (Exception ex)
                {
                    LOG.ErrorFormat("Error in VirtualThing processing of WriteProperty request from Platform. {0} EntityName: {1} PropertyName: {2}", ex.Message, entityName, propertyName);
                    statusCode = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
                }
            }

            return statusCode;
        }

        RESTAPIConstants.StatusCode IRequestHandler.handleServiceRequest(String entityName, String serviceName, InfoTable parms, out InfoTable result)
        {
            // Status starts as success, so the built-in services below return success unless they
            // throw.
            RESTAPIConstants.StatusCode statusCode = RESTAPIConstants.StatusCode.STATUS_SUCCESS;

            result = null;            
            com.quararex.communications.client.things.VirtualThing thing = getThing(entityName);
            if (thing == null)
            {
                LOG.ErrorFormat("Error InvokeService APIRequest received for ThingName [{0}], but Thing does not exist.", entityName);
                statusCode = RESTAPIConstants.StatusCode.STATUS_NOT_FOUND;
            }
            else
            {
                try {
                    // Three service names are answered here rather than by the thing's own service
                    // handler. A null serviceName throws on Equals and the catch below reports it
                    // as an internal error.
                    if (serviceName.Equals("GetMetadata"))
                    {
                        result = thing.createJSONMetadata();
                    }
                    else if (serviceName.Equals("NotifyPropertyUpdate")) {
                        // Reloads property and event subscriptions before synchronizing state;
                        // result stays null for this service.
                        thing.loadPropertySubscriptions();
                        thing.loadEventSubscriptions();
                        thing.handleSynchronizeState();
                    }
                    else if(serviceName.Equals("GetEdgeThings")) {
                        result = getEdgeThings();
                    }
                    else {
                        // Only the first parameter row is passed on. With no table or no rows, the
                        // thing receives null parameters.
                        ValueCollection parameters = null;
                        if (parms != null && parms.getRowCount() > 0)
                        {
                            parameters = parms.getFirstRow();
                        }
                        result = thing.handleServiceRequest(serviceName, parameters);
                    }
                }
                catch (GenericHTTPException ex)
                {
                    LOG.ErrorFormat("Error in VirtualThing processing of Service request from Platform. {0} EntityName: {1} ServiceName: {2}", ex.getWebStatusMessage(), entityName, serviceName);
                    statusCode = ex.getStatusCode();
                }
                catch (Exception ex){
                    LOG.ErrorFormat("Error in VirtualThing processing of Service request from Platform. {0} EntityName: {1} ServiceName {2}", ex.Message, entityName, serviceName);
                    statusCode = RESTAPIConstants.StatusCode.STATUS_INTERNAL_ERROR;
                }
            }
            return statusCode;
        }
    }
}
