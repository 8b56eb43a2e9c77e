/*
 * Invokes reflected .NET members of one mapped type on behalf of script calls. A MemberCaller
 * holds tables of static and instance methods and, optionally, a constructor and the name of a
 * custom equals. Both Call overloads look up the member and hand it to PerformCall. PerformCall
 * decodes the encoded arguments, replaces object ids with live objects through the resolver,
 * inserts raw input and output buffers, invokes by reflection, and encodes the result, turning
 * returned objects back into ids. The resolver is the session's id table, so objects created or
 * returned by one call can be referenced by id in later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using calnera.scripting.ipc.protocolhelper.contracts;

using TeltaTec.Scripting;

namespace calnera.scripting.ipc.start.callvision4d.fromreflection
{
    internal class MemberCaller : IInstanceMemberCaller, IStaticMemberCaller
    {
        public readonly Type Type;
        public string QualifiedPythonTypeName { get; }
        public string OptionalPythonBaseTypeName { get; }
        public ConstructorInfo CanBeConstructedWith { get; private set; }
        public string NameOfConstructorFunction { get; private set; } = string.Empty;
        public bool HasCustomEquals { get; private set; }
        public string NameOfEqualsFunction { get; private set; } = string.Empty;
        /// <summary>
        /// Keyed by the name the script uses; the constructor is kept apart from this table and is
        /// checked before it in the static Call.
        /// </summary>
        public Dictionary<string, MethodInfo> StaticMember { get; } = new Dictionary<string, MethodInfo>();
        /// <summary>
        /// Holds instance methods, including extension-style static methods whose first parameter
        /// receives the instance.
        /// </summary>
        public Dictionary<string, MethodInfo> Member { get; } = new Dictionary<string, MethodInfo>();

        public MemberCaller(Type type, string qualifiedPythonTypeName, string optionalPythonBaseTypeName)
        {
            this.Type = type;
            this.QualifiedPythonTypeName = qualifiedPythonTypeName;
            this.OptionalPythonBaseTypeName = optionalPythonBaseTypeName;
        }


        public void RegisterConstructorFunction(ConstructorInfo publicDefaultConstructor, string nameOfConstructorFunction)
        {
            // The constructor name must not collide with a static member, because the static Call
            // checks the constructor name first and would hide that member.
            if(StaticMember.ContainsKey(nameOfConstructorFunction))
            {
                throw new ArgumentException("default name for constructor function is not already in use");
            }

            this.CanBeConstructedWith = publicDefaultConstructor ?? throw new ArgumentNullException();
            this.NameOfConstructorFunction = nameOfConstructorFunction;
        }

        public void RegisterCustomEquals(string nameOfEqualsFunction)
        {
            // The equals name must already be an instance member, because the instance Call finds
            // it in Member before the equals flag applies; only one equals can be registered.
            if(!Member.ContainsKey(nameOfEqualsFunction))
            {
                throw new ArgumentException("the equals method '" + nameOfEqualsFunction + "' was not found");
            }

            if(HasCustomEquals)
            {
                throw new InvalidOperationException("There is already an equals registered");
            }

            this.HasCustomEquals = true;
            this.NameOfEqualsFunction = nameOfEqualsFunction ?? throw new ArgumentNullException();

        }




        /// <summary>
        /// Static entry point: it returns false only when neither the constructor nor a static
        /// member matches, and every other problem surfaces as an exception from PerformCall.
        /// </summary>
        public bool Call(IScriptingInstanceResolver resolver, string memberName, IValueEncoder encoder, ArraySegment<byte>? encodedParameters, ArraySegment<byte>? unencodedRawData, out byte[] encodedReturnValue, out byte[] additionalRawResultData)
        {
            encodedReturnValue = null;
            additionalRawResultData = null;

            // static members might be the constructor
            MethodBase method;

            if(memberName == NameOfConstructorFunction)
            {
                method = this.CanBeConstructedWith;
            }
            else if(StaticMember.TryGetValue(memberName, out MethodInfo method__))
            {
                method = method__;
            }
            else
            {
                return false;
            }

            // Static calls pass a null instance and never use the extension or equals handling.
            PerformCall(resolver, 
                encoder, 
                null, 
                method, 
                false, 
                false,
                encodedParameters, 
                unencodedRawData,
                out encodedReturnValue, 
                out additionalRawResultData);

            return true;
        }

        /// <summary>
        /// Instance entry point: the id is resolved first, so an unknown id returns
        /// InstanceNotFound even when the member name is also unknown.
        /// </summary>
        public EInstanceCallResult Call(IScriptingInstanceResolver resolver, uint instanceId, string memberName, IValueEncoder encoder, ArraySegment<byte>? encodedParameters, ArraySegment<byte>? unencodedRawData, out byte[] encodedReturnValue, out byte[] additionalRawResultData)
        {
            encodedReturnValue = null;
            additionalRawResultData = null;

            if(!resolver.GetObjectForId(instanceId, out object instance))
            {
                return EInstanceCallResult.InstanceNotFound;
            }

            // Checks for an exact match first; IsAssignableFrom then admits subclasses and
            // implementations of this.Type, so an object of a class derived from Type passes.
            bool instanceTypeOk = this.Type == instance.GetType();
            instanceTypeOk = instanceTypeOk || this.Type.IsAssignableFrom(instance.GetType()); // methods can be called from derived interfaces/classes
            if(!instanceTypeOk)
            {
                // A wrong type throws instead of returning a result code.
                throw new ArgumentException($"instance {instanceId} is type {instance.GetType()} instead of {this.Type}");
            }

            if(!Member.TryGetValue(memberName, out MethodInfo methodInfo))
            {
                return EInstanceCallResult.MemberNotFound;
            }

            // The equals flag makes PerformCall decode every argument as an id, because the type
            // of the other object is not known in advance.
            bool isACallToObjectEquals = memberName == NameOfEqualsFunction;
            // True when the method is declared on a type that this.Type does not derive from,
            // meaning a static helper whose first parameter receives the instance.
            bool isExtensionInstanceCall = PythonTypeInfo.IsExtensionCall(this.Type, methodInfo);
            PerformCall(resolver, 
                encoder, 
                instance, 
                methodInfo, 
                isExtensionInstanceCall, 
                isACallToObjectEquals,
                encodedParameters, 
                unencodedRawData, 
                out encodedReturnValue, 
                out additionalRawResultData);


            return EInstanceCallResult.OK;
        }

        private static void PerformCall(IScriptingInstanceResolver resolver, IValueEncoder encoder, object instance, MethodBase methodInfo, bool isExtensionInstanceCall, bool isACallToObjectEquals,
            ArraySegment<byte>? encodedParameters, ArraySegment<byte>? unencodedRawData,
            out byte[] encodedReturnValue, out byte[] additionalRawResultData)
        {
            additionalRawResultData = null;

            // For extension calls the first parameter is filled from the instance, so it is
            // removed from the list that is matched against the decoded arguments.
            var parameterInfos = methodInfo.GetParameters();
            if(isExtensionInstanceCall)
            {
                parameterInfos = parameterInfos.Skip(1).ToArray();
            }

            object[] decodedArgs;
            ScriptingRawOutputData unencodedRawOutput;

            // A null parameter buffer yields an empty argument array; methods whose only
            // parameters are raw input or output still work, because those slots are filled
            // further down.
            if(encodedParameters != null)
            {
                // With no parameters, the payload must still decode to an empty array; any element
                // makes the call fail with ArgumentOutOfRangeException.
                if(parameterInfos.Length < 1)
                {
                    decodedArgs = encoder.Decode<object[]>(encodedParameters.Value, null);   // maybe after external/user type mapping?         
                    if(decodedArgs.Length != 0)
                    {
                        throw new ArgumentOutOfRangeException($"Parameter count mismatch (0 expected, {decodedArgs.Length} received)");
                    }
                }
                else
                {
                    // Raw input and output parameters are never part of the encoded payload, so
                    // the decoded array holds only the remaining parameters, in declaration order.
                    var paramTypes = parameterInfos
                                        .Where(p => p.ParameterType != typeof(ScriptingRawInputData) && p.ParameterType != typeof(ScriptingRawOutputData))
                                        .Select(p => p.ParameterType)
                                        .ToArray();

                    Type[] decodingTypes = paramTypes.ToArray();
                    for(int i = 0; i < paramTypes.Length; ++i)
                    {
                        if(isACallToObjectEquals)      // for equals - these are parameter ids - all with yet unknown types, so the decoder should just convert them to unsigned integers
                        {
                            decodingTypes[i] = typeof(uint);
                        }
                        else if(resolver.NeedsIdMapping(paramTypes[i]))
                        {
                            // Types that need id mapping travel as uint ids, and arrays of them as
                            // uint[]; for example, a Foo[] parameter is decoded as uint[] and
                            // rebuilt below as a Foo[].
                            Type paramType = typeof(uint);
                            Type argType = paramTypes[i];
                            if(argType.IsArray)
                            {
                                paramType = paramType.MakeArrayType();
                                argType = argType.GetElementType();
                                if(argType.IsArray)
                                {
                                    // Thrown before decoding, so a nested array of mapped objects
                                    // fails without touching the payload.
                                    throw new NotSupportedException("only simple arrays of objects supported");
                                }
                            }
                            decodingTypes[i] = paramType;
                        }
                    }

                    // Ordinary parameters keep their declared type in decodingTypes, so the
                    // encoder converts them directly.
                    decodedArgs = encoder.Decode<object[]>(encodedParameters.Value, decodingTypes);   // maybe after external/user type mapping?       

                    // resolve tokens  ^^^
                    for(int i = 0; i < paramTypes.Length; ++i)
                    {
                        Type paramType = paramTypes[i];
                        // Uses the same test as the decoding loop, so every slot decoded as uint
                        // or uint[] is converted back here and no other slot is touched.
                        if(isACallToObjectEquals || resolver.NeedsIdMapping(paramType))
                        {
                            if(paramType.IsArray)
                            {
                                var ids = (uint[])decodedArgs[i];
                                // The array is created with the declared element type, so Invoke
                                // receives a correctly typed array rather than an object[].
                                var array = Array.CreateInstance(paramType.GetElementType(), ids.Length);
                                for(int j = 0; j < ids.Length; ++j)
                                {
                                    var ao = ResolveId(resolver, paramType.GetElementType(), ids[j]);
                                    array.SetValue(ao, j);
                                }
                                decodedArgs[i] = array;
                            }
                            else
                            {
                                var id = (uint)decodedArgs[i];
                                decodedArgs[i] = ResolveId(resolver, paramType, id);
                            }
                        }
                    }
                }
            }
            else
            {
                decodedArgs = new object[0];   // No parameters encoded by caller side correctly - could be to specify no arguments, or a mistake
            }

            // Example: for f(int a, ScriptingRawInputData d, ScriptingRawOutputData o), the
            // decoded [5] becomes [5, d, null]; the output slot stays null here and is filled in
            // the next pass.
            if(parameterInfos.Any(p => p.ParameterType == typeof(ScriptingRawInputData)))
            {
                // copy over the parameter list replacing AND packing the unencoded raw data
                var newDecodedArgs = new object[parameterInfos.Length];
                int from = 0;
                for(int i = 0; i < parameterInfos.Length; ++i)
                {
                    if(parameterInfos[i].ParameterType == typeof(ScriptingRawInputData))
                    {
                        newDecodedArgs[i] = new ScriptingRawInputData() { Data = unencodedRawData };
                    }
                    else if(parameterInfos[i].ParameterType != typeof(ScriptingRawOutputData))
                    {
                        newDecodedArgs[i] = decodedArgs[from];
                        from++;
                    }
                }
                decodedArgs = newDecodedArgs;
            }

            unencodedRawOutput = null;
            if(parameterInfos.Any(p => p.ParameterType == typeof(ScriptingRawOutputData)))
            {
                // copy over the parameter list replacing AND packing the unencoded raw data
                var newDecodedArgs = new object[parameterInfos.Length];
                int from = 0;
                for(int i = 0; i < parameterInfos.Length; ++i)
                {
                    if(parameterInfos[i].ParameterType == typeof(ScriptingRawOutputData))
                    {
                        // Data set on this object during the call is returned as
                        // additionalRawResultData at the end.
                        unencodedRawOutput = new ScriptingRawOutputData();
                        newDecodedArgs[i] = unencodedRawOutput;
                        // Skips one decoded slot only when the input pass already grew the array
                        // to full length, leaving a null placeholder here. Continuing the example,
                        // [5, d, null] becomes [5, d, o]. Without raw input, f(int a,
                        // ScriptingRawOutputData o) turns [5] into [5, o] with no skip.
                        from += decodedArgs.Length == parameterInfos.Length ? 1 : 0;
                    }
                    else
                    {
                        newDecodedArgs[i] = decodedArgs[from];
                        from++;
                    }
                }
                decodedArgs = newDecodedArgs;
            }

            // Call
            if(methodInfo is MethodInfo methodInfo_)
            {
                object subReturn;
                if(isExtensionInstanceCall)
                {
                    // The instance goes first, as the method's leading parameter; an instance that
                    // is a wrapper is passed as its unwrapped object.
                    var newDecodedArgs = new object[parameterInfos.Length + 1];

                    if(instance is IScriptingTypeWrapper wrapper)
                    {
                        newDecodedArgs[0] = wrapper.Unwrap();
                    }
                    else
                    {
                        newDecodedArgs[0] = instance;
                    }

                    // parameterInfos already excludes the instance parameter, so exactly that many
                    // arguments follow it.
                    Array.Copy(decodedArgs, 0, newDecodedArgs, 1, parameterInfos.Length);
                    subReturn = methodInfo.Invoke(null, newDecodedArgs);
                }
                else
                {
                    // For static members the instance is null, which reflection accepts for static
                    // methods.
                    subReturn = methodInfo.Invoke(instance, decodedArgs);
                }

                if(typeof(void) != methodInfo_.ReturnType)
                {
                    // marshal result
                    if(methodInfo_.ReturnType.IsArray)     // the return type could be an array of object instances - we need to map array to a reference array                                        
                    {
                        var refType = methodInfo_.ReturnType.GetElementType();
                        // Arrays of plain values are encoded as they are; arrays of mapped objects
                        // become arrays of [typeName, id] pairs, with each object registered in
                        // the session table.
                        if(!resolver.NeedsIdMapping(methodInfo_.ReturnType.GetElementType()))
                        {
                            encodedReturnValue = encoder.Encode(subReturn);
                        }
                        else
                        {
                            if(refType.IsArray)
                            {
                                throw new ArgumentException("two dimensional arrays of object instances are not yet supported");
                            }
                            // supported: object instances an external - ok - map to references                                    
                            var array = subReturn as Array;
                            var refArray = new object[array.Length];
                            for(int i = 0; i < array.Length; ++i)
                            {
                                resolver.RegisterOrGetIdForObject(array.GetValue(i), out uint id, out string typeName);
                                refArray[i] = new object[] { typeName, id };
                            }

                            encodedReturnValue = encoder.Encode(refArray);
                        }
                    }
                    else
                    {
                        if(!resolver.NeedsIdMapping(methodInfo_.ReturnType))    // not a array of references
                        {
                            encodedReturnValue = encoder.Encode(subReturn);
                        }
                        else
                        {
                            // A single mapped object is registered and sent as a two-element array
                            // of type name and id.
                            resolver.RegisterOrGetIdForObject(subReturn, out uint id, out string typeName);
                            encodedReturnValue = encoder.Encode(new object[] { typeName, id });
                        }
                    }
                }
                else
                {
                    // A void method leaves encodedReturnValue null.
                    encodedReturnValue = null;
                }
            }
            else if(methodInfo is ConstructorInfo constructorInfo)
            {
                // The new object is registered like any mapped object, but only its id is encoded,
                // without a type name.
                object constructed = constructorInfo.Invoke(decodedArgs);

                // register instance 
                resolver.RegisterOrGetIdForObject(constructed, out uint id, out string typeName);   // register created instance

                // marshal result
                encodedReturnValue = encoder.Encode(id);
            }
            else
            {
                throw new ArgumentException();
            }

            // Set only when the method has a raw output parameter; otherwise
            // additionalRawResultData stays null.
            if(unencodedRawOutput != null)
            {
                additionalRawResultData = unencodedRawOutput.Data;
            }
        }

        /// <summary>
        /// Id 0 stands for null: wrapped types get the resolver's null value for that type, and all
        /// others get a plain null. A nonzero id must be known to the resolver, or an
        /// ArgumentOutOfRangeException is thrown. For wrapped types, the stored object is cast to
        /// IScriptingTypeWrapper and unwrapped before it is passed on.
        /// </summary>
        private static object ResolveId(IScriptingInstanceResolver resolver, Type parameterType, uint instanceId)
        {
            object unwrapped;
            if(instanceId == 0)
            {
                if(resolver.NeedsAWrapper(parameterType))
                {
                    unwrapped = resolver.GetNullValueForWrappedType(parameterType);
                }
                else
                {
                    unwrapped = null;
                }
            }
            else
            {
                if(resolver.GetObjectForId(instanceId, out var one))
                {
                    if(resolver.NeedsAWrapper(parameterType))
                    {
                        unwrapped = ((IScriptingTypeWrapper)one).Unwrap();
                    }
                    else
                    {
                        unwrapped = one;
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException($"Couldn't resolve object for id {instanceId}");
                }
            }

            return unwrapped;
        }
    }
}
