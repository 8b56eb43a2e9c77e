/*
 * Read-only holders that describe how .NET types, constants and functions appear on the Python
 * side. They cover a named constant with optional doc and deprecation attributes, a mapping of a
 * non-scripting .NET type to a Python type with member-name pairs, a module of free functions, and
 * a full type description with constructor, equals and member tables. PythonTypeInfo also decides
 * whether a method must be called extension-style, with the instance passed as its first argument;
 * MemberCaller uses that test when it invokes instance members.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace calnera.scripting.ipc.start.callvision4d.fromreflection
{
    public struct PythonConstValue
    {
        public PythonConstValue(string name, object value, TeltaTec.Scripting.ScriptingDocAttribute doc, TeltaTec.Scripting.ScriptingDeprecatedAttribute deprecated)
        {
            this.Name = name;
            this.Value = value;
            this.Doc = doc;
            this.Deprecated = deprecated;
        }

        public string Name { get; }
        public object Value { get; }
        public TeltaTec.Scripting.ScriptingDocAttribute Doc { get; }
        public TeltaTec.Scripting.ScriptingDeprecatedAttribute Deprecated { get; }
    }

    public class PythonNonScriptingTypeMapping
    {
        /// <summary>
        /// The ManualCode entries are the types that APISessionOnTypes returns from
        /// GetTypesToIgnoreTypeConverterFor.
        /// </summary>
        public enum Map
        {
            BuiltIn,                // map directly to built in type
            ManualCode              // map to library in external python module ... (for automatic constructive code  from pyi files)
        }

        /// <summary>
        /// The params array is stored directly as the read-only list, so a call without pairs
        /// leaves an empty list.
        /// </summary>
        public PythonNonScriptingTypeMapping(string moduleNamePlusTypeName, Map mapType, params Tuple<string, string>[] propertyMapFromDotNetToPython)
        {
            this.PythonType = new PythonTypeName(moduleNamePlusTypeName);
            this.MapType = mapType;
            PropertyMapFromDotNetToPython = propertyMapFromDotNetToPython;
        }

        public PythonTypeName PythonType { get; }
        public Map MapType { get; }

        /// <summary>
        /// Pairs of name of netType member (left, Item1) to the corresponding python type property (right, Item2)
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<Tuple<string, string>> PropertyMapFromDotNetToPython { get; }
    }

    public struct PythonPureModuleInfo
    {
        public PythonPureModuleInfo(string moduleName, Type netType, IReadOnlyDictionary<string, MethodInfo> moduleFunctions)
        {
            this.ModuleName = moduleName;
            this.NetType = netType;
            this.ModuleFunctions = moduleFunctions;
        }

        public string ModuleName { get; }
        public Type NetType { get; }
        public IReadOnlyDictionary<string, MethodInfo> ModuleFunctions { get; }
    }


    public class PythonTypeInfo
    {
        public PythonTypeInfo(PythonTypeName pythonType, PythonTypeName? pythonBaseType,
                              Type netType, string constructorFunctionName, ConstructorInfo constructorInfo, string customEqualsFunction, 
                              IReadOnlyDictionary<string, MethodInfo> staticMember,
                              IReadOnlyDictionary<string, MethodInfo> instanceMember,
                              System.Collections.Generic.IEnumerable<PythonConstValue> consts)
        {
            this.PythonType = pythonType;
            this.PythonBaseType = pythonBaseType;
            this.NetType = netType;
            this.ConstructorFunctionName = constructorFunctionName;
            this.ConstructorInfo = constructorInfo;

            // instance member

            this.CustomEqualsFunction = customEqualsFunction;

            // may be null
            this.StaticMember = staticMember;

            this.InstanceMember = instanceMember;

            this.Consts = consts;               // may be none          
        }

        public PythonTypeName                               PythonType { get; }
        /// <summary>
        /// Nullable, so a type without a base type has no value here.
        /// </summary>
        public PythonTypeName?                              PythonBaseType { get; }
        public Type                                         NetType { get; }
        public string                                       ConstructorFunctionName { get; }
        public ConstructorInfo                              ConstructorInfo { get; }
        public string                                       CustomEqualsFunction { get; } 
        public IReadOnlyDictionary<string, MethodInfo>      StaticMember { get; }
        public IReadOnlyDictionary<string, MethodInfo>      InstanceMember { get; }
        public IEnumerable<PythonConstValue>                Consts { get; }


        /// <summary>
        /// Uses this description's NetType as the instance type.
        /// </summary>
        public bool IsExtensionCall(MethodInfo methodInfo)
        {
            return IsExtensionCall(this.NetType, methodInfo);
        }

        /// <summary>
        /// True when the method's declaring type is neither the mapped type nor one of its bases or
        /// interfaces. For a type Foo, a method declared on a separate helper class gives true,
        /// while one declared on Foo's base class gives false.
        /// </summary>
        public static bool IsExtensionCall(Type type, MethodInfo methodInfo)
        {
            return !methodInfo.DeclaringType.IsAssignableFrom(type);
        }

        /// <summary>
        /// Checks only the first parameter: the method qualifies when that parameter can take the
        /// instance type directly, or when the wrapper manager wraps its type; a method without
        /// parameters never qualifies.
        /// </summary>
        public static bool IsInstanceExtensionCall(Type instanceParameterType, MethodInfo methodInfo, IWrapperTypeManager wrapperInfo)  // only called if user module is not the declaring type -> all methods which are from a different origin - possible wrapper method
        {
            var parameterInfos = methodInfo.GetParameters();
            if(parameterInfos.Length < 1)
            {
                // no parameters in method to call - can't be an instance call
                return false;
            }

            if(parameterInfos[0].ParameterType.IsAssignableFrom(instanceParameterType))
            {
                return true;
            }

            if(wrapperInfo.NeedsAWrapper(parameterInfos[0].ParameterType))
            {
                return true;
            }


            return false;
        }
    }
}
