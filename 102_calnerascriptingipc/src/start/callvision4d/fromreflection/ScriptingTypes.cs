/*
 * Gathers, before being frozen, every .NET type to expose to Python: scripting and extension
 * types, abstract or wrapped types with their null values, non-scripting types mapped to Python
 * names, per-member object allowances, and embedded Python code locations. Entries arrive from
 * plugins through AddFromScriptingPlugin, which routes each type through
 * TryRegisterTypeOrAssemblyDescriptor, or through the public Add methods. Assembly descriptor
 * types are instantiated, and their contents are fanned out to the other collections. Each mutator
 * calls CheckNotFrozen, so after Freeze only the read-only properties are usable.
 */
using Microsoft.Extensions.Logging;
using TeltaTec.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace calnera.scripting.ipc.start.callvision4d.fromreflection
{
    // Holds all scripting types that shall be exposed to the python world
    public sealed class ScriptingTypes
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ScriptingTypes));

        /// <summary>
        /// Set once in the constructor. It is consulted for scripting and extension types only.
        /// Non-scripting, abstract and wrapped types bypass it.
        /// </summary>
        private readonly ScriptingTypeFilter.FilterDelegate checkTypeFilter;

        /// <summary>
        /// These fields are not readonly because RemoveDoublettes replaces them with new
        /// deduplicated lists.
        /// </summary>
        private List<Type> scriptingTypes = [];
        private List<Type> scriptingExtensionTypes = [];
        private List<AbstractTypeDescriptor> knownAbstractOrWrappedTypes = [];
        /// <summary>
        /// Keyed by .NET type. AddNonScriptingType throws on a second registration instead of
        /// overwriting.
        /// </summary>
        private Dictionary<Type, PythonNonScriptingTypeMapping> acceptedNonScriptingTypes = [];
        private List<ObjectAllowedForContext> allowObjectFor = [];
        /// <summary>
        /// Each entry pairs a descriptor type's assembly with its LocationOfEmbeddedPyFiles string.
        /// </summary>
        private List<Tuple<Assembly, string>> customCodeLocations = [];

        /// <summary>
        /// AddAbstractOrWrappedType guarantees that NullValue is non-null and assignable to Type
        /// for value types, and null for reference types.
        /// </summary>
        public class AbstractTypeDescriptor(Type type, object nullValue) {
            // Could be semantically an abstract class or a interface
            // It could also be a value type
            public readonly Type Type = type;

            // List of null-values which map to the given type
            // additionally to null => which maps always to any type
            // if type is a value type we need a nullvalue, otherwise it shall be null
            public readonly object NullValue = nullValue;
        }

        /// <summary>
        /// Created only by AllowObjectFor. Identical pairs are stored again, not merged.
        /// </summary>
        public class ObjectAllowedForContext(string typename, string membername) {
            // The type of the consuming object (member full name)
            public string typename { get; } = typename;

            // the particular member (usually a method)
            public string membername { get; } = membername;
        }

        /// <summary>
        /// A null filter falls back to AcceptAll, so checkTypeFilter is never null.
        /// </summary>
        public ScriptingTypes(ScriptingTypeFilter.FilterDelegate apiFilter = null) {
            checkTypeFilter = apiFilter ?? ScriptingTypeFilter.AcceptAll;
        }

        /// <summary>
        /// These properties return the current field objects. After RemoveDoublettes, a list
        /// fetched earlier still refers to the old, undeduplicated contents.
        /// </summary>
        public IReadOnlyList<Type> Types => scriptingTypes;

        public IReadOnlyList<Type> ExtensionTypes => scriptingExtensionTypes;

        public IReadOnlyList<AbstractTypeDescriptor> AbstractOrWrappedTypes => knownAbstractOrWrappedTypes;

        public IReadOnlyDictionary<Type, PythonNonScriptingTypeMapping> DirectySerializableTypes => acceptedNonScriptingTypes;

        public IReadOnlyList<ObjectAllowedForContext> ObjectAllowedFor => allowObjectFor;

        public IReadOnlyList<Tuple<Assembly,string>> CustomCodeLocations => customCodeLocations;

        /// <summary>
        /// The return value of TryRegisterTypeOrAssemblyDescriptor is ignored, so filtered or
        /// unattributed plugin types are dropped silently apart from the log warning. A descriptor
        /// that violates its rules still throws.
        /// </summary>
        public void AddFromScriptingPlugin(IScriptingPlugin scriptingPlugin) {
            CheckNotFrozen();

            // Collect scripting types

            var scriptingTypes = scriptingPlugin.GetScriptingTypes();
            // A plugin may return null instead of an empty sequence; both mean no types.
            if (scriptingTypes != null)
            {
                foreach (var scType in scriptingTypes)
                    TryRegisterTypeOrAssemblyDescriptor(scType);
            }

            // Collect scripting extension

            var scriptingExtensionTypes = scriptingPlugin.GetScriptingExtensions();
            if (scriptingExtensionTypes != null)
            {
                //  scriptingExtensionTypes not allowed to have assemlby descriptor / extends
                foreach (var scType in scriptingExtensionTypes)
                {
                    // Filtering runs before the attribute check, so excluded types never produce a
                    // warning.
                    if (checkTypeFilter(scType) == ScriptingTypeFilter.FilterResult.Exclude)
                        continue;  // skip type

                    // This path accepts [ScriptingModule] as well. AddExtensionType accepts only
                    // [ScriptingType] and throws instead of warning.
                    if (!scType.CustomAttributes.Any(a => a.AttributeType == typeof(ScriptingTypeAttribute)) &&
                !scType.CustomAttributes.Any(a => a.AttributeType == typeof(ScriptingModuleAttribute)))
                    {
                        Log.Warn("Extension Type " + scType + " ignored because [ScriptingType]/[ScriptingModule] missing");
                        continue;
                    }

                    this.scriptingExtensionTypes.Add(scType);
                }
            }
        }

        /// <summary>
        /// Returns true when the type was registered either as an assembly descriptor or as a
        /// scripting type. Returns false when the filter excludes it or both attributes are
        /// missing. Descriptor rule violations throw.
        /// </summary>
        internal bool TryRegisterTypeOrAssemblyDescriptor(Type type) {
            // The filter also applies to assembly descriptors, so an excluded descriptor
            // contributes none of its mappings, allowances, abstract types or code locations.
            if (checkTypeFilter(type) == ScriptingTypeFilter.FilterResult.Exclude)
                return false;  // skip type

            // check type descriptor
            if (type.GetInterfaces().Contains(typeof(IScriptingAssemblyDescriptor)))
            {
                // assembly descriptor
                if (type.CustomAttributes.Any(a => a.AttributeType == typeof(ScriptingTypeAttribute)) ||
                    type.CustomAttributes.Any(a => a.AttributeType == typeof(ScriptingModuleAttribute)))
                {
                    throw new ArgumentException("Type " + type + " is a IScriptingAssemblyDescriptor and those are not allowed to be also [ScriptingType]/[ScriptingModule].");
                }

                // Activator.CreateInstance needs a public parameterless constructor; otherwise
                // this throws.
                IScriptingAssemblyDescriptor desc = (IScriptingAssemblyDescriptor)Activator.CreateInstance(type);

                // collect custom type mapping (e.g. mapping internal com types to external python types)
                var customTypeMappings = desc.Mappings;
                if (customTypeMappings != null)
                {
                    // Mappings are registered with the value-type-or-sealed check on. Each
                    // DotNetType must therefore be a value type or sealed, must lack
                    // [ScriptingType], and must not already be registered. The same type mapped by
                    // two descriptors throws InvalidOperationException.
                    foreach (var m in customTypeMappings)
                        AddNonScriptingType(m.DotNetType, new PythonNonScriptingTypeMapping(
                            m.PythonTypeNameWithModule,
                            PythonNonScriptingTypeMapping.Map.ManualCode,
                            m.PropertyMapFromDotNetToPython
                            ), true);
                }

                // object whitelist
                var objectWhitelist = desc.ObjectWhiteList;
                if (objectWhitelist != null)
                {
                    foreach (var w in objectWhitelist)
                        AllowObjectFor(w.DotNetFullTypeName, w.Membername);
                }

                // collect known abstract or interface types
                var knownabstractTypes = desc.KnownAbstractTypes;
                if (knownabstractTypes != null)
                {
                    // AddKnownAbstractType supplies no null value, so a value type listed here
                    // throws ArgumentException.
                    foreach (var a in knownabstractTypes)
                        AddKnownAbstractType(a);
                }

                // collect the (assembly, resource-name) list
                if (!String.IsNullOrEmpty(desc.LocationOfEmbeddedPyFiles))
                {
                    customCodeLocations.Add(Tuple.Create(type.Assembly, desc.LocationOfEmbeddedPyFiles));
                }

                return true;
            }
            // Unlike AddType, a missing attribute here is logged and reported as false rather than
            // thrown.
            if (!type.CustomAttributes.Any(a => a.AttributeType == typeof(ScriptingTypeAttribute)) &&
                !type.CustomAttributes.Any(a => a.AttributeType == typeof(ScriptingModuleAttribute)))
            {
                Log.Warn("Type " + type + " ignored because [ScriptingType]/[ScriptingModule] missing");

                return false;
            }

            // check Wrapper
            var attributeWrapper = type.GetCustomAttribute<ScriptingTypeWrapperAttribute>();
            // The wrapped type goes to the abstract-or-wrapped list, while the wrapper type itself
            // still falls through and is added as a scripting type.
            if (attributeWrapper != null)
            {
                AddWrappedTypeOfWrapper(attributeWrapper);
            }

            // its a normal type
            this.scriptingTypes.Add(type);
            return true;
        }

        // Add scripting type
        public ScriptingTypes AddType(Type type) {
            CheckNotFrozen();

            if (!type.CustomAttributes.Any(a => a.AttributeType == typeof(ScriptingTypeAttribute)) &&
                !type.CustomAttributes.Any(a => a.AttributeType == typeof(ScriptingModuleAttribute)))
            {
                throw new ArgumentException("is not a scripting type or module");
            }

            if (checkTypeFilter(type) == ScriptingTypeFilter.FilterResult.Exclude)
                return this;  // skip type

            // check Wrapper
            var attributeWrapper = type.GetCustomAttribute<ScriptingTypeWrapperAttribute>();
            if (attributeWrapper != null)
            {
                AddWrappedTypeOfWrapper(attributeWrapper);
            }

            this.scriptingTypes.Add(type);

            return this;
        }

        // Add scripting type extension
        public ScriptingTypes AddExtensionType(Type extType) {
            CheckNotFrozen();
            // Only [ScriptingType] qualifies here; a [ScriptingModule] extension throws.
            if (!extType.CustomAttributes.Any(a => a.AttributeType == typeof(ScriptingTypeAttribute)))
                throw new ArgumentException("is not a scripting type");

            if (checkTypeFilter(extType) == ScriptingTypeFilter.FilterResult.Exclude)
                return this;  // skip type

            this.scriptingExtensionTypes.Add(extType);

            return this;
        }

        // Add common basic types
        public void AddStandardNonScriptingTypes() {
            AddNonScriptingType(typeof(bool), new PythonNonScriptingTypeMapping("bool", PythonNonScriptingTypeMapping.Map.BuiltIn), true);
            AddNonScriptingType(typeof(int), new PythonNonScriptingTypeMapping("int", PythonNonScriptingTypeMapping.Map.BuiltIn), true);
            AddNonScriptingType(typeof(uint), new PythonNonScriptingTypeMapping("int", PythonNonScriptingTypeMapping.Map.BuiltIn), true);
            AddNonScriptingType(typeof(long), new PythonNonScriptingTypeMapping("int", PythonNonScriptingTypeMapping.Map.BuiltIn), true);
            AddNonScriptingType(typeof(ulong), new PythonNonScriptingTypeMapping("int", PythonNonScriptingTypeMapping.Map.BuiltIn), true);
            AddNonScriptingType(typeof(string), new PythonNonScriptingTypeMapping("str", PythonNonScriptingTypeMapping.Map.BuiltIn), true);
            AddNonScriptingType(typeof(float), new PythonNonScriptingTypeMapping("float", PythonNonScriptingTypeMapping.Map.BuiltIn), true);
            AddNonScriptingType(typeof(double), new PythonNonScriptingTypeMapping("float", PythonNonScriptingTypeMapping.Map.BuiltIn), true);
        }

        // Add non-scripting type
        public void AddNonScriptingType(Type type, PythonNonScriptingTypeMapping mappedTo, bool checkTypeValueTypeOrSealed = true) {
            CheckNotFrozen();

            if (type.CustomAttributes.Any(a => a.AttributeType == typeof(ScriptingTypeAttribute)))
            {
                throw new ArgumentException(type + " is known to scripting, no need for registering as a known value type");
            }

            if (checkTypeValueTypeOrSealed && !(type.IsValueType || type.IsSealed))
            {
                throw new ArgumentException(type + " is not a value type or sealed");
            }

            if (acceptedNonScriptingTypes.ContainsKey(type))
            {
                throw new InvalidOperationException("type already registered");
            }

            acceptedNonScriptingTypes[type] = mappedTo;
        }

        // Signal that API-functions are allowed to receive a scripting-object that otherwise would not be accepted.
        // This allows to expose internal types where needed.
        // The "receiving member" is specified by full type name and member-name
        // The consuming member usually a method call
        public void AllowObjectFor(string dotNetFullTypeName, string membername) {
            CheckNotFrozen();

            allowObjectFor.Add(new ObjectAllowedForContext(dotNetFullTypeName, membername));
        }

        /// <summary>
        /// The lookup key is Type.FullName, so nested types appear with the '+' separator in the
        /// stored type name.
        /// </summary>
        public void AllowObjectFor(Type theType, string membername) => AllowObjectFor(theType.FullName, membername);

        // Register abstract type
        public void AddKnownAbstractType(Type type) {
            CheckNotFrozen();

            if (type.CustomAttributes.Any(a => a.AttributeType == typeof(ScriptingTypeAttribute)))
            {
                throw new ArgumentException(type + " is known to scripting, no need for registering as abstract type");
            }

            AddAbstractOrWrappedType(type, null);
        }

        /// <summary>
        /// Without OptionalDescriptorType the null value stays null, so a wrapped value type then
        /// fails in AddAbstractOrWrappedType. The descriptor type must implement
        /// IScriptingTypeWrapperDescriptor and have a parameterless constructor.
        /// </summary>
        private void AddWrappedTypeOfWrapper(ScriptingTypeWrapperAttribute wrapperAttr) {
            object expression = null;
            Type t = wrapperAttr.OptionalDescriptorType;
            if (null != t)
            {
                if (!t.GetInterfaces().Contains(typeof(IScriptingTypeWrapperDescriptor)))
                    throw new ArgumentException($"Type {t} is a type wrapper descriptor but does not implement {nameof(IScriptingTypeWrapperDescriptor)}");

                IScriptingTypeWrapperDescriptor descObj = (IScriptingTypeWrapperDescriptor)Activator.CreateInstance(t);
                expression = descObj.SpecialNullValue;
                // A non-null value must fit the wrapped type. Even when it fits, a reference
                // wrapped type is then rejected downstream, because only value types take a
                // special null value.
                if (expression != null && !wrapperAttr.WrappedType.IsAssignableFrom(expression.GetType()))
                {
                    throw new ArgumentException($"The null value {expression} from {t} is not a {wrapperAttr.WrappedType}");
                }
            }

            AddAbstractOrWrappedType(wrapperAttr.WrappedType, expression);
        }

        /// <summary>
        /// Example: int with -1 is accepted, int with null throws, and an interface with any
        /// non-null value throws. The null value is kept so that value types, which cannot be null,
        /// still have a value meaning null.
        /// </summary>
        private void AddAbstractOrWrappedType(Type type, object specialNullValueForValueType) {
            if (type.IsValueType)
            {
                // check if null-value is set
                if (specialNullValueForValueType == null)
                    throw new ArgumentException(type + " is a value type, we need a special null value");

                // additional check
                if (!type.IsAssignableFrom(specialNullValueForValueType.GetType()))
                    throw new ArgumentException(type + " is a value type, the special null value must fit");
            }
            else
            {
                if (specialNullValueForValueType != null)
                    throw new ArgumentException(type + " is a not value type, a special null value is not supported");
            }

            // Checked after validation, so an invalid argument reports ArgumentException even on a
            // frozen instance.
            CheckNotFrozen();
            this.knownAbstractOrWrappedTypes.Add(new AbstractTypeDescriptor(type, specialNullValueForValueType));
        }

        // get rid of double entries
        public void RemoveDoublettes() {
            CheckNotFrozen();

            scriptingTypes = scriptingTypes.Distinct().ToList();
            knownAbstractOrWrappedTypes = knownAbstractOrWrappedTypes.Distinct().ToList();
        }

        /// <summary>
        /// There is no way to unfreeze. Freeze itself does not check the flag, so repeated calls
        /// are harmless.
        /// </summary>
        public void Freeze() {
            frozen = true;
        }

        /// <summary>
        /// Every public mutator calls this guard, as does AddAbstractOrWrappedType, so any
        /// registration after Freeze throws InvalidOperationException.
        /// </summary>
        void CheckNotFrozen() {
            if (frozen)
            {
                throw new InvalidOperationException("frozen");
            }
        }
        private bool frozen = false;
    }
}
