/*
 * Builds a lookup from Python-side names to .NET reflection members, read once from the scripting
 * attributes on the classes in a ScriptingTypes set. The constructor runs three passes in a fixed
 * order: it registers scripting types and static-only modules, then folds extension classes into
 * hosts that already exist, then resolves every abstract type seen in a signature to a wrapper or
 * to its implementors. RegisterMethod checks each method's parameter and return types and rejects
 * a name already in use; any rule it breaks throws ArgumentException and aborts construction.
 * After construction the public methods only read the filled dictionaries, resolving callers by
 * name, listing types and modules, and wrapping instances of wrapped abstract types.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using TeltaTec.Scripting;

using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace calnera.scripting.ipc.start.callvision4d.fromreflection
{
    /// <summary>
    /// Serves both the call-lookup and the wrapper interfaces from one set of dictionaries, all of
    /// which are filled inside the constructor.
    /// </summary>
    public class ScriptingTypeCallResolver : IScriptingCallerManager, IWrapperTypeManager
    {
        private static readonly ILogger Log =
            LogManager.GetLogger(typeof(ScriptingTypeCallResolver));

        /// <summary>
        /// Kept because RegisterInstanceMethods and CanBeDirectlySerialized read it through the
        /// field rather than through a parameter.
        /// </summary>
        public readonly ScriptingTypes AllTypes;

        // help map PythonTypeName to types (for describing the types)
        public IReadOnlyDictionary<Type, PythonTypeName> PythonInstanceTypes => pythonInstanceTypes;
        /// <summary>
        /// Holds an entry for each registered scripting type, and after the third constructor pass
        /// also for each referenced abstract type, pointing at its wrapper's name or at its first
        /// implementor's name.
        /// </summary>
        private readonly Dictionary<Type, PythonTypeName> pythonInstanceTypes =
            new Dictionary<Type, PythonTypeName>();
        public IReadOnlyDictionary<Type, IReadOnlyList<PythonTypeName>>
            AbstractTypeImplementations => abstractTypeImplemenations;
        /// <summary>
        /// Gets an entry only for abstract types that have no wrapper, listing every host type that
        /// implements them.
        /// </summary>
        private readonly Dictionary<Type, IReadOnlyList<PythonTypeName>>
            abstractTypeImplemenations = new Dictionary<Type, IReadOnlyList<PythonTypeName>>();
        /// <summary>
        /// Holds only classes registered with ScriptingTypeAttribute, not modules;
        /// IsTypeDirectlySupported reads it.
        /// </summary>
        private readonly ISet<Type> directlySupportedScriptingTypes = new HashSet<Type>();

        //
        // Lookup mechanisms: Given a string in the Python script how can these strings be mapped to .NET
        //
        private readonly IDictionary<string, MemberCaller> CallerHosts =
            new Dictionary<string, MemberCaller>();
        /// <summary>
        /// Keyed by Python type name; the list is created when the type registers, and extension
        /// classes append to it.
        /// </summary>
        private readonly IDictionary<string, List<PythonConstValue>> ConstValues
            = new Dictionary<string, List<PythonConstValue>>();
        /// <summary>
        /// Keyed by the wrapped abstract type, not by the wrapper class.
        /// </summary>
        private readonly Dictionary<Type, WrapperTypeDescriptor> WrapperDescriptors =
            new Dictionary<Type, WrapperTypeDescriptor>();

        /// <summary>
        /// Allows at most one documentation attribute per module name, even when several classes
        /// contribute to that module.
        /// </summary>
        private readonly Dictionary<string, ScriptingDocAttribute>
            pythonDocForModules = new Dictionary<string, ScriptingDocAttribute>();
        public IReadOnlyDictionary<string, ScriptingDocAttribute> PythonDocForModules
            => pythonDocForModules;

        /// <summary>
        /// Throws ArgumentException for duplicate names, unsupported signatures or unresolved
        /// abstract types, so a successfully built instance holds only validated registrations.
        /// </summary>
        public ScriptingTypeCallResolver(ScriptingTypes allTypes)
        {
            // Must be assigned before the loop, because RegisterInstanceMethods reads AllTypes
            // while the loop runs.
            AllTypes = allTypes;
            // RegisterMethod adds to this set during the first two passes, and the final loop
            // resolves whatever it contains.
            HashSet<Type> referencedAbstractTypes = new HashSet<Type>();

            // register all 'normal' types, including those that are modules (static only)
            foreach (Type type in allTypes.Types)
            {
                // Ignore is checked before the other attributes, so an ignored class is skipped
                // even if it also carries type or module attributes.
                if (type.GetCustomAttribute<ScriptingIgnoreAttribute>() != null)
                {
                    // it can't even be a module, so no doc check needed
                    Log.WarnFormat("IPC discovery skipping type {0} because defined {1}",
                        type, nameof(ScriptingIgnoreAttribute));
                    continue;
                }

                ScriptingTypeAttribute typeAttr =
                    type.GetCustomAttribute<ScriptingTypeAttribute>();

                ScriptingModuleAttribute moduleAttr =
                    type.GetCustomAttribute<ScriptingModuleAttribute>();

                // A class must carry exactly one of the two attributes; having both or neither
                // only logs a warning and skips the class.
                if (typeAttr != null && moduleAttr != null)
                {
                    Log.WarnFormat("IPC discovery skipping type {0} because defined {1} and {2}",
                        type, nameof(ScriptingTypeAttribute), nameof(ScriptingModuleAttribute));
                    continue;
                }

                if (typeAttr == null && moduleAttr == null)
                {
                    Log.WarnFormat("IPC discovery skipping type {0} because of missing {1} or {2}",
                        type, nameof(ScriptingTypeAttribute), nameof(ScriptingModuleAttribute));
                    continue;
                }
                // At this point moduleAttr is non-null, because the neither-case has already been
                // skipped.
                if (typeAttr == null)
                {
                    // this is a 'static' module: no .NET type can be created
                    MemberCaller caller =
                        RegisterCallerHost(type, moduleAttr.ModuleName, String.Empty, false);
                    RegisterStaticMethods(type, caller, allTypes, referencedAbstractTypes);


                    // The module name may repeat across classes, but only one of those classes may
                    // carry documentation; a second one throws.
                    ScriptingDocAttribute docAttr = type.GetCustomAttribute<ScriptingDocAttribute>();
                    if (docAttr != null)
                    {
                        string pythonModuleName = moduleAttr.ModuleName;
                        // This TryGetValue check turns a duplicate into a descriptive
                        // ArgumentException instead of the exception Dictionary.Add would raise.
                        if (pythonDocForModules.TryGetValue(pythonModuleName,
                            out ScriptingDocAttribute filled))
                        {
                            throw new ArgumentException($"Type {type}: the module '{pythonModuleName}' already has documentation ('{filled.Documentation}')");
                        }
                        pythonDocForModules.Add(pythonModuleName, docAttr);
                    }
                    continue;
                }

                // A scripting type's name must be new, so reusing any registered name throws; this
                // includes a module that was registered first under that name.
                string pythonTypeName = typeAttr.QualifiedName;
                MemberCaller host =
                    RegisterCallerHost(type, pythonTypeName, typeAttr.BaseType, true);

                // Static and instance methods land in separate dictionaries on the host, so a
                // static and an instance method may share a name.
                RegisterStaticMethods(type, host, allTypes, referencedAbstractTypes);
                RegisterInstanceMethods(type, host, allTypes, referencedAbstractTypes);

                // Type.EmptyTypes selects only a public parameterless constructor; without one, or
                // if it is marked ignore, no constructor function is registered.
                ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
                if (null != ctor
                    && ctor.GetCustomAttribute<ScriptingIgnoreAttribute>() == null)
                {
                    var pythonTypeNameObject = new PythonTypeName(pythonTypeName);
                    host.RegisterConstructorFunction(ctor , pythonTypeNameObject.TypeName);
                }

                // This lookup always finds a method, at worst Object's own, so DeclaringType
                // differs from Object only when the class or a base below Object overrides Equals.
                MethodInfo equalsMethod = type.GetMethod("Equals", BindingFlags.Public | BindingFlags.Instance,
                    null, new[] { typeof(Object) }, null);
                if (equalsMethod.DeclaringType != typeof(Object))
                {
                    // the type did define a proper Eq method that needs to be exposed.
                    RegisterMethod(type, allTypes, referencedAbstractTypes,
                        equalsMethod, host.Member, thisIsEqualsMethod: true);
                    host.RegisterCustomEquals("Equals");
                }

                // fromExtension false replaces any list under this name, so extension constants
                // must be added afterwards, as the second pass does.
                RegisterConstValues(type, pythonTypeName, false);
                // file the type under 'has a direct scripting interface'
                directlySupportedScriptingTypes.Add(type);
                pythonInstanceTypes[type] = new PythonTypeName(pythonTypeName);
            }

            // Extensions run after every scripting type is registered, so the host they target can
            // be found by name regardless of class order.
            foreach (Type type in allTypes.ExtensionTypes)
            {
                ScriptingTypeAttribute typeAttr =
                    type.GetCustomAttribute<ScriptingTypeAttribute>();

                if (typeAttr == null)
                {
                    Log.WarnFormat("IPC discovery skipping extension type {0} because of missing {1}", type, nameof(ScriptingTypeAttribute));
                    continue;
                }
                if (type.GetCustomAttribute<ScriptingIgnoreAttribute>() != null)
                {
                    Log.WarnFormat("IPC discovery skipping extension type {0} because defined {1}",
                        type, nameof(ScriptingIgnoreAttribute));
                    continue;
                }

                string pythonTypeName = typeAttr.QualifiedName;
                // An extension names the type it extends through its own QualifiedName; an unknown
                // name only logs a warning.
                if (!CallerHosts.TryGetValue(pythonTypeName, out MemberCaller host))
                {
                    Log.WarnFormat("IPC discovery skipping extension type {0} because nobody defined '{1}' that it would extend", type, typeAttr.QualifiedName);
                    continue;
                }
                // Appends to the list created by RegisterConstValues when the extended type
                // registered.
                RegisterConstValues(type, pythonTypeName, true);

                // For a wrapper host this is replaced by the wrapped abstract type, and it is the
                // type PythonTypeInfo.IsInstanceExtensionCall checks the extension methods
                // against.
                Type baseType = host.Type;
                ScriptingTypeWrapperAttribute wrapAttr =
                    baseType.GetCustomAttribute<ScriptingTypeWrapperAttribute>();
                if (wrapAttr != null)
                {
                    baseType = wrapAttr.WrappedType;
                }

                RegisterMethodForExtension(allTypes, referencedAbstractTypes, type, host, baseType);

                // Hosts whose optional base type name equals the extended name receive the same
                // extension methods, so a Python subtype also exposes them.
                foreach (MemberCaller extraHost in CallerHosts.Values
                    .Where(h => pythonTypeName == h.OptionalPythonBaseTypeName))
                {
                    RegisterMethodForExtension(allTypes, referencedAbstractTypes, type, extraHost, baseType);
                }
            }

            // some instances are needed as return types or parameters, but won't
            // have a full IPC implementation in the form of a MemberCaller,
            // instead they are IScriptingTypeWrappers.
            foreach (var abstractType in referencedAbstractTypes)
            {
                // A wrapper wins over implementors; the abstract type takes the Python name of the
                // wrapper class, which pythonInstanceTypes received when that class registered.
                if (WrapperDescriptors.TryGetValue(abstractType, out WrapperTypeDescriptor wrapper))
                {
                    pythonInstanceTypes[abstractType] =
                        pythonInstanceTypes[wrapper.CtorInfo.DeclaringType];
                    continue;
                }

                // Collects every host whose .NET type implements the abstract type; the first in
                // the hosts' enumeration order becomes the default name.
                List<PythonTypeName> implementors = CallerHosts.Values
                    .Where(i => abstractType.IsAssignableFrom(i.Type))
                    .Select(t => pythonInstanceTypes[t.Type])
                    .ToList();

                if (implementors.Count > 0)
                {
                    pythonInstanceTypes[abstractType] = implementors[0];
                    abstractTypeImplemenations[abstractType] = implementors;
                    continue;
                }
                // An abstract type with neither a wrapper nor an implementor aborts construction.
                throw new ArgumentException($"Abstract type {abstractType} is used as a parameter or "
                    + "return value but has no known implementation or wrapper");
            }
        }

        /// <summary>
        /// Takes only public static methods of the extension class. Those recognised as instance
        /// extensions go into the host's instance members, and the rest become static members.
        /// </summary>
        private void RegisterMethodForExtension(ScriptingTypes allTypes, HashSet<Type> referencedAbstractTypes, Type type, MemberCaller host, Type instanceParameterType)
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (method.GetCustomAttribute<ScriptingIgnoreAttribute>() != null)
                {
                    continue;
                }
                // method might be an extension to an instance method or a static method
                // (only extensions to methods are supported, not extension 'creators')
                if (PythonTypeInfo.IsInstanceExtensionCall(instanceParameterType, method, this))
                {
                    // Example: for an extension class B that extends A while also deriving from A,
                    // B is assignable from A, so this throws.
                    if (type.IsAssignableFrom(host.Type))
                    {
                        // this detects @extension(A) class B(A) and similar recursions
                        throw new ArgumentException($"extension type {type} must not be assignable from extended type {host.Type}");
                    }
                    RegisterMethod(type, allTypes, referencedAbstractTypes,
                        method, host.Member);
                    continue;
                }

                RegisterMethod(type, allTypes, referencedAbstractTypes,
                    method, host.StaticMember);
            }
        }

        /// <summary>
        /// The query is lazy, so field values are read only when ToList or AddRange enumerates it.
        /// Constants take their ScriptingNameAttribute name if present, otherwise the CLR field
        /// name.
        /// </summary>
        private void RegisterConstValues(Type type, string pythonTypeName, bool fromExtension)
        {
            var values = type.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(fieldMember => fieldMember.GetCustomAttribute<ScriptingIgnoreAttribute>() == null)
                .Select(fieldMember => new PythonConstValue(
                    fieldMember.GetCustomAttribute<ScriptingNameAttribute>()?.Name ?? fieldMember.Name,
                    fieldMember.GetValue(null),
                    fieldMember.GetCustomAttribute<ScriptingDocAttribute>(),
                    fieldMember.GetCustomAttribute<ScriptingDeprecatedAttribute>()));
            if (fromExtension)
            {
                ConstValues[pythonTypeName].AddRange(values);
            }
            else
            {
                ConstValues[pythonTypeName] = values.ToList();
            }
        }

        /// <summary>
        /// Without FlattenHierarchy, the public static methods of base classes are not returned, so
        /// only those the class itself declares are registered.
        /// </summary>
        private void RegisterStaticMethods(Type type, MemberCaller host,
            ScriptingTypes allTypes, ISet<Type> referencedAbstractTypes)
        {
            List<MethodInfo> staticMethods =
                type.GetMethods(BindingFlags.Public | BindingFlags.Static).ToList();

            foreach (MethodInfo methodInfo in staticMethods)
            {
                if (methodInfo.GetCustomAttribute<ScriptingIgnoreAttribute>() != null)
                {
                    continue;
                }
                RegisterMethod(type, allTypes, referencedAbstractTypes,
                    methodInfo, host.StaticMember);
            }
        }

        /// <summary>
        /// Returns the existing host for a name when mustBeNew is false; otherwise a name that is
        /// already taken throws.
        /// </summary>
        private MemberCaller RegisterCallerHost(Type type, string qualifiedName,
            string optionalBaseTypeName, bool mustBeNew)
        {
            if (CallerHosts.TryGetValue(qualifiedName, out MemberCaller found))
            {
                if (mustBeNew)
                {
                    throw new ArgumentException($"name {qualifiedName} of type {type} is already registered to {found.Type}");
                }
                else
                {
                    return found;
                }
            }
            MemberCaller caller = new MemberCaller(type, qualifiedName, optionalBaseTypeName);
            CallerHosts[qualifiedName] = caller;
            return caller;
        }

        // Organze functions for lookup : Initialize! (yes, I'm Groot)
        private void RegisterInstanceMethods(Type type, MemberCaller host,
            ScriptingTypes allTypes, ISet<Type> referencedAbstractTypes)
        {
            // A wrapper class must wrap a type listed in AbstractOrWrappedTypes and must implement
            // IScriptingTypeWrapper. Its constructor taking the wrapped type is stored for
            // TryCreateWrapperFor.
            ScriptingTypeWrapperAttribute wrapsThisType =
                type.GetCustomAttribute<ScriptingTypeWrapperAttribute>();
            if (wrapsThisType != null)
            {
                // this is a wrapper
                ScriptingTypes.AbstractTypeDescriptor wrapped =
                    AllTypes.AbstractOrWrappedTypes.FirstOrDefault(ab => ab.Type == wrapsThisType.WrappedType);
                if (wrapped == null)
                {
                    throw new ArgumentException($"Type {type} wraps {wrapsThisType.WrappedType} but that's not a known abstract type");
                }
                if (!type.GetInterfaces().Contains(typeof(IScriptingTypeWrapper)))
                {
                    throw new ArgumentException($"Type {type} is a type wrapper but does not implement {nameof(IScriptingTypeWrapper)}");
                }
                ConstructorInfo wrapper = type.GetConstructor(new Type[]{ wrapsThisType.WrappedType });
                // Indexer assignment means a later wrapper for the same wrapped type replaces an
                // earlier one.
                WrapperDescriptors[wrapsThisType.WrappedType] = new WrapperTypeDescriptor(wrapper, wrapped, host.QualifiedPythonTypeName);
            }

            // Includes inherited public methods and property accessors; RegisterMethod then drops
            // the ones declared on Object.
            List<MethodInfo> methods =
                type.GetMethods(BindingFlags.Public | BindingFlags.Instance).ToList();

            foreach (MethodInfo methodInfo in methods)
            {
                if (methodInfo.GetCustomAttribute<ScriptingIgnoreAttribute>() != null)
                {
                    continue;
                }

                RegisterMethod(type, allTypes, referencedAbstractTypes, methodInfo, host.Member);
            }
        }

        /// <summary>
        /// Applies the filters, resolves the exposed name, validates parameter and return types,
        /// and finally stores the method under that name. Referenced abstract types are recorded
        /// for later resolution.
        /// </summary>
        private void RegisterMethod(Type type, ScriptingTypes allTypes, ISet<Type> referencedAbstractTypes,
            MethodInfo methodInfo, Dictionary<string, MethodInfo> registerHere, bool thisIsEqualsMethod = false)
        {
            if (!thisIsEqualsMethod)
            {
                if (methodInfo.DeclaringType == typeof(Object))
                {
                    // most stuff is implementation details that we don't want
                    // to expose (and the ones that match the name of Python built-ins
                    // arent't allowed to be published. (see below)
                    // (includes things like get_type, ctor and more)
                    return;
                }
                // This also drops overrides such as ToString or GetHashCode, whose base definition
                // is on Object.
                if (methodInfo.GetBaseDefinition().DeclaringType == typeof(Object))
                {
                    // most stuff is implementation details that we don't want
                    // to expose (and the ones that match the name of Python built-ins
                    // arent't allowed to be published. (see below)
                    // (includes things like get_type, ctor and more)
                    return;
                }
                // Only event accessors are dropped, so property accessors stay registered under
                // their get_ and set_ names.
                if (methodInfo.IsSpecialName)
                {
                    if (methodInfo.Name.StartsWith("add_") || methodInfo.Name.StartsWith("remove_"))
                    {
                        // for events and we don't like events
                        return;
                    }
                }
            }

            // A ScriptingNameAttribute replaces the CLR name for lookup and for the duplicate
            // check.
            string attributeName = methodInfo.Name;
            var privateOverride =
                methodInfo.GetCustomAttribute<ScriptingNameAttribute>();
            if (privateOverride != null)
            {
                attributeName = privateOverride.Name;
            }

            // Import Check: Are all parameter types supported?
            IEnumerable<ParameterInfo> methodParams = methodInfo.GetParameters();
            foreach (ParameterInfo ptype in methodParams)
            {
                // A parameter is accepted if its element type is directly serializable, one of the
                // raw data types, or listed in allTypes.Types. Otherwise only an abstract type or
                // a whitelisted object is allowed.
                var typeToCheck = GetBaseTypeToCheck(ptype.ParameterType);
                if (!allTypes.DirectySerializableTypes.ContainsKey(typeToCheck)
                    && !IsSpecialDirectlySupportedType(typeToCheck, isParameter: true)
                    && !allTypes.Types.Contains(typeToCheck))
                {
                    if (allTypes.AbstractOrWrappedTypes.Any(t => t.Type == typeToCheck))
                    {
                        referencedAbstractTypes.Add(typeToCheck);
                        continue;
                    }
                    if (typeToCheck == typeof(Object))
                    {
                        // a type that accepts Objects but only for certain declared method names
                        if (!thisIsEqualsMethod &&
                            !allTypes.ObjectAllowedFor.Any(o => o.typename == type.FullName && o.membername == methodInfo.Name))
                        {
                            throw new ArgumentException("member " + methodInfo + " is not in whitelist for object: parameter type " + typeToCheck + " in " + type + " method " + methodInfo);
                        }
                    }
                    else
                    {
                        throw new ArgumentException("unsupported parameter type " + typeToCheck + " in " + type + " method " + methodInfo);
                    }
                }
            }

            // Equals skips the return check entirely.
            if (!thisIsEqualsMethod)
            {
                if (typeof(void) != methodInfo.ReturnType)
                {
                    // Export check: Are all return types supported?
                    var typeToCheck = GetBaseTypeToCheck(methodInfo.ReturnType);
                    // The raw input and output types pass here only as parameters, so returning
                    // one throws unless it appears in the other sets.
                    if (!allTypes.DirectySerializableTypes.ContainsKey(typeToCheck)
                        && !IsSpecialDirectlySupportedType(typeToCheck, isParameter: false)
                        && !allTypes.Types.Contains(typeToCheck))
                    {
                        if (allTypes.AbstractOrWrappedTypes.Any(t => t.Type == typeToCheck))
                        {
                            referencedAbstractTypes.Add(typeToCheck);
                            // where possible we will send an implementation with this type
                            // otherwise a wrapper will do
                        }
                        else
                        {
                            if (typeToCheck == typeof(Object))
                            {
                                // a type that accepts Objects but only for certain declared method names
                                if (!allTypes.ObjectAllowedFor.Any(o => o.typename == type.FullName && o.membername == methodInfo.Name))
                                {
                                    throw new ArgumentException("member is not in whitelist for object: return type " + typeToCheck + " in " + type + " method " + methodInfo);
                                }
                            }
                            else
                            {
                                throw new ArgumentException("unsupported return type " + typeToCheck + " in " + type + " method " + methodInfo);
                            }
                        }
                    }
                }
            }

            // Keyed by name alone, so overloads collide. Example: Foo(int) and Foo(string) both
            // map to "Foo", and the second one throws.
            if (registerHere.TryGetValue(attributeName, out MethodInfo other))
            {
                throw new ArgumentException("function " + attributeName + " in " + type + " method " + methodInfo + " already defined by " + other);
            }
            registerHere[attributeName] = methodInfo;
        }

        /// <summary>
        /// Strips at most two array levels: int[][] becomes int, but int[][][] becomes int[] and
        /// then fails the checks unless int[] is itself listed.
        /// </summary>
        private static System.Type GetBaseTypeToCheck(Type typeToCheck)
        {
            if (typeToCheck.IsArray)
            {
                typeToCheck = typeToCheck.GetElementType();
                if (typeToCheck.IsArray)
                {
                    typeToCheck = typeToCheck.GetElementType();
                }
            }

            return typeToCheck;
        }

        /// <summary>
        /// Returns true only for the two raw data types, and only when they are used as parameters.
        /// </summary>
        private bool IsSpecialDirectlySupportedType(Type parameterOrReturnType, bool isParameter)
        {
            // type 'special': can be only used as a param
            if (typeof(ScriptingRawInputData) == parameterOrReturnType)
            {
                return isParameter;
            }

            // type 'special': a parameter the call fills; MemberCaller sends it back after the call.
            if (typeof(ScriptingRawOutputData) == parameterOrReturnType)
            {
                return isParameter;
            }
            return false;
        }

        /// <summary>
        /// Lists hosts in name order, each followed by indented field, static and instance entries.
        /// Fields come from the host's .NET type under their CLR names, so constants added by
        /// extensions are not listed.
        /// </summary>
        public IEnumerable<string> DumpRegisteredTypes()
        {
            foreach (string pythonTypeName in CallerHosts.Keys.OrderBy(name => name))
            {
                yield return pythonTypeName;
                foreach (FieldInfo fieldMember in CallerHosts[pythonTypeName].Type.GetFields(
                    BindingFlags.Public | BindingFlags.Static))
                {
                    if (fieldMember.GetCustomAttribute<ScriptingIgnoreAttribute>() != null)
                    {
                        continue;
                    }
                    yield return "    " + fieldMember.Name + " (field)";
                }

                foreach (string s in CallerHosts[pythonTypeName].StaticMember.Keys)
                {
                    yield return "    " + s + " (static)";
                }
                foreach (string s in CallerHosts[pythonTypeName].Member.Keys)
                {
                    yield return "    " + s;
                }
            }
        }


        /// <summary>
        /// Yields one entry per non-module host in name order, combining the host's methods with
        /// the constants gathered for its name.
        /// </summary>
        public IEnumerable<PythonTypeInfo> EnumerateRegisteredTypes()
        {
            foreach (string pythonTypeName in CallerHosts.Keys.OrderBy(name => name))
            {
                MemberCaller mc = CallerHosts[pythonTypeName];

                // where extensions were used, the dict may include more types than declared
                // i.e. more: this type has been extended and has a new method. This is only
                // about IPC calls, not about the actual objects that the methods may be called on.
                // but: if we find a pure module here, we ignore it.
                if (mc.Type.GetCustomAttribute<ScriptingModuleAttribute>() != null)
                {
                    continue;
                }

                IEnumerable<PythonConstValue> constValues;
                // A name with no constants gets an empty sequence rather than null.
                if (ConstValues.TryGetValue(pythonTypeName, out List<PythonConstValue> val))
                {
                    constValues = val;
                }
                else
                {
                    constValues = Enumerable.Empty<PythonConstValue>();
                }

                // The equals name is empty unless a custom Equals was registered.
                yield return new PythonTypeInfo(new PythonTypeName(pythonTypeName),
                    mc.OptionalPythonBaseTypeName == null ? null : new PythonTypeName(mc.OptionalPythonBaseTypeName),
                    mc.Type,
                    mc.NameOfConstructorFunction,
                    mc.CanBeConstructedWith,
                    mc.HasCustomEquals
                        ? mc.NameOfEqualsFunction
                        : String.Empty,
                    mc.StaticMember, mc.Member, constValues);
            }
        }

        /// <summary>
        /// Yields only hosts whose type carries the module attribute, together with their static
        /// members.
        /// </summary>
        public IEnumerable<PythonPureModuleInfo> EnumerateRegisteredPureModules()
        {
            foreach (string pythonModuleName in CallerHosts.Keys.OrderBy(name => name))
            {
                Type moduleClass = CallerHosts[pythonModuleName].Type;
                if (moduleClass.GetCustomAttribute<ScriptingModuleAttribute>() != null)
                {
                    yield return new PythonPureModuleInfo(
                        pythonModuleName,
                        moduleClass,
                        CallerHosts[pythonModuleName].StaticMember);
                }
            }
        }

        public IInstanceMemberCaller ResolveInstanceCaller(string type)
        // - ResolveCallFunction: Every time a 'then' call is done from Python, we need to map
        //   the Python string to be mapped to the proper function with the proper name and overload
        {
            // An unknown name returns null instead of throwing; the same MemberCaller serves both
            // resolver methods.
            if (!CallerHosts.TryGetValue(type, out MemberCaller caller))
            {
                return null;
            }
            return caller;
        }

        public IStaticMemberCaller ResolveStaticCaller(string type)
        {
            if (!CallerHosts.TryGetValue(type, out MemberCaller caller))
            {
                return null;
            }
            return caller;
        }

        /// <summary>
        /// Matches the exact wrapped type only, unlike TryCreateWrapperFor, which also accepts
        /// subtypes.
        /// </summary>
        public bool NeedsAWrapper(Type t)
        {
            // wrappers are a mechanism to communicate objects that have
            // no full IPC implementation yet (instances are missing)
            return WrapperDescriptors.ContainsKey(t);
        }

        public bool IsTypeDirectlySupported(Type t, out string pythonTypeName)
        {
            // The name is read back from the attribute, which every type in this set carries.
            if (directlySupportedScriptingTypes.Contains(t))
            {
                pythonTypeName = t.GetCustomAttribute<ScriptingTypeAttribute>().QualifiedName;
                return true;
            }
            pythonTypeName = String.Empty;
            return false;
        }

        /// <summary>
        /// Uses the runtime type of a non-null instance and takes the first wrapped type it is
        /// assignable to. An instance equal to that type's NullValue yields a null wrapper but
        /// still returns true with the name.
        /// </summary>
        public bool TryCreateWrapperFor(object instance, out object createdWrapper,
            out string pythonTypeName)
        {
            Type t = instance.GetType();
            foreach (Type wrappedType in WrapperDescriptors.Keys)
            {
                if (wrappedType.IsAssignableFrom(t))
                {
                    WrapperTypeDescriptor wrap = WrapperDescriptors[wrappedType];
                    if (wrap.Wraps.NullValue != null && wrap.Wraps.NullValue.Equals(instance))
                    {
                        // the python side will just get a none object
                        createdWrapper = null;
                    }
                    else
                    {
                        createdWrapper = wrap.CtorInfo.Invoke(new object[] { instance });
                    }
                    pythonTypeName = wrap.QualifiedPythonTypeName;
                    return true;
                }
            }
            createdWrapper = null;
            pythonTypeName = string.Empty;
            return false;

        }

        public bool CanBeDirectlySerialized(Type t)
        {
            // Unlike GetBaseTypeToCheck this strips every array level, so int[][][] is checked as
            // int.
            while(t.IsArray)
            {
                // empty array still goes to python as []
                // empty nested array [[], []] are lists of list :(
                t = t.GetElementType();
            }
            return AllTypes.DirectySerializableTypes.ContainsKey(t);
        }

        public object GetNullValueForWrappedType(Type t)
        {
            // Only wrapped abstract types are accepted; any other type throws.
            if (!WrapperDescriptors.TryGetValue(t, out WrapperTypeDescriptor wrapper))
            {
                throw new ArgumentException($"Type {t} is not a known wrpped type");
            }
            return wrapper.Wraps.NullValue;
        }

        /// <summary>
        /// Ties a wrapper's one-argument constructor to the abstract type it wraps and to the
        /// wrapper's Python name.
        /// </summary>
        private class WrapperTypeDescriptor
        {
            public readonly ConstructorInfo CtorInfo;
            public string QualifiedPythonTypeName { get; }
            public readonly ScriptingTypes.AbstractTypeDescriptor Wraps;
            public WrapperTypeDescriptor
                (ConstructorInfo ctorInfo, ScriptingTypes.AbstractTypeDescriptor wraps,
                    string qualifiedPythonTypeName)
            {
                CtorInfo = ctorInfo;
                Wraps = wraps;
                QualifiedPythonTypeName = qualifiedPythonTypeName;
            }
        }
    }
}
