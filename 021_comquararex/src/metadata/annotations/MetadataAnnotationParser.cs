using System;
using System.Collections.Generic;

using com.quararex.metadata;
using com.quararex.metadata.collections;
using com.quararex.types;
using com.quararex.types.collections;
using System.Reflection;

using log4net;
using com.quararex.common.utils;

namespace com.quararex.metadata.annotations
{
	/// <summary>
	/// Builds thing-shape metadata by reflecting over the Quararex attributes declared on a type
	/// and on its methods.
	/// </summary>
	public class MetadataAnnotationParser
	{
		private static ILog LOG = LogManager.GetLogger(typeof(MetadataAnnotationParser));

		/// <summary>
		/// Collects service names from the public methods of t. Only the first attribute on each
		/// method counts.
		/// </summary>
		public static HashSet<String> getServiceNames(Type t)
		{
			HashSet<String> serviceNames = new HashSet<String>();

			// Any reflection failure is swallowed, so the caller may get a partial or empty set.
			try
			{
				foreach (MethodInfo method in t.GetMethods())
				{
					QuararexServiceDefinitionAttribute[] serviceDefs = (QuararexServiceDefinitionAttribute[])method.GetCustomAttributes(typeof(QuararexServiceDefinitionAttribute), false);

					if (serviceDefs.Length > 0)
					{
						serviceNames.Add(serviceDefs[0].name);
					}
				}

			}
			catch (Exception)
			{ }

			return serviceNames;

		}


		/// <summary>
		/// Builds a shape from class-level event and property attributes and from method-level
		/// service attributes. includeSuperClasses is passed as the inherit flag for the
		/// class-level attributes only.
		/// </summary>
		public static ThingShapeDefinition createInternalShape(Type entityType, Boolean includeSuperClasses)
		{
			ThingShapeDefinition sd = new ThingShapeDefinition();

			// Fetch the custom attributes

			Type cls = (Type)entityType;

			QuararexEventDefinitionAttribute[] eventDefs = (QuararexEventDefinitionAttribute[])cls.GetCustomAttributes(typeof(QuararexEventDefinitionAttribute), includeSuperClasses);
			if (eventDefs.Length > 0)
			{
				foreach(QuararexEventDefinitionAttribute eventDef in eventDefs) 
				{
					// A failing event is logged and skipped; the remaining events are still added.
					try
					{
						EventDefinition thingEvent = new EventDefinition();
						thingEvent.setName(eventDef.name);
						thingEvent.setDescription(eventDef.description);
						thingEvent.setCategory(eventDef.category);
						thingEvent.setDataShapeName(eventDef.dataShape);
						thingEvent.setInvocable(eventDef.isInvocable);
						thingEvent.setPropertyEvent(eventDef.isPropertyEvent);
						thingEvent.setLocalOnly(eventDef.isLocalOnly);

						sd.getEventDefinitions().Add(thingEvent.getName(), thingEvent);
					}
					catch (Exception e)
					{
						LOG.Error("Unable to add Event Definition: " + eventDef.name, e);
					}
				}
			}

			QuararexPropertyDefinitionAttribute[] propertyDefs = (QuararexPropertyDefinitionAttribute[])cls.GetCustomAttributes(typeof(QuararexPropertyDefinitionAttribute), includeSuperClasses);
			if (propertyDefs.Length > 0)
			{
				foreach (QuararexPropertyDefinitionAttribute propertyDef in propertyDefs)
				{
					try
					{
						PropertyDefinition property = new PropertyDefinition();
						property.setName(propertyDef.name);
						property.setDescription(propertyDef.description);
						// BaseTypes.valueOf parses the attribute's string, so an unknown type name
						// throws. The property is then logged and skipped.
						property.setBaseType(BaseTypes.valueOf(propertyDef.baseType));
						property.setCategory(propertyDef.category);
						property.setLocalOnly(propertyDef.isLocalOnly);

						// Aspects are parsed against the base type, so the base type must be set
						// before this line.
						property.setAspects(AspectCollection.fromArray(propertyDef.aspects, property.getBaseType()));

						sd.getPropertyDefinitions().Add(property.getName(), property);
					}
					catch (Exception e)
					{
						LOG.Error("Unable to add Property Definition: " + propertyDef.name, e);
					}
				}
			}

			// GetMethods returns public methods only, so attributes on non-public methods are
			// never seen.
			foreach (MethodInfo method in cls.GetMethods())
			{
				// Grab any custom attributes
				QuararexServiceDefinitionAttribute[] serviceDefs = (QuararexServiceDefinitionAttribute[])method.GetCustomAttributes(typeof(QuararexServiceDefinitionAttribute), false);

				// Make sure at least one service is defined
				if (serviceDefs.Length > 0)
				{
					try
					{
						// Store the attribute (there can only be 1 attribute per method, make sure we handle only 1)
						ServiceDefinition service = new ServiceDefinition();
						service.setName(serviceDefs[0].name);
						service.setDescription(serviceDefs[0].description);
						service.setCategory(serviceDefs[0].category);
						service.setOpen(serviceDefs[0].isOpen);
						service.setPrivate(serviceDefs[0].isPrivate);
						service.setLocalOnly(serviceDefs[0].isLocalOnly);


						ParameterInfo[] methodParameters = method.GetParameters();
						// Counts only parameters that carry the attribute. For example, with (a
						// attributed, b not, c attributed), a gets 0 and c gets 1.
						int parameterOridinal = 0;
						for (int i = 0; i < methodParameters.Length; i++)
						{
							QuararexServiceParameterAttribute[] serviceParams = (QuararexServiceParameterAttribute[])methodParameters[i].GetCustomAttributes(typeof(QuararexServiceParameterAttribute), false);
							// Make sure at least one parameter attribute is defined
							if (serviceParams.Length > 0)
							{
								try
								{
									FieldDefinition parameter = new FieldDefinition();
									parameter.setName(serviceParams[0].name);
									parameter.setDescription(serviceParams[0].description);
									parameter.setBaseType(BaseTypes.valueOf(serviceParams[0].baseType));

									AspectCollection pAspects = AspectCollection.fromArray(serviceParams[0].aspects, parameter.getBaseType());
									parameter.setAspects(pAspects);

									parameter.setOrdinal(parameterOridinal);

									service.getParameters().Add(parameter.getName(), parameter);

									parameterOridinal++;
								}
								catch (Exception e)
								{
									LOG.Error("Unable to add Service Parameter: " + serviceParams[0].name, e);
									// Rethrowing sends the error to the outer catch, so the whole
									// service is left out rather than added without this
									// parameter.
									throw e;
								}
							}
						}

						// The result attribute is optional. Without it, no result type is set on
						// the service.
						QuararexServiceResultAttribute[] outputAttributes = (QuararexServiceResultAttribute[])method.ReturnParameter.GetCustomAttributes(typeof(QuararexServiceResultAttribute), false);
						if (outputAttributes.Length > 0)
						{
							try
							{
								FieldDefinition result = new FieldDefinition();
								result.setName(outputAttributes[0].name);
								result.setDescription(outputAttributes[0].description);
								result.setBaseType(BaseTypes.valueOf(outputAttributes[0].baseType));

								AspectCollection rAspect = AspectCollection.fromArray(outputAttributes[0].aspects, result.getBaseType());
								result.setAspects(rAspect);

								service.setResultType(result);
							}
							catch (Exception e)
							{
								LOG.Error("Unable to add Service Result Definition: " + outputAttributes[0].name, e);
								// As with parameters, a bad result definition drops the whole
								// service after being logged twice.
								throw e;
							}

						}


						// Services are added only after all parameters and the result have parsed
						// without error.
						sd.getServiceDefinitions().Add(service.getName(), service);
					}
					catch (Exception e)
					{
						LOG.Error("Unable to add Service Definition: " + serviceDefs[0].name, e);
					}
				}


			}

			return sd;
		}

	}









	/// <summary>
	/// AllowMultiple lets one class declare several configuration tables.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class QuararexConfigurationTableDefinitionAttribute : Attribute
	{
		private int _ordinal;
		private bool _isShared;

		private string _name = "";

		private string _description = "";

		// Default the category to ""
		private string _category = "";

		// Default the multi-row value to true
		private bool _isMultiRow = true;

		private string _dataShape = "";

		/**
		* Default constructor for the Configuration Table Definition Attribute
		*/
		public QuararexConfigurationTableDefinitionAttribute()
		{
			// Nothing to see here
		}

		/// <summary>
		/// Name of configuration table. Should not include spaces.
		/// </summary>
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Description of configuration table.
		/// </summary>
		public string description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Category of configuration table.
		/// </summary>
		public string category
		{
			get { return _category; }
			set { _category = value; }
		}

		/// <summary>
		/// Single or Multi-Row flag for the table.
		/// </summary>
		public bool isMultiRow
		{
			get { return _isMultiRow; }
			set { _isMultiRow = value; }
		}

		/// <summary>
		/// Ordinal value of the config table. Used for sorting configurations (lower first).
		/// </summary>
		public int ordinal
		{
			get { return _ordinal; }
			set { _ordinal = value; }
		}

		/// <summary>
		/// Datashape for this configuration table.
		/// </summary>
		public string dataShape
		{
			get { return _dataShape; }
			set { _dataShape = value; }
		}

		/// <summary>
		/// Is the configuration table shared with other configuration Dependencies from the same extension.
		/// </summary>
		public bool isShared
		{
			get { return _isShared; }
			set { _isShared = value; }
		}
	}

	/// <summary>
	/// AllowMultiple lets one class declare several events; the parser adds each of them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class QuararexEventDefinitionAttribute : Attribute
	{
		private bool _isPropertyEvent;
		private bool _isLocalOnly;
		private string _name = "";
		private string _description = "";
		private string _category = "";
		private string _dataShape = "";
		/// <summary>
		/// Events are invocable unless the flag is set to false.
		/// </summary>
		private bool _isInvocable = true;
		private string[] _aspects = new string[0];

		public QuararexEventDefinitionAttribute()
		{
			// Nothing to see here
		}

		/// <summary>
		/// Name of the event.
		/// </summary>
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Description of the event.
		/// </summary>
		public string description
		{
			get { return _description; }
			set { _description = value; }
		}


		/// <summary>
		/// Category of the event.
		/// </summary>
		public string category
		{
			get { return _category; }
			set { _category = value; }
		}

		/// <summary>
		/// DataShape name
		/// </summary>
		public string dataShape
		{
			get { return _dataShape; }
			set { _dataShape = value; }
		}

		/// <summary>
		/// If the event can be invoked by a service.
		/// </summary>
		public bool isInvocable
		{
			get { return _isInvocable; }
			set { _isInvocable = value; }
		}

		/// <summary>
		/// If this event is to be invoked when a property has a change in value.
		/// </summary>
		public bool isPropertyEvent
		{
			get { return _isPropertyEvent; }
			set { _isPropertyEvent = value; }
		}

		/// <summary>
		/// If this event can only be invoked locally by its owning entity.
		/// </summary>
		public bool isLocalOnly
		{
			get { return _isLocalOnly; }
			set { _isLocalOnly = value; }
		}

		public string[] aspects
		{
			get { return _aspects; }
			set { _aspects = value; }
		}



	}

	/// <summary>
	/// AllowMultiple lets one class declare several properties. The base type defaults to STRING.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class QuararexPropertyDefinitionAttribute : Attribute
	{
		private bool _isLocalOnly;
		private string _name = "";
		private string _description = "";
		private string _category = "";
		private string _baseType = BaseTypes.STRING.name();
		private string[] _aspects = new string[0];


		public QuararexPropertyDefinitionAttribute()
		{
			// Nothing to see here
		}

		/// <summary>
		/// Name of the property.
		/// </summary>
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Description of the property.
		/// </summary>
		public string description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Category of the property.
		/// </summary>
		public string category
		{
			get { return _category; }
			set { _category = value; }
		}

		/// <summary>
		/// Base type of the property.
		/// </summary>
		public string baseType
		{
			get { return _baseType; }
			set { _baseType = value; }
		}

		/// <summary>
		/// Is the property Local Only and not persisted or logged.
		/// </summary>
		public bool isLocalOnly
		{
			get { return _isLocalOnly; }
			set { _isLocalOnly = value; }
		}

		public string[] aspects
		{
			get { return _aspects; }
			set { _aspects = value; }
		}
	}

	/// <summary>
	/// At most one per method, so the parser reads only index 0.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class QuararexServiceDefinitionAttribute : Attribute
	{
		private bool _isPrivate = false;
		private bool _isOpen = false;
		private bool _isLocalOnly = false;
		private string _name = "";
		private string _description = "";
		private string _category = "";
		private string[] _aspects = new string[0];

		/// <summary>
		/// Default constructor for the Service Definition Attribute
		/// </summary>
		public QuararexServiceDefinitionAttribute()
		{
			// Nothing to see here
		}

		/// <summary>
		/// The name of the service.
		/// </summary>
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// The description of the service.
		/// </summary>
		public string description
		{
			get { return _description; }
			set { _description = value; }
		}


		/// <summary>
		/// The category of the service.
		/// </summary>
		public string category
		{
			get { return _category; }
			set { _category = value; }
		}

		/// <summary>
		/// Does the service run in an protected Security Context.
		/// </summary>
		public bool isPrivate
		{
			get { return _isPrivate; }
			set { _isPrivate = value; }
		}

		/// <summary>
		/// Is the service Open. Meaning other services can be invoked from it's process, without a specific relationship
		/// between as long as the other services do NOT disallow being invoked from within an open service call,
		/// any service may be called..
		/// </summary>
		public bool isOpen
		{
			get { return _isOpen; }
			set { _isOpen = value; }
		}

		/// <summary>
		/// Can this service only be invoked locally by it's owning class, fro within it's process.
		/// </summary>
		public bool isLocalOnly
		{
			get { return _isLocalOnly; }
			set { _isLocalOnly = value; }
		}

		public string[] aspects
		{
			get { return _aspects; }
			set { _aspects = value; }
		}
	}

	/// <summary>
	/// Parameters without this attribute are skipped and take no ordinal.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
	public class QuararexServiceParameterAttribute : Attribute
	{
		private string _name = "";
		private string _description = "";
		private string _baseType = BaseTypes.STRING.name();
		private string[] _aspects = new string[0];

		/// <summary>
		/// Name of the parameter.
		/// </summary>
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Description of the parameter.
		/// </summary>
		public string description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Base type of the parameter.
		/// </summary>
		public string baseType
		{
			get { return _baseType; }
			set { _baseType = value; }
		}

		public string[] aspects
		{
			get { return _aspects; }
			set { _aspects = value; }
		}
	}

	[AttributeUsage(AttributeTargets.ReturnValue, AllowMultiple = false)]
	public class QuararexServiceResultAttribute : Attribute
	{
		private string _name = "";
		private string _description = "";
		/// <summary>
		/// Defaults to NOTHING, so a result attribute with no baseType declares no value type.
		/// </summary>
		private string _baseType = BaseTypes.NOTHING.name();
		private string[] _aspects = new string[0];

		/// <summary>
		/// Name of the result.
		/// </summary>
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Description of the result.
		/// </summary>
		public string description
		{
			get { return _description; }
			set { _description = value; }
		}

		/// <summary>
		/// Base type of the result.
		/// </summary>
		public string baseType
		{
			get { return _baseType; }
			set { _baseType = value; }
		}

		public string[] aspects
		{
			get { return _aspects; }
			set { _aspects = value; }
		}
	}
}
