/*
 * Exposes the scriptable properties of one operation type by name, using reflection once at
 * construction. CreatePropertyDictionary maps each public property carrying ScriptableAttribute to
 * its PropertyInfo, keyed by the attribute's Name or, when that is empty, by the property's own
 * name. Every query, get and set goes through that map, and only the value getter and setter use
 * the operation argument.
 */
namespace calnera.analysis.core
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using calnera.analysis.design;

    public class OperationScriptingSupport : IOperationScriptingSupport
    {
        public OperationScriptingSupport(Type operationType)
        {
            // A null type is rejected before any reflection happens.
            OperationType = operationType ?? throw new ArgumentNullException(nameof(operationType));

            CreatePropertyDictionary();
        }

        public Type OperationType { get; }

        /// <summary>
        /// Appends names to the caller's collection without clearing it.
        /// </summary>
        public virtual void EnumerateProperties(Operation operation, ICollection<string> names)
        {
            foreach (var key in m_properties.Keys)
            {
                names.Add(key);
            }
        }

        public virtual bool HasProperty(Operation operation, string name)
        {
            return m_properties.ContainsKey(name);
        }

        public virtual bool CanReadProperty(Operation operation, string name)
        {
            // Unknown names give false here instead of the exception GetPropertyType throws.
            return (m_properties.TryGetValue(name, out PropertyInfo? info)) && info.CanRead;
        }

        public virtual bool CanWritePropeprty(Operation operation, string name)
        {
            return (m_properties.TryGetValue(name, out PropertyInfo? info)) && info.CanWrite;
        }

        public virtual Type GetPropertyType(Operation operation, string name)
        {
            if (!m_properties.TryGetValue(name, out PropertyInfo? info))
            {
                throw new InvalidOperationException("Unknown property");
            }

            return info.PropertyType;
        }

        public virtual object GetPropertyValue(Operation operation, string name)
        {
            if (operation == null)
            {
                throw new ArgumentException("Invalid target object");
            }

            if (!m_properties.TryGetValue(name, out PropertyInfo? info))
            {
                throw new InvalidOperationException("Unknown property");
            }

            // The instance must be of OperationType or a subclass, otherwise reflection throws;
            // value-type results come back boxed.
            return info.GetValue(operation, null);
        }

        public virtual void SetPropertyValue(Operation operation, string name, object? value)
        {
            if (operation == null)
            {
                throw new ArgumentException("Invalid target object");
            }

            if (!m_properties.TryGetValue(name, out PropertyInfo? info))
            {
                throw new InvalidOperationException("Unknown property");
            }

            // The value is not converted: it must be assignable to the property type, or
            // reflection throws.
            info.SetValue(operation, value, null);
        }

        private void CreatePropertyDictionary()
        {
            PropertyInfo[] pis = OperationType.GetProperties();

            foreach (var pi in pis)
            {
                ScriptableAttribute? attr = (ScriptableAttribute?)Attribute.GetCustomAttribute(pi, typeof(ScriptableAttribute));
                if (attr != null)
                {
                    if (!string.IsNullOrEmpty(attr.Name))
                    {
                        // Names are case-sensitive keys, and Add throws on a duplicate, so two
                        // properties with the same scripted name make the constructor fail.
                        m_properties.Add(attr.Name, pi);
                    }
                    else
                    {
                        m_properties.Add(pi.Name, pi);
                    }
                }
            }
        }

        private readonly Dictionary<string, PropertyInfo> m_properties = new Dictionary<string, PropertyInfo>();
    }
}
