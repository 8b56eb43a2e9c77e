using System;
namespace Zenlelio.Micro.Reflection
{
    /// <summary>Marks a class as a plug-in of the given contract; the plug-in provider finds it by this attribute.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class PlugInAttribute : Attribute
    {
        public PlugInAttribute(Type plugInType)
            : this(plugInType, null)
        {
        }

        public PlugInAttribute(Type plugInType, string key)
        {
            this.PlugInType = plugInType;
            this.Key = key;
        }

        /// <summary>The contract the plug-in implements.</summary>
        public Type PlugInType { get; }

        /// <summary>The name the plug-in is registered under.</summary>
        public string Key { get; }

        /// <summary>True when the plug-in is registered under the key (compared without case).</summary>
        public bool IsOfKey(string key)
        {
            return string.Equals(Key, key, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Marks a class as the implementation of a service; the service loader registers it under the given contract.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class RegisterServiceAttribute : Attribute
    {
        public RegisterServiceAttribute(Type serviceType)
        {
            this.ServiceType = serviceType;
        }

        public Type ServiceType { get; }
    }

    /// <summary>Marks a type as part of the scripting interface.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class ScriptingAPIAttribute : Attribute
    {
    }
}
