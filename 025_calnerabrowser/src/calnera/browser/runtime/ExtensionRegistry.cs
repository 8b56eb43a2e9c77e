using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;

namespace calnera.browser.runtime
{
    /// <summary>
    /// One extension point: the objects the plug-ins contribute under its id.
    /// </summary>
    public interface IExtensionPoint
    {
        string Id { get; }

        /// <summary>
        /// Asks every plug-in, in plug-in order, for its extension object and returns those that
        /// are not null.
        /// </summary>
        IList<object> getExtensions();

        /// <summary>One extension per plug-in, in plug-in order; each asks its plug-in when read.</summary>
        IList<IExtension> Extensions { get; }
    }

    /// <summary>
    /// One plug-in's part in an extension point.
    /// </summary>
    public interface IExtension
    {
        IPlugin Plugin { get; }

        /// <summary>The plug-in's extension object for the point; may be null.</summary>
        object getExtensionObject();
    }

    public interface IExtensionRegistry
    {
        IExtensionPoint getExtensionPoint(string extensionPointId);

        /// <summary>The created plug-ins in the order they were created.</summary>
        IList<IPlugin> Plugins { get; }

        /// <summary>The filters the plug-ins contribute.</summary>
        calnera.browser.filter.IFilterRegistry Filter { get; }
    }

    /// <summary>
    /// Serves extension points from a fixed list of plug-ins. Plug-ins that are no
    /// <see cref="IPlugin"/> (service provider plug-ins) are kept as <see cref="ServicePlugins"/>.
    /// </summary>
    public class ExtensionRegistry : IExtensionRegistry
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ExtensionRegistry));

        private readonly List<IPlugin> m_plugins;

        private readonly List<object> m_servicePlugins;

        private readonly List<Assembly> m_assemblies;

        public ExtensionRegistry(IEnumerable<object> plugins, IEnumerable<Assembly> assemblies = null)
        {
            m_plugins = plugins.OfType<IPlugin>().ToList();
            m_servicePlugins = plugins.Where(p => !(p is IPlugin)).ToList();
            m_assemblies = assemblies == null ? new List<Assembly>() : new List<Assembly>(assemblies);
        }

        /// <summary>
        /// The concrete classes of the plug-in assemblies that derive from the base type and have
        /// a parameterless constructor.
        /// </summary>
        public IList<Type> PluginTypes(Type baseType)
        {
            List<Type> result = new List<Type>();
            foreach (Assembly assembly in m_assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                result.AddRange(types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && IsAssignable(baseType, t)
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null));
            }
            return result;
        }

        /// <summary>False also for a type whose base class can't load here (a WPF window under Mono).</summary>
        private static bool IsAssignable(Type baseType, Type type)
        {
            try
            {
                return baseType.IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        public IList<IPlugin> Plugins => m_plugins.AsReadOnly();

        private calnera.browser.filter.IFilterRegistry m_filter;

        public calnera.browser.filter.IFilterRegistry Filter => m_filter ?? (m_filter = new calnera.browser.filter.FilterRegistry(this));

        public IList<object> ServicePlugins => m_servicePlugins.AsReadOnly();

        public IExtensionPoint getExtensionPoint(string extensionPointId)
        {
            return new ExtensionPoint(this, extensionPointId);
        }

        private class ExtensionPoint : IExtensionPoint
        {
            private readonly ExtensionRegistry m_registry;

            public ExtensionPoint(ExtensionRegistry registry, string id)
            {
                m_registry = registry;
                Id = id;
            }

            public string Id { get; }

            public IList<IExtension> Extensions
            {
                get { return m_registry.m_plugins.Select(p => (IExtension)new Extension(p, Id)).ToList(); }
            }

            public IList<object> getExtensions()
            {
                List<object> result = new List<object>();
                foreach (IPlugin plugin in m_registry.m_plugins)
                {
                    object extension;
                    try
                    {
                        extension = plugin.getExtensionObject(Id);
                    }
                    catch (Exception ex)
                    {
                        // One failing plug-in does not keep the others out of the point.
                        Log.Error("Plug-in " + plugin.GetType().FullName + " failed on extension point " + Id, ex);
                        continue;
                    }
                    if (extension != null)
                        result.Add(extension);
                }
                return result;
            }
        }

        private class Extension : IExtension
        {
            private readonly string m_pointId;

            public Extension(IPlugin plugin, string pointId)
            {
                Plugin = plugin;
                m_pointId = pointId;
            }

            public IPlugin Plugin { get; }

            public object getExtensionObject()
            {
                return Plugin.getExtensionObject(m_pointId);
            }
        }
    }
}
