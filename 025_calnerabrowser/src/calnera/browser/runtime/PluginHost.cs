using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using calnera.browser.gradients;
using calnera.browser.preferences;
using calnera.ImageAbstraction;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace calnera.browser.runtime
{
    /// <summary>
    /// Starts and stops the plug-in runtime: loads the plug-in assemblies, creates every plug-in,
    /// builds one service container from the service-provider plug-ins, starts the startup
    /// services and serves the extension points through <see cref="Browser.ExtensionRegistry"/>.
    /// </summary>
    public class PluginHost : ILicenseFileProvider
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(PluginHost));

        private readonly IProduct m_product;
        private readonly string m_preferencesFile;
        private ServiceProvider m_serviceProvider;
        private List<IStartupService> m_startedServices = new List<IStartupService>();
        private List<string> m_pluginDirectories = new List<string>();

        public PluginHost(IProduct product, string preferencesFile)
        {
            m_product = product;
            m_preferencesFile = preferencesFile;
        }

        /// <summary>The plug-ins in the order they were created.</summary>
        public IList<object> Plugins { get; private set; } = new List<object>();

        /// <summary>Plug-in type names (full or short) or assembly names that are not created.</summary>
        public ICollection<string> DisabledPlugins { get; set; } = new List<string>();

        /// <summary>
        /// When not empty, only plug-in types (full or short name) or assemblies named here are
        /// created.
        /// </summary>
        public ICollection<string> EnabledPlugins { get; set; } = new List<string>();

        /// <summary>
        /// Loads the plug-ins found in the directories, builds the services and starts them.
        /// </summary>
        public void Start(IEnumerable<string> pluginDirectories, IProgressMonitor monitor)
        {
            Browser.Product = m_product;
            Browser.PluginHandler = this;
            m_pluginDirectories = pluginDirectories.ToList();
            Browser.PreferencesService = new FilePreferencesService(m_preferencesFile);
            Browser.LocationService = new UserLocationService(Browser.PreferencesService, AppDomain.CurrentDomain.BaseDirectory,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "calnera"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "calnera"));
            // The plug-ins keep their files in the data folder from their creation on, and File/Import
            // offers the working folder as its destination (a first start has neither).
            Directory.CreateDirectory(Browser.LocationService.DataPath);
            Directory.CreateDirectory(Browser.LocationService.WorkingPath);

            List<Assembly> assemblies = LoadAssemblies(m_pluginDirectories);
            Plugins = CreatePlugins(assemblies);
            Browser.ExtensionRegistry = new ExtensionRegistry(Plugins, assemblies);

            ServiceCollection services = new ServiceCollection();
            services.AddSingleton<ILoggerFactory>(LogManager.GetLoggerFactory());
            services.AddSingleton(typeof(ILogger<>), typeof(Logger<>));
            services.AddSingleton<IProduct>(m_product);
            services.AddSingleton<IPreferencesService>(Browser.PreferencesService);
            services.AddSingleton<IExtensionRegistry>(Browser.ExtensionRegistry);
            services.AddSingleton<ILocationService>(Browser.LocationService);
            services.AddSingleton<IDocumentHandler>(Browser.DocumentHandler);
            services.AddSingleton<IFeatureToggleService>(new PreferencesFeatureToggleService(Browser.PreferencesService));
            services.AddSingleton<IApplicationLifetime>(new ApplicationLifetime());
            services.AddSingleton<IImageFormatService>(new ImageFormatService());
            services.AddSingleton<IGradientRegistry>(Browser.GradientRegistry);
            foreach (IServiceProviderPlugin plugin in Plugins.OfType<IServiceProviderPlugin>())
            {
                try
                {
                    plugin.ConfigureServices(services);
                }
                catch (Exception ex)
                {
                    Log.Error("Plug-in " + plugin.GetType().FullName + " failed to configure its services", ex);
                }
            }
            m_serviceProvider = services.BuildServiceProvider();
            Browser.ServiceProvider = m_serviceProvider;

            foreach (IStartupService service in m_serviceProvider.GetServices<IStartupService>())
            {
                try
                {
                    service.StartAsync(monitor).GetAwaiter().GetResult();
                    m_startedServices.Add(service);
                }
                catch (Exception ex)
                {
                    Log.Error("Startup service " + service.GetType().FullName + " failed to start", ex);
                }
            }
        }

        /// <summary>
        /// Raises <see cref="Browser.Shutdown"/>, stops the started services in reverse order and
        /// disposes the service container.
        /// </summary>
        public void Stop()
        {
            Browser.OnShutdown();
            for (int i = m_startedServices.Count - 1; i >= 0; i--)
            {
                try
                {
                    m_startedServices[i].StopAsync().GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    Log.Error("Startup service " + m_startedServices[i].GetType().FullName + " failed to stop", ex);
                }
            }
            m_startedServices.Clear();
            m_serviceProvider?.Dispose();
            m_serviceProvider = null;
            Browser.ServiceProvider = null;
        }

        /// <summary>
        /// The legal-notes files of the plug-in folders: each "&lt;name&gt; LegalNotes.rtf" or ".txt"
        /// file is listed under its name.
        /// </summary>
        public IEnumerable<LicenseFile> GetLicenseFiles()
        {
            const string suffix = " LegalNotes";
            return m_pluginDirectories.Where(Directory.Exists)
                .SelectMany(directory => Directory.GetFiles(directory, "*" + suffix + ".*"))
                .Where(file => Path.GetExtension(file).Equals(".rtf", StringComparison.OrdinalIgnoreCase) || Path.GetExtension(file).Equals(".txt", StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(file => file, StringComparer.OrdinalIgnoreCase)
                .Select(file => new LicenseFile(Path.GetFileNameWithoutExtension(file).Substring(0, Path.GetFileNameWithoutExtension(file).Length - suffix.Length), file))
                .ToList();
        }

        /// <summary>
        /// Loads every assembly in the directories that references calnera.browser (the plug-in
        /// contract). Assemblies already loaded are taken as they are.
        /// </summary>
        public static List<Assembly> LoadAssemblies(IEnumerable<string> directories)
        {
            string contract = typeof(IPlugin).Assembly.GetName().Name;
            Dictionary<string, Assembly> loaded = AppDomain.CurrentDomain.GetAssemblies()
                .GroupBy(a => a.GetName().Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
            List<Assembly> result = new List<Assembly>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string directory in directories)
            {
                if (!Directory.Exists(directory))
                    continue;
                foreach (string file in Directory.GetFiles(directory, "*.dll").Concat(Directory.GetFiles(directory, "*.exe")).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    AssemblyName name;
                    try
                    {
                        name = AssemblyName.GetAssemblyName(file);
                    }
                    catch (BadImageFormatException)
                    {
                        continue; // a native library
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Could not read " + file, ex);
                        continue;
                    }
                    if (!seen.Add(name.Name))
                        continue;
                    try
                    {
                        Assembly assembly = loaded.TryGetValue(name.Name, out Assembly known) ? known : Assembly.LoadFrom(file);
                        if (assembly.GetReferencedAssemblies().Any(r => string.Equals(r.Name, contract, StringComparison.OrdinalIgnoreCase)))
                            result.Add(assembly);
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Could not load " + file, ex);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Creates one instance of every concrete class with a parameterless constructor that is
        /// an <see cref="IPlugin"/> or an <see cref="IServiceProviderPlugin"/> or carries a
        /// <see cref="PluginFeatureAttribute"/> (a provider plug-in of an extension point), ordered by the
        /// feature number of its <see cref="PluginFeatureAttribute"/> (none first), then by name.
        /// </summary>
        public IList<object> CreatePlugins(IEnumerable<Assembly> assemblies)
        {
            List<Type> types = new List<Type>();
            foreach (Assembly assembly in assemblies)
            {
                Type[] found;
                try
                {
                    found = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // Types whose dependencies are missing stay out; the others load.
                    Log.Warn("Some types of " + assembly.GetName().Name + " could not be loaded", ex.LoaderExceptions.FirstOrDefault());
                    found = ex.Types.Where(t => t != null).ToArray();
                }
                types.AddRange(found.Where(IsWanted).Where(IsPluginType));
            }

            List<object> plugins = new List<object>();
            foreach (Type type in types.OrderBy(FeatureOrder).ThenBy(t => t.FullName, StringComparer.Ordinal))
            {
                try
                {
                    plugins.Add(Activator.CreateInstance(type, true));
                }
                catch (Exception ex)
                {
                    Log.Error("Could not create plug-in " + type.FullName, ex);
                }
            }
            return plugins;
        }

        private static bool IsPluginType(Type type)
        {
            try
            {
                return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                    && (typeof(IPlugin).IsAssignableFrom(type) || typeof(IServiceProviderPlugin).IsAssignableFrom(type) || type.IsDefined(typeof(PluginFeatureAttribute), false))
                    && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
            }
            catch (TypeLoadException ex)
            {
                // A type whose fields need an assembly the runtime lacks (WPF under Mono) is no
                // plug-in that can run here.
                Log.Warn("Type " + type.FullName + " could not be loaded", ex);
                return false;
            }
        }

        private bool IsWanted(Type type)
        {
            bool Named(ICollection<string> names) => names.Contains(type.FullName) || names.Contains(type.Name) || names.Contains(type.Assembly.GetName().Name);
            if (DisabledPlugins != null && Named(DisabledPlugins))
                return false;
            return EnabledPlugins == null || EnabledPlugins.Count == 0 || Named(EnabledPlugins);
        }

        private static int FeatureOrder(Type type)
        {
            int? number = type.GetCustomAttributes(typeof(PluginFeatureAttribute), false)
                .Cast<PluginFeatureAttribute>()
                .Select(a => a.FeatureNumber)
                .Where(n => n.HasValue)
                .Min();
            return number ?? -1;
        }
    }
}
