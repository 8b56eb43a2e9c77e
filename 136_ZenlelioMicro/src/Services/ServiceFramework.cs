using System.Collections.Generic;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>A service of the application service provider; services are registered and found under their interface.</summary>
    public interface IService
    {
    }

    /// <summary>A service that hands out one core object.</summary>
    public interface IService<out T> : IService
    {
        T Core { get; }
    }

    /// <summary>Describes one registered service.</summary>
    public sealed class ServiceRegistrationInfo
    {
        public ServiceRegistrationInfo(Type serviceType, Type implementationType)
        {
            this.ServiceType = serviceType;
            this.ImplementationType = implementationType;
        }

        public Type ServiceType { get; }

        public Type ImplementationType { get; }
    }

    /// <summary>Finds the services of the application by their interface.</summary>
    public interface IApplicationServiceProvider
    {
        /// <summary>The service, or null when none is registered.</summary>
        T TryGetService<T>() where T : class, IService;

        /// <summary>The service; throws when none is registered.</summary>
        T GetService<T>() where T : class, IService;

        IEnumerable<ServiceRegistrationInfo> GetServiceRegistrations();

        void Shutdown();
    }

    /// <summary>Options of the application as key and value.</summary>
    public interface ISimpleOptionsService : IService
    {
        /// <summary>The value of the option converted to the type of the default, or the default when the option is not set or does not convert.</summary>
        T GetValue<T>(string key, T defaultValue);
    }

    /// <summary>Creates the logger of a class.</summary>
    public interface ICreateILoggerService : IService
    {
        ILogger GetLogger(Type type);
    }
}

namespace Zenlelio.Micro
{
    using Zenlelio.Micro.Interfaces;

    /// <summary>Holds the service provider of the application.</summary>
    public static class ApplicationServiceProvider
    {
        private static IApplicationServiceProvider instance;

        /// <summary>The provider set by <see cref="InjectApplicationServiceProvider"/>; null before.</summary>
        public static IApplicationServiceProvider Instance => instance;

        public static void InjectApplicationServiceProvider(IApplicationServiceProvider provider)
        {
            instance = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        public static void ClearServiceProvider()
        {
            instance = null;
        }
    }
}

namespace Zenlelio.Micro
{
    using Zenlelio.Micro.Interfaces;

    /// <summary>The options given as a dictionary of texts; values convert with the invariant culture.</summary>
    public class SimpleOptionsService : ISimpleOptionsService
    {
        private readonly Dictionary<string, string> options;

        public SimpleOptionsService(Dictionary<string, string> options)
        {
            this.options = options == null ? new Dictionary<string, string>() : new Dictionary<string, string>(options);
        }

        public T GetValue<T>(string key, T defaultValue)
        {
            if (key == null || !this.options.TryGetValue(key, out var text) || text == null)
            {
                return defaultValue;
            }

            return XStorage.FromString(text, defaultValue);
        }
    }

    /// <summary>Hands out loggers that write nothing.</summary>
    public class CreateNullLoggerService : ICreateILoggerService
    {
        public ILogger GetLogger(Type type) => Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
    }
}

namespace Zenlelio.Micro.Reflection.Loading
{
    using System.Linq;
    using System.Reflection;
    using Zenlelio.Micro.Interfaces;

    /// <summary>
    /// Creates the services an assembly declares with <see cref="RegisterServiceAttribute"/>. A constructor
    /// parameter of a service type is given the service already created or registered for it; services
    /// that wait for others are created once those exist.
    /// </summary>
    public static class ServiceLoader
    {
        public static IDictionary<Type, IService> LoadServices(IEnumerable<Assembly> assemblies, IDictionary<Type, IService> existing)
        {
            var services = new Dictionary<Type, IService>(existing ?? new Dictionary<Type, IService>());
            var pending = assemblies
                .SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetCustomAttributes<RegisterServiceAttribute>(false).Select(attr => (Service: attr.ServiceType, Type: t)))
                .ToList();

            bool progress = true;
            while (pending.Count > 0 && progress)
            {
                progress = false;
                foreach (var entry in pending.ToList())
                {
                    var constructor = entry.Type.GetConstructors()
                        .OrderByDescending(c => c.GetParameters().Length)
                        .FirstOrDefault(c => c.GetParameters().All(p => services.ContainsKey(p.ParameterType)));
                    if (constructor == null)
                    {
                        continue;
                    }

                    var arguments = constructor.GetParameters().Select(p => (object)services[p.ParameterType]).ToArray();
                    services[entry.Service] = (IService)constructor.Invoke(arguments);
                    pending.Remove(entry);
                    progress = true;
                }
            }

            if (pending.Count > 0)
            {
                throw new InvalidOperationException("Services could not be created, their constructor parameters are not registered: " + string.Join(", ", pending.Select(p => p.Type.FullName)));
            }

            return services;
        }
    }
}
