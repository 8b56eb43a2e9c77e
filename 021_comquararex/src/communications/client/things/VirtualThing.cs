/*
 * Holds the local model of one remote thing: a shape of property, service and event definitions,
 * the current property values, and the subscriptions and outbound queues that tie it to the
 * platform through a ConnectedThingClient. Inbound reads, writes and service calls enter through
 * the handle methods. These refuse work while the thing is disabled and then call overridable
 * process hooks or a reflection processor. Outbound changes pass through setPropertyVTQ, which
 * checks the property's subscription to decide whether a value goes into the pending updates.
 * queueEvent likewise adds events only for subscribed names. updateSubscribedProperties and
 * updateSubscribedEvents drain those queues, send them, and put them back if sending fails.
 * Subscriptions are loaded only while the thing is bound, so binding must come before any change
 * is queued.
 */
using com.quararex.common;
using com.quararex.common.exceptions;
using com.quararex.common.interfaces;
using com.quararex.common.processors;
using static com.quararex.common.RESTAPIConstants;
using com.quararex.common.utils;
using com.quararex.communications.client.things.collections;
using com.quararex.communications.client.things.events;
using com.quararex.communications.client.things.properties;
using com.quararex.messagestore;
using com.quararex.metadata;
using com.quararex.metadata.annotations;
using com.quararex.metadata.collections;
using com.quararex.relationships;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.constants;
using com.quararex.types.events;
using com.quararex.types.events.collections;
using com.quararex.types.primitives;
using com.quararex.types.primitives.structs;
using com.quararex.types.properties;
using com.quararex.types.properties.collections;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace com.quararex.communications.client.things
{
    public class VirtualThing : NamedObject, IEntityDefinition, IDataShapeDefinitionProvider
    {
        /// <summary>
        /// Replaced wholesale by setThingShape, which initializeFromAnnotations calls, so
        /// definitions added to the previous shape object are not carried over.
        /// </summary>
        protected ThingShapeDefinition _thingShape = new ThingShapeDefinition();
        /// <summary>
        /// Searched first by getDataShapeDefinition before it falls back to the client.
        /// </summary>
        protected DataShapeDefinitionCollection _dataShapeDefinitions = new DataShapeDefinitionCollection();

        protected ConnectedThingClient _client = null;
        /// <summary>
        /// Lazily computed cache; stays null until getBindingName first runs.
        /// </summary>
        protected string _bindingName = null;
        protected string _identifier = "";
        /// <summary>
        /// A new thing starts enabled, so handle requests are accepted before setEnabled is ever
        /// called.
        /// </summary>
        protected bool _isEnabled = true;
        protected bool _isBound = false;

        /// <summary>
        /// Readonly, so its capacity is fixed by the constructor; a client set later through
        /// setClient does not resize it.
        /// </summary>
        protected readonly PendingPropertyUpdatesByProperty _pendingUpdates;
        protected PropertyCollection _properties = new PropertyCollection();
        protected PendingEvents _pendingEvents = new PendingEvents();
        /// <summary>
        /// Replaced with a fresh collection on each loadPropertySubscriptions call rather than
        /// cleared in place.
        /// </summary>
        protected PropertySubscriptionCollection _subscribedProperties = new PropertySubscriptionCollection();
        protected EventSubscriptionCollection _subscribedEvents = new EventSubscriptionCollection();
        /// <summary>
        /// Keyed by service name; handleServiceRequest prefers an entry here over
        /// processServiceRequest.
        /// </summary>
        protected ServiceProcessorCollection _serviceProcessors = new ServiceProcessorCollection();

        protected MessageStoreConfiguration _messageStoreConfiguration = new MessageStoreConfiguration();

        public VirtualThing()
            : this(null)
        {
        }

        public VirtualThing(ConnectedThingClient client)
            : this(null, null, client)
        {
        }

        public VirtualThing(string name, string description)
            : this(name, description, null, null)
        {
        }

        public VirtualThing(string name, string description, string identifier)
            : this(name, description, identifier, null)
        {
        }

        public VirtualThing(string name, string description, ConnectedThingClient client)
            : this(name, description, null, client)
        {
        }

        /// <summary>
        /// Every other constructor funnels here with nulls for what it lacks. The pending-update
        /// capacity is therefore always decided at this point.
        /// </summary>
        public VirtualThing(string name, string description, string identifier, ConnectedThingClient client)
            : base(name, description)
        {
            setIdentifier(identifier);
            _client = client;
            // Without a client, the capacity comes from a freshly built default
            // ClientConfigurator; otherwise it comes from the client's own configurator.
            uint maxMessages = client == null ? new ClientConfigurator().MaxMessages : client.getClientConfigurator().MaxMessages;
            _pendingUpdates = new PendingPropertyUpdatesByProperty(maxMessages);
        }

        public int CAddEdgeThingShape(string shapeName)
        {
            return TwApiWrapper.twExt_AddEdgeThingShape(_name, shapeName, null);
        }

        public MessageStoreConfiguration getMessageStoreConfiguration()
        {
            return _messageStoreConfiguration;
        }

        public virtual void synchronizeState()
        {
        }

        public virtual void afterBinding()
        {
        }

        public virtual void afterUnbinding()
        {
        }

        public virtual void afterEnable()
        {
        }

        public virtual void afterDisable()
        {
        }

        public virtual void processScanRequest()
        {
        }

        public string getIdentifier()
        {
            return _identifier;
        }

        public void setIdentifier(string value)
        {
            _identifier = value;
        }

        /// <summary>
        /// Computed once and cached. A later setIdentifier therefore does not change the binding
        /// name after the first call.
        /// </summary>
        public string getBindingName()
        {
            if (_bindingName == null)
            {
                if (StringUtilities.isNonEmpty(getIdentifier()))
                {
                    // With identifier "pump7" the binding name becomes "*pump7". With a null or
                    // empty identifier it falls back to the thing's name.
                    _bindingName = "*" + getIdentifier();
                }
                else
                {
                    _bindingName = getName();
                }
            }
            return _bindingName;
        }

        public ConnectedThingClient getClient()
        {
            return _client;
        }

        public void setClient(ConnectedThingClient client)
        {
            _client = client;
        }

        public bool isBound()
        {
            return _isBound;
        }

        /// <summary>
        /// The flag is stored before the hook runs, so afterBinding and afterUnbinding already see
        /// the new state. They fire on every call, even if the value did not change.
        /// </summary>
        public void setBound(bool value)
        {
            _isBound = value;
            if (_isBound)
            {
                afterBinding();
            }
            else
            {
                afterUnbinding();
            }
        }

        public bool isEnabled()
        {
            return _isEnabled;
        }

        public void setEnabled(bool value)
        {
            _isEnabled = value;
            if (_isEnabled)
            {
                try
                {
                    // Any exception from binding is discarded, so afterEnable runs and the thing
                    // stays enabled even when binding fails.
                    getClient().bindThing(this);
                }
                catch (Exception)
                {
                }
                afterEnable();
            }
            else
            {
                afterDisable();
            }
        }

        public PropertySubscriptionCollection getPropertySubscriptions()
        {
            return _subscribedProperties;
        }

        public EventSubscriptionCollection getEventSubscriptions()
        {
            return _subscribedEvents;
        }

        public PendingPropertyUpdatesByProperty getPendingPropertyUpdates()
        {
            return _pendingUpdates;
        }

        public PendingEvents getPendingEvents()
        {
            return _pendingEvents;
        }

        public PropertyCollection getProperties()
        {
            return _properties;
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing. Callers that need a property check
        /// for null themselves.
        /// </summary>
        public Property getProperty(string name)
        {
            Property prop = null;

            if (_properties.ContainsKey(name))
            {
                prop = _properties[name];
            }

            return prop;
        }

        public IPrimitiveType getCurrentPropertyValue(string name)
        {
            return getProperty(name).getValue();
        }

        /// <summary>
        /// A property with no isFolded aspect counts as folded, because true is the default passed
        /// here.
        /// </summary>
        public bool isFolded(Property property)
        {
            return property.getPropertyDefinition().getAspects().getBooleanAspect(Aspects.ASPECT_ISFOLDED, true);
        }

        /// <summary>
        /// Stores the new value on the property unconditionally. Only when the property has a
        /// subscription does it decide, from that subscription's change type, whether to record a
        /// pending update. An unknown name throws a plain Exception, unlike the callers below,
        /// which throw InvalidRequestException.
        /// </summary>
        public void setPropertyVTQ(string name, VTQ value, bool forceChange)
        {
            Property myProperty = getProperty(name);
            if (myProperty != null)
            {
                // Captured before setVTQ so the comparison below runs against the previous value,
                // not the one just stored.
                IPrimitiveType oldValue = myProperty.getValue();
                myProperty.setVTQ(value);

                if (_subscribedProperties.hasSubscription(name))
                {
                    PropertySubscription subscription = getPropertySubscriptions().getSubscription(name);
                    bool changeExists = false;

                    // ALWAYS and NEVER ignore the values. ON and OFF look only at the truthiness
                    // of the new value. VALUE compares old against new according to the property's
                    // base type. Any other change type leaves changeExists false.
                    DataChangeType changeType = subscription.getDataChangeType();
                    if (changeType == DataChangeType.ALWAYS)
                    {
                        changeExists = true;
                    }
                    else if (changeType == DataChangeType.NEVER)
                    {
                        changeExists = false;
                    }
                    else if (changeType == DataChangeType.ON)
                    {
                        changeExists = BaseTypes.isTrue(value.getValue());
                    }
                    else if (changeType == DataChangeType.OFF)
                    {
                        changeExists = !BaseTypes.isTrue(value.getValue());
                    }
                    else if (changeType == DataChangeType.VALUE)
                    {
                        // The casts assume the old and new values both match the property's
                        // declared base type. The public setters ensure the new one does by
                        // converting first.
                        BaseTypes changeValueType = myProperty.getPropertyDefinition().getBaseType();
                        if (changeValueType == BaseTypes.BOOLEAN)
                        {
                            changeExists = (((BooleanPrimitive)oldValue).CompareTo(((BooleanPrimitive)value.getValue()).getTypedValue()) != 0);
                        }
                        else if (changeValueType == BaseTypes.BLOB)
                        {
                            changeExists = (((BlobPrimitive)oldValue).CompareTo(((BlobPrimitive)value.getValue()).getTypedValue()) != 0);
                        }
                        else if (changeValueType == BaseTypes.DATETIME)
                        {
                            changeExists = (((DatetimePrimitive)oldValue).CompareTo(((DatetimePrimitive)value.getValue()).getTypedValue()) != 0);
                        }
                        else if (changeValueType == BaseTypes.IMAGE)
                        {
                            changeExists = (((ImagePrimitive)oldValue).CompareTo(((ImagePrimitive)value.getValue()).getTypedValue()) != 0);
                        }
                        else if (changeValueType == BaseTypes.INFOTABLE)
                        {
                            changeExists = (((InfoTablePrimitive)oldValue).CompareTo(((InfoTablePrimitive)value.getValue()).getTypedValue()) != 0);
                        }
                        else if (changeValueType == BaseTypes.INTEGER)
                        {
                            int oldTypedValue = ((IntegerPrimitive)oldValue).getTypedValue();
                            int typedValue = ((IntegerPrimitive)value.getValue()).getTypedValue();

                            // Equal integers leave changeExists false without consulting the
                            // threshold.
                            if (!(oldTypedValue.Equals(typedValue)))
                            {
                                int diff = Math.Abs(typedValue - oldTypedValue);
                                // The threshold is converted to int with Convert.ChangeType, which
                                // rounds rather than truncates. Example: old 10, new 13, threshold
                                // 2 gives diff 3 > 2, a change; a new value of 12 gives diff 2,
                                // which is not greater, so no change.
                                int threshold = (int)Convert.ChangeType(subscription.getDataChangeThreshold(), typeof(int));
                                changeExists = (diff > threshold);
                            }
                        }
                        else if (changeValueType == BaseTypes.JSON)
                        {
                            changeExists = (((JSONPrimitive)oldValue).CompareTo(((JSONPrimitive)value.getValue()).getTypedValue()) != 0);
                        }
                        else if (changeValueType == BaseTypes.LOCATION)
                        {
                            changeExists = (((LocationPrimitive)oldValue).CompareTo(((LocationPrimitive)value.getValue()).getTypedValue()) != 0);
                        }
                        else if (changeValueType == BaseTypes.NUMBER)
                        {
                            double oldTypedValue = ((NumberPrimitive)oldValue).getTypedValue();
                            double typedValue = ((NumberPrimitive)value.getValue()).getTypedValue();

                            // Double.Equals treats two NaN values as equal, so NaN followed by NaN
                            // is no change.
                            if (!(oldTypedValue.Equals(typedValue)))
                            {
                                // Exactly one NaN side counts as a change, since a difference
                                // involving NaN could not be compared against the threshold.
                                // Example otherwise: old 20.0, new 20.4, threshold 0.5 gives diff
                                // 0.4, no change; new 20.6 gives diff 0.6, a change.
                                if (Double.IsNaN(oldTypedValue) || Double.IsNaN(typedValue))
                                {
                                    changeExists = true;
                                }
                                else
                                {
                                    double diff = Math.Abs(typedValue - oldTypedValue);
                                    double threshold = subscription.getDataChangeThreshold();
                                    changeExists = (diff > threshold);
                                }
                            }
                        }
                        else if (changeValueType == BaseTypes.PASSWORD)
                        {
                            changeExists = (((PasswordPrimitive)oldValue).CompareTo(((PasswordPrimitive)value.getValue()).getTypedValue()) != 0);
                        }
                        else if (changeValueType == BaseTypes.QUERY)
                        {
                            changeExists = (((JSONPrimitive)oldValue).CompareTo(((JSONPrimitive)value.getValue()).getTypedValue()) != 0);
                        }
                        else if (changeValueType == BaseTypes.XML)
                        {
                            changeExists = (((XMLPrimitive)oldValue).CompareTo(((XMLPrimitive)value.getValue()).getTypedValue()) != 0);
                        }
                        else
                        {
                            //string and other type
                            changeExists = (((StringPrimitive)oldValue).CompareTo(((StringPrimitive)value.getValue()).getTypedValue()) != 0);
                        }
                    }

                    // forceChange bypasses the change test but not the subscription check. An
                    // unsubscribed property never gets a pending update.
                    if (changeExists || forceChange)
                    {
                        // The storage type selects the pending-update behaviour. Any storage type
                        // other than FOLD and QUEUE records nothing.
                        if (getMessageStoreConfiguration().StorageType == MessageStoreConfiguration.StoreType.FOLD)
                        {
                            //value can be sent with next UpdateSubscribedPropertyValues service
                            LOG.DebugFormat("overwriting Property value in PendingPropertyUpdate collection [name: {0}, value: {1}]", name, value.ToString());
                            // The PropertyValue is built from the property after setVTQ, so it
                            // carries the new value. In FOLD mode a later change to the same
                            // property replaces this one.
                            getPendingPropertyUpdates().setPropertyUpdate(new PropertyValue(myProperty));
                        }
                        else if (getMessageStoreConfiguration().StorageType == MessageStoreConfiguration.StoreType.QUEUE)
                        {
                            LOG.DebugFormat("queueing Property value in PendingPropertyUpdate collection [name: {0}, value: {1}", name, value.ToString());
                            // QUEUE mode keeps every qualifying change in order, within the
                            // capacity set in the constructor.
                            getPendingPropertyUpdates().queuePropertyUpdate(new PropertyValue(myProperty));
                        }

                    }
                }

            }
            else
            {
                throw new Exception("Invalid Property: [" + name + "]");
            }
        }

        /// <summary>
        /// A null value is silently ignored: nothing is stored and nothing is queued. The value is
        /// converted to the property's base type before setPropertyVTQ, so the type-specific casts
        /// there hold.
        /// </summary>
        public void setPropertyValue(string name, IPrimitiveType value)
        {
            if (value != null)
            {
                Property myProperty = getProperty(name);
                if (myProperty != null)
                {
                    //Values sent by the platform may be of a different type than we expect. Ensure that the primitive types match
                    IPrimitiveType convertedValue = BaseTypes.ConvertToPrimitive(value, myProperty.getPropertyDefinition().getBaseType());
                    // Passes forceChange false, so an update is queued only when the subscription
                    // rules detect a change.
                    setPropertyVTQ(name, new VTQ(convertedValue), false);
                }
                else
                {
                    throw new InvalidRequestException("Invalid Property: [" + name + "]", StatusCode.STATUS_NOT_FOUND);
                }
            }
        }

        /// <summary>
        /// Same path as setPropertyValue, but it accepts any object and leaves it to
        /// ConvertToPrimitive to turn that into the declared base type.
        /// </summary>
        public void setProperty(string name, object value)
        {
            if (value != null)
            {
                Property myProperty = getProperty(name);
                if (myProperty != null)
                {
                    //Values sent by the platform may be of a different type than we expect. Ensure that the primitive types match
                    IPrimitiveType convertedValue = BaseTypes.ConvertToPrimitive(value, myProperty.getPropertyDefinition().getBaseType());
                    setPropertyVTQ(name, new VTQ(convertedValue), false);
                }
                else
                {
                    throw new InvalidRequestException("Invalid Property: [" + name + "]", StatusCode.STATUS_NOT_FOUND);
                }
            }
        }

        /// <summary>
        /// Re-sends every property's current value through forceProperty, so each subscribed
        /// property gets a pending update even when unchanged. A failure on one property is logged,
        /// and the loop goes on with the rest.
        /// </summary>
        public void syncProperties()
        {
            foreach (Property myProperty in getProperties().Values)
            {
                try
                {
                    forceProperty(myProperty.getPropertyDefinition().getName(), myProperty.getValue());
                }
                catch (Exception ex)
                {
                    LOG.ErrorFormat("Unable To Sync Property [{0}] : {1}", myProperty.getPropertyDefinition().getName(), ex.Message);
                }
            }
        }

        /// <summary>
        /// Like setProperty, except forceChange is true. A subscribed property is queued even if
        /// the value equals the old one or lies within the threshold.
        /// </summary>
        public void forceProperty(string name, object value)
        {
            if (value != null)
            {
                Property myProperty = getProperty(name);
                if (myProperty != null)
                {
                    //Values sent by the platform may be of a different type than we expect. Ensure that the primitive types match
                    IPrimitiveType convertedValue = BaseTypes.ConvertToPrimitive(value, myProperty.getPropertyDefinition().getBaseType());
                    setPropertyVTQ(name, new VTQ(convertedValue), true);
                }
                else
                {
                    throw new InvalidRequestException("Invalid Property: [" + name + "]", StatusCode.STATUS_NOT_FOUND);
                }
            }
        }

        /// <summary>
        /// Events whose name has no subscription are dropped rather than queued. Events raised
        /// before loadEventSubscriptions has run are therefore lost.
        /// </summary>
        public void queueEvent(string name, DateTime time, ValueCollection values)
        {
            if (getEventSubscriptions().isSubscribed(name))
            {
                _pendingEvents.addEvent(new EventOccurrence(name, time, values));
            }
        }
        public void queueEvent(string name, string propertyName, DateTime time, ValueCollection values)
        {
            if (getEventSubscriptions().isSubscribed(name))
            {
                _pendingEvents.addEvent(new EventOccurrence(name, time, values));
            }
        }

        public void initialize()
        {
        }

        public virtual void shutdown()
        {
        }

        /// <summary>
        /// Builds the shape by reflecting over the runtime type, so a subclass's annotated members
        /// are included. It then fills the service-processor and property tables from that shape.
        /// Any failure is logged and swallowed, so the thing may be left partly initialized.
        /// </summary>
        public void initializeFromAnnotations()
        {
            try
            {
                // Replaces the current shape object, so it must run before any define call whose
                // definitions are meant to stay in the shape.
                ThingShapeDefinition thingShape = MetadataAnnotationParser.createInternalShape(this.GetType(), true);
                this.setThingShape(thingShape);

                //fill in any non-annotated information that is needed
                foreach (ServiceDefinition serviceDef in this.getThingShape().getServiceDefinitions().Values)
                {
                    // Each shape service gets a reflection processor. handleServiceRequest then
                    // calls the matching method directly instead of processServiceRequest.
                    ReflectionProcessor processor = new ReflectionProcessor(this.GetType(), serviceDef);
                    this._serviceProcessors.Add(serviceDef.getName(), processor);
                }

                // Each shape property gets a Property holder, so getProperty finds it and reads
                // and writes can reach it.
                foreach (PropertyDefinition propertyDef in this.getThingShape().getPropertyDefinitions().Values)
                {
                    this._properties.Add(propertyDef.getName(), new Property(propertyDef));
                }
            }
            catch (Exception ex)
            {
                LOG.Error("Unable to initialize thing from attributes", ex);
            }

        }

        public ThingShapeDefinition getMetadata()
        {
            return this._thingShape;
        }

        public ThingShapeDefinition getThingShape()
        {
            return this._thingShape;
        }

        public void setThingShape(ThingShapeDefinition thingShape)
        {
            this._thingShape = thingShape;
        }

        /// <summary>
        /// Adds the definition to the shape and creates the value holder in one step. The thing can
        /// accept writes for the property straight away.
        /// </summary>
        public void defineProperty(string name, string description, BaseTypes baseType, AspectCollection aspects)
        {
            PropertyDefinition myProperty = new PropertyDefinition(name, description, baseType);
            if (aspects != null)
            {
                myProperty.setAspects(aspects);
            }

            // Both collections are keyed by the same name, which keeps getProperty and the shape
            // aligned.
            getThingShape().getPropertyDefinitions().Add(name, myProperty);
            _properties.Add(name, new Property(myProperty));
        }

        /// <summary>
        /// Registers only the definition and no reflection processor. Calls to this service reach
        /// processServiceRequest, whose base version throws not-found unless a subclass overrides
        /// it.
        /// </summary>
        public void defineService(string name, string description, FieldDefinitionCollection parameterTypes, FieldDefinition resultType, AspectCollection aspects)
        {
            ServiceDefinition serv = new ServiceDefinition(name, description);
            serv.setParameters(parameterTypes);
            serv.setResultType(resultType);
            if (aspects != null)
            {
                serv.setAspects(aspects);
            }

            getThingShape().getServiceDefinitions().Add(name, serv);
        }
        public void defineEvent(string name, string description, string dataShape, AspectCollection aspects)
        {
            var myEvent = new EventDefinition(name, description);
            myEvent.setDataShapeName(dataShape);
            if (aspects != null)
            {
                myEvent.setAspects(aspects);
            }

            getThingShape().getEventDefinitions().Add(name, myEvent);
        }

        /// <summary>
        /// Keeps the shape entry and the Property holder in step, like the other defineProperty
        /// overload.
        /// </summary>
        public void defineProperty(PropertyDefinition propertyDefinition)
        {
            getThingShape().getPropertyDefinitions().Add(propertyDefinition.getName(), propertyDefinition);
            _properties.Add(propertyDefinition.getName(), new Property(propertyDefinition));
        }

        public void defineEvent(EventDefinition eventDefinition)
        {
            getThingShape().getEventDefinitions().Add(eventDefinition.getName(), eventDefinition);
        }

        public void defineService(ServiceDefinition serviceDefinition)
        {
            getThingShape().getServiceDefinitions().Add(serviceDefinition.getName(), serviceDefinition);
        }

        /// <summary>
        /// Stored only in this thing's own collection, where getDataShapeDefinition looks before it
        /// asks the client.
        /// </summary>
        public void defineDataShapeDefinition(string name, FieldDefinitionCollection fields)
        {
            DataShapeDefinition dsd = new DataShapeDefinition(fields);
            _dataShapeDefinitions.Add(name, dsd);
        }

        public void handleSynchronizeState()
        {
            synchronizeState();
        }

        /// <summary>
        /// Does nothing while unbound. Otherwise it rebuilds the subscriptions from the platform's
        /// GetPropertySubscriptions result, one row per subscription keyed by the row's edgeName.
        /// </summary>
        public void loadPropertySubscriptions()
        {
            if (_isBound)
            {
                //clear existing subscriptions
                _subscribedProperties = new PropertySubscriptionCollection();

                // Not wrapped in a try. If the call throws, the exception propagates and the
                // subscription collection stays empty, because it was already replaced above.
                InfoTable response = _client.invokeService(RelationshipTypes.QuararexEntityTypes.Things, this.getBindingName(), "GetPropertySubscriptions", new ValueCollection(), 60000);

                ValueCollection[] propertySubscriptions = response.getRows().ToArray();
                foreach (ValueCollection row in propertySubscriptions)
                {
                    string propertyName = row.getStringValue("edgeName");

                    try
                    {
                        // Each row is passed to PropertySubscription, which takes its change type
                        // and threshold from that row.
                        _subscribedProperties.addSubscription(propertyName, new PropertySubscription(row));
                    }
                    catch (ArgumentException ex)
                    {
                        // On a duplicate name the later row replaces the earlier one, so the last
                        // row for a property wins.
                        LOG.WarnFormat("Warning, property subscription already exists, overwriting previous definition. {0}", ex.Message);
                        _subscribedProperties.removeSubscription(propertyName);
                        _subscribedProperties.addSubscription(propertyName, new PropertySubscription(row));
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while unbound. Otherwise it rebuilds the set of subscribed event names from
        /// the platform's GetEventSubscriptions result.
        /// </summary>
        public void loadEventSubscriptions()
        {
            if (_isBound)
            {
                // Replaced before the call, so a failed or null response leaves no event
                // subscribed and queueEvent drops every event.
                _subscribedEvents = new EventSubscriptionCollection();
                try
                {
                    InfoTable response = _client.invokeService(RelationshipTypes.QuararexEntityTypes.Things, this.getBindingName(), "GetEventSubscriptions", new ValueCollection(), 60000);
                    if (response != null)
                    {
                        ValueCollection[] eventSubscriptions = response.getRows().ToArray();
                        foreach (ValueCollection row in eventSubscriptions)
                        {
                            string eventName = row.getStringValue("edgeName");
                            _subscribedEvents.addSubscription(eventName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LOG.WarnFormat("Unable to get event subscriptions. {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Handles a write property request
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="parameters"></param>
        public void handlePropertyWrite(string propertyName, ValueCollection parameters)
        {
            // Rejects writes while disabled, with a service-unavailable status, before any
            // property is looked up.
            if (!isEnabled())
            {
                throw new InvalidRequestException("Thing [" + getName() + "] is not enabled", StatusCode.STATUS_SERVICE_UNAVAILABLE);
            }
            // "*" writes every name in the parameters in turn. An unknown name throws at its turn,
            // after earlier names may already have been written.
            if (propertyName.Equals("*"))
            {
                foreach (string name in parameters.Keys)
                {
                    Property myProperty = getProperty(name);
                    if (myProperty == null)
                    {
                        throw new InvalidRequestException("Property [" + name + "] Does Not Exist On Thing [" + getName() + "]", StatusCode.STATUS_NOT_FOUND);
                    }
                    IPrimitiveType value = parameters.get(name);
                    if (value != null)
                    {
                        // The hook runs before the value is stored. An override that throws
                        // rejects the write and leaves the property unchanged.
                        processPropertyWrite(myProperty.getPropertyDefinition(), value);
                        setPropertyValue(name, value);
                    }
                }
            }
            else
            {
                Property myProperty = getProperty(propertyName);
                if (myProperty == null)
                {
                    throw new InvalidRequestException("Property [" + propertyName + "] Does Not Exist On Thing [" + getName() + "]", StatusCode.STATUS_NOT_FOUND);
                }
                IPrimitiveType value = parameters.get(propertyName);
                if (value != null)
                {
                    processPropertyWrite(myProperty.getPropertyDefinition(), value);
                    setPropertyValue(propertyName, value);
                }
            }
        }

        /// <summary>
        /// Handles a read property request
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public virtual InfoTable handlePropertyRead(string propertyName)
        {
            // Reads are refused while disabled, matching the write and service paths.
            if (!isEnabled())
            {
                throw new InvalidRequestException("Thing [" + getName() + "] is not enabled", StatusCode.STATUS_SERVICE_UNAVAILABLE);
            }

            InfoTable response = new InfoTable();
            ValueCollection values = new ValueCollection();

            // "*" returns a single row with one column per property, each column defined by that
            // property's definition.
            if (propertyName.Equals("*"))
            {
                foreach (Property myProperty in getProperties().Values)
                {
                    // The hook runs before the value is taken, so any change it makes to the
                    // property is what the response returns.
                    processPropertyRead(myProperty.getPropertyDefinition());
                    response.addField(myProperty.getPropertyDefinition());
                    values.Add(myProperty.getPropertyDefinition().getName(), myProperty.getValue());
                }
            }
            else
            {
                Property myProperty = getProperty(propertyName);
                if (myProperty == null)
                {
                    throw new InvalidRequestException("Property [" + propertyName + "] Does Not Exist On Thing [" + getName() + "]", StatusCode.STATUS_NOT_FOUND);
                }
                processPropertyRead(myProperty.getPropertyDefinition());
                response.addField(myProperty.getPropertyDefinition());
                values.Add(myProperty.getPropertyDefinition().getName(), myProperty.getValue());
            }
            // A single named property yields one field and one row, the same layout as "*".
            response.addRow(values);
            return response;
        }

        /// <summary>
        /// Resolves a call in order: the thing must be enabled, the service must be in the shape,
        /// then a registered reflection processor is used if present. Otherwise
        /// processServiceRequest handles it.
        /// </summary>
        public virtual InfoTable handleServiceRequest(string serviceName, ValueCollection parameters)
        {
            if (!isEnabled())
            {
                throw new InvalidRequestException("Thing [" + getName() + "] is not enabled", StatusCode.STATUS_SERVICE_UNAVAILABLE);
            }

            // verify the request against the shape definition
            ServiceDefinition serviceDefinition = getThingShape().getServiceDefinition(serviceName);
            // A service with a reflection processor but no shape entry is still rejected as not
            // found, because the shape is checked first.
            if (serviceDefinition != null)
            {
                // verify request against service processor table and invoke the reflection processor, 
                // otherwise fall to the generic service handler for VirtualThing objects
                ReflectionProcessor thingServiceProcessor = this.getServiceProcessor(serviceName);
                if (thingServiceProcessor != null)
                {
                    return thingServiceProcessor.processService(this, parameters);
                }
                else
                {
                    return processServiceRequest(serviceDefinition, parameters);
                }
            }
            else
            {
                throw new InvalidRequestException("Service [" + serviceName + "] Does Not Exist On Thing [" + getName() + "]", StatusCode.STATUS_NOT_FOUND);
            }
        }

        public ServiceProcessorCollection getServiceProcessors()
        {
            return _serviceProcessors;
        }

        /// <summary>
        /// Returns null for an unregistered name, which sends handleServiceRequest to
        /// processServiceRequest.
        /// </summary>
        public ReflectionProcessor getServiceProcessor(string serviceName)
        {
            ReflectionProcessor processor = null;
            if (_serviceProcessors != null && _serviceProcessors.ContainsKey(serviceName))
            {
                processor = _serviceProcessors[serviceName];
            }
            return processor;
        }

        /// <summary>
        /// Processes a generic service thing service request. This is only used if
        /// ReflectionProcessor objects have not been defined for Service.
        /// </summary>
        /// <param name="serviceDefinition">Service Definition of service being invoked</param>
        /// <param name="parameters">Service request parameters</param>
        /// <returns>Results of the service call</returns>
        public virtual InfoTable processServiceRequest(ServiceDefinition serviceDefinition, ValueCollection parameters)
        {
            throw new InvalidRequestException("Service Handler For [" + serviceDefinition.getName() + "] Does Not Exist On Thing [" + getName() + "]", StatusCode.STATUS_NOT_FOUND);
        }

        /// <summary>
        /// Processes a write property request
        /// </summary>
        /// <param name="propertyDefinition"></param>
        /// <param name="value"></param>
        public virtual void processPropertyWrite(PropertyDefinition propertyDefinition, IPrimitiveType value)
        {
        }

        /// <summary>
        /// Processes a read property request
        /// </summary>
        /// <param name="propertyDefinition"></param>
        public virtual void processPropertyRead(PropertyDefinition propertyDefinition)
        {
        }

        /// <summary>
        /// Sends all pending property updates in one UpdateSubscribedPropertyValues call with a
        /// "values" infotable parameter. With nothing pending it makes no call at all.
        /// </summary>
        public void updateSubscribedProperties(int timeout)
        {
            if (getPendingPropertyUpdates().Count > 0)
            {
                ValueCollection values = new ValueCollection();

                // Draining first means updates recorded while the call is in flight go to a fresh
                // pending set and are not sent twice.
                PendingPropertyUpdatesByProperty toPush = getPendingPropertyUpdates().drainPendingPropertyUpdates();

                try
                {
                    values.Add("values", new InfoTablePrimitive(toPush.toInfoTable()));

                    var j = values.toJSON().ToString(Formatting.None);
                    LOG.DebugFormat("PUSHING PROPERTIES = {0}", j);

                    // Sent under the binding name, so a thing with an identifier is addressed as
                    // "*" plus that identifier.
                    getClient().invokeService(RelationshipTypes.QuararexEntityTypes.Things, getBindingName(), "UpdateSubscribedPropertyValues", values, timeout);
                }
                catch (Exception ex)
                {
                    LOG.ErrorFormat("Error unable to invoke UpdateSubscribedPropertyValues For ThingName: {0} {1}", getName(), ex.Message);
                    // didn't push, so go ahead and add back
                    // merge these values with what may have been queued while we were trying to push
                    // any conflicting entries will not be updated as the "current pending value" is newer
                    getPendingPropertyUpdates().replacePropertyUpdates(toPush);

                    // Rethrown after the restore, so the caller sees the failure while the updates
                    // stay pending for the next attempt.
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends every pending event in one ProcessRemoteEvents call with a "values" infotable
        /// parameter. It skips the call when nothing is queued.
        /// </summary>
        public void updateSubscribedEvents(int timeout)
        {
            if (getPendingEvents().Count > 0)
            {
                ValueCollection values = new ValueCollection();

                // Draining detaches the batch, so events queued during the call are kept apart
                // from it.
                PendingEvents toPush = getPendingEvents().drainPendingEvents();

                try
                {
                    values.Add("values", new InfoTablePrimitive(toPush.toInfoTable()));
                    getClient().invokeService(RelationshipTypes.QuararexEntityTypes.Things, getBindingName(), "ProcessRemoteEvents", values, timeout);
                }
                catch (Exception ex)
                {
                    LOG.ErrorFormat("Error unable To Update Subscribed Events For ThingName: {0} {1} ", getName(), ex.Message);
                    // return the events to the queue in an atomic fashion
                    getPendingEvents().replaceEvents(toPush);
                    // The failure reaches the caller only after the batch has been returned to the
                    // queue.
                    throw;
                }
            }
        }

        public static VirtualThing fromJSON(JObject jsonObject)
        {
            VirtualThing result = new VirtualThing();
            return result;
        }

        public JObject toJSON()
        {
            return JSONUtilities.createJSON();
        }

        /// <summary>
        /// Returns the DataShapes collection for this thing
        /// </summary>
        /// <returns></returns>
        public DataShapeDefinitionCollection getDataShapeDefinitions()
        {
            return _dataShapeDefinitions;
        }

        /// <summary>
        /// Returns the requested DataShapeDefinition. This will first search the local thing then the entity cache
        /// for a matching definition.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public DataShapeDefinition getDataShapeDefinition(string name)
        {
            // A missing local entry is treated as null here and triggers the lookup through the
            // client.
            DataShapeDefinition dataShape = getDataShapeDefinitions()[name];
            if (dataShape == null)
            {
                // Not defined locally, so check if this object has a runtime reference
                dataShape = getClient().getDataShapeDefinition(name);
            }
            return dataShape;
        }

        public InfoTable createJSONMetadata()
        {
            return MetadataUtilities.createJSONMetadata(this, this);
        }

        private static readonly ILog LOG = LogManager.GetLogger(typeof(VirtualThing));
    }
}
