/*
 * Exposes the selected filter's parameters to scripting as if they were ordinary properties of a
 * FilterOperation, next to the ones the base class provides. Enumeration and HasProperty ask the
 * base class first. Type, read, write, get and set look for a filter parameter first and fall back
 * to the base class only when no parameter has that name. Every lookup goes through GetProperties,
 * so it sees the live property array of whichever filter is currently selected.
 */
using System.Collections.Generic;

using analysisoperations.filter2d;

using calnera.browser;

using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.core
{
    public class FilterOperationScriptingSupport : OperationScriptingSupport
    {
        public FilterOperationScriptingSupport(Type operationType)
            : base(operationType)
        {
        }

        public override void EnumerateProperties(Operation operation, ICollection<string> names)
        {
            base.EnumerateProperties(operation, names);
            FilterOperation filterOperation = operation as FilterOperation;
            if (filterOperation != null)
            {
                var props = filterOperation.GetProperties();
                foreach (var prop in props)
                {
                    names.Add(prop.Name);
                }
            }
        }

        public override bool HasProperty(Operation operation, string name)
        {
            if (base.HasProperty(operation, name))
                return true;
            FilterOperation filterOperation = operation as FilterOperation;
            if (filterOperation != null)
            {
                var props = filterOperation.GetProperties();
                return props.Any(x => x.Name == name);
            }
            return false;
        }

        /// <summary>
        /// The type comes from the current value's runtime type, not from a declared type.
        /// </summary>
        public override Type GetPropertyType(Operation operation, string name)
        {
            Property prop;
            if (TryGetProperty(operation, name, out prop))
                return prop.Value.GetType();
            return base.GetPropertyType(operation, name);
        }

        public override bool CanReadProperty(Operation operation, string name)
        {
            Property prop;
            if (TryGetProperty(operation, name, out prop))
                return true;
            return base.CanReadProperty(operation, name);
        }

        /// <summary>
        /// Filter parameters are writable unless marked ReadOnly.
        /// </summary>
        public override bool CanWritePropeprty(Operation operation, string name)
        {
            Property prop;
            if (TryGetProperty(operation, name, out prop))
                return !prop.ReadOnly;
            return base.CanWritePropeprty(operation, name);
        }

        public override object GetPropertyValue(Operation operation, string name)
        {
            Property prop;
            if (TryGetProperty(operation, name, out prop))
                return prop.Value;
            return base.GetPropertyValue(operation, name);
        }

        /// <summary>
        /// Writes into the live property array, so the next Run or SaveSettings uses the new value.
        /// </summary>
        public override void SetPropertyValue(Operation operation, string name, object value)
        {
            Property prop;
            if (TryGetProperty(operation, name, out prop))
            {
                prop.Value = value;
                return;
            }
            base.SetPropertyValue(operation, name, value);
        }


        /// <summary>
        /// Finds the first parameter with exactly this name; for any other operation type the
        /// property is null and the result is false.
        /// </summary>
        private bool TryGetProperty(Operation operation, string name, out Property property)
        {
            property = null;
            FilterOperation filterOperation = operation as FilterOperation;
            if (filterOperation != null)
            {
                var props = filterOperation.GetProperties();
                property = props.FirstOrDefault(x => x.Name == name);
            }
            return property != null;
        }
    }
}
