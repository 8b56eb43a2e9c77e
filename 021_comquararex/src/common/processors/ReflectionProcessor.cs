using System;
using System.Collections.Generic;
using System.Reflection;

using com.quararex.common.utils;
using com.quararex.metadata;
using com.quararex.metadata.annotations;
using com.quararex.types;
using com.quararex.types.primitives;
using com.quararex.types.collections;

namespace com.quararex.common.processors
{
    /// <summary>
    /// Reflection Processor handles the binding of a service to a method and 
    /// translating parameters from a ValueCollection to a set of Objects that
    /// can be passed to the service and returning results back in the form of
    /// and InfoTable.
    /// </summary>
    public class ReflectionProcessor
    {
        private log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(ReflectionProcessor));
        /// <summary>
        /// Map of base types for parameter input (service parameter name, service parameter type)
        /// </summary>
        protected Dictionary<string, BaseTypes> _baseTypes = new Dictionary<string, BaseTypes>();
        /// <summary>
        /// Map of default values for input parameters (service parameter name, service parameter object)
        /// </summary>
        protected Dictionary<string, object> _defaultValues = new Dictionary<string, object>();

        /// <summary>
        /// type of the object to invoke service on
        /// </summary>
        protected Type _classType;
        /// <summary>
        /// Parameters of the reflection method
        /// </summary>
        protected ParameterInfo[] _parameterTypes;
        /// <summary>
        /// Base type for result of execution of service
        /// </summary>
        protected BaseTypes _resultType = BaseTypes.NOTHING;
        protected string _resultName = "";
        /// <summary>
        /// reference back to service method
        /// </summary>
        protected MethodInfo _method;

        /// <summary>
        /// Create a Reflection Method Processor that binds a service and an object together
        /// using a method provided by the object
        /// </summary>
        /// <param name="classType">reflection class</param>
        /// <param name="serviceDefinition">service being bound</param>
        public ReflectionProcessor(Type classType, ServiceDefinition serviceDefinition)
        {
            _classType = classType;
            // GetMethod by name alone throws AmbiguousMatchException when the class has overloads
            // of the service name.
            MethodInfo method = _classType.GetMethod(serviceDefinition.getName());
            if (method != null)
            {
                _method = method;
                _parameterTypes = _method.GetParameters();

                foreach (var p in _parameterTypes)
                {
                    // Parameters without the service-parameter attribute get no base type or
                    // default entry, so processService later throws KeyNotFoundException for them,
                    // which its catch turns into a default value.
                    QuararexServiceParameterAttribute[] attrs = (QuararexServiceParameterAttribute[])p.GetCustomAttributes(typeof(QuararexServiceParameterAttribute), false);
                    if (attrs.Length > 0)
                    {
                        // Dictionary.Add throws if two parameters share a name, which C# prevents
                        // within one method.
                        _baseTypes.Add(p.Name, BaseTypes.valueOf(attrs[0].baseType));

                        FieldDefinition fieldDefinition = serviceDefinition.getParameters().getFieldDefinition(attrs[0].name);
                        if (fieldDefinition != null)
                        {
                            if (fieldDefinition.getDefaultValue() != null)
                            {
                                // The default is cloned so invocations cannot mutate the shared
                                // definition's value.
                                _defaultValues.Add(p.Name, fieldDefinition.getDefaultValue().Clone());
                            }
                            else
                            {
                                _defaultValues.Add(p.Name, null);
                            }
                        }
                        else
                        {
                            _defaultValues.Add(p.Name, null);
                        }
                    }
                }

                FieldDefinition result = serviceDefinition.getResultType();
                if (result != null)
                {
                    _resultType = result.getBaseType();
                    _resultName = result.getName();
                }
                else
                {
                    _resultType = BaseTypes.NOTHING;
                    // This name is only used when a result type is set, which never happens on
                    // this branch.
                    _resultName = "???";
                }
            }
            else
            {
                throw new Exception("Unable to bind service [" + serviceDefinition.getName() + "] to method on class [" + classType.Name + "]");
            }
        }

        /// <summary>
        /// Invoke a service using a given set of parameters to a provided service provider and return the result of service.  
        /// Will result in the method located on the service provider being invoked with the parameter values.
        /// 
        /// The method invoked is determined by the method given during construction of the reflection processor.
        /// </summary>
        /// <param name="serviceProvider">object to invoke service on</param>
        /// <param name="parameters">parameter values for service</param>
        /// <returns>result of service invocation in InfoTable</returns>
        public InfoTable processService(object serviceProvider, ValueCollection parameters)
        {
            // With null parameters every argument stays null, so value-type parameters make Invoke
            // throw.
            object[] objParams = new object[_parameterTypes.Length];

            if (parameters != null)
            {
                for (int p = 0; p < _parameterTypes.Length; p++)
                {
                    objParams[p] = null;

                    string parameterName = _parameterTypes[p].Name;
                    QuararexServiceParameterAttribute[] attrs = (QuararexServiceParameterAttribute[])_parameterTypes[p].GetCustomAttributes(typeof(QuararexServiceParameterAttribute), false);
                    object o = parameters.getValue(attrs.Length > 0 ? attrs[0].name : parameterName);
                    Type javaType = _parameterTypes[p].ParameterType;

                    try
                    {
                        /* if no value to set use the default value defined in the service definition */
                        if (o != null)
                        {
                            IPrimitiveType pt = BaseTypes.ConvertToPrimitive(o, _baseTypes[parameterName]);
                            // Values go through the declared base type first, then
                            // Convert.ChangeType to the CLR parameter type; a type that is not
                            // IConvertible throws and falls to the catch.
                            objParams[p] = Convert.ChangeType(pt.getValue(), javaType);
                        }
                        else
                        {
                            o = _defaultValues[parameterName];
                            // A null default converts to null, which Convert.ChangeType rejects
                            // for value types, landing in the catch below.
                            objParams[p] = Convert.ChangeType(o, javaType);
                        }
                    }
                    catch (Exception e)
                    {
                        // Value types get their zero value; reference types are left null.
                        if (javaType.IsValueType == true)
                        {
                            objParams[p] = Activator.CreateInstance(javaType);
                        }

                        // {0} appears twice on purpose: the name is printed in both places.
                        LOG.WarnFormat("Unable to set value for parameter: [{0}]. {0} has been set to a default value of: {1}, ERROR: [{2}]", parameterName, objParams[p], e.Message);
                    }
                }
            }

            object obj = null;
            try
            {
                obj = _method.Invoke(serviceProvider, objParams);
            }
            catch (Exception x)
            {
                /* want the inner exception not the invocation exception */
                if (x.InnerException != null)
                {
                    // Rethrowing the inner exception resets its stack trace to this line.
                    throw x.InnerException;
                }
                else
                {
                    throw x;
                }
            }

            if (obj == null)
            {
                return new InfoTable();
            }

            // A method returning an InfoTable is passed through unchanged regardless of the
            // declared result type.
            if (obj is InfoTable)
            {
                return (InfoTable)obj;
            }
            else if (_resultType != BaseTypes.NOTHING)
            {
                // Other results are wrapped in a single-value table named after the declared
                // result field.
                IPrimitiveType pt = BaseTypes.ConvertToPrimitive(obj, _resultType);
                return InfoTableUtilities.createInfoTableFromPrimitive(_resultName, pt);
            }
            else
            {
                return new InfoTable();
            }
        }
    }
}
