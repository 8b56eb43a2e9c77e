using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Imaging.ImageLibInfrastructure
{
    internal class ImageLibServiceProvider : IApplicationServiceProvider
    {
        /// <summary>
        /// One instance per interface type. A null value can be registered, and TryGetService then
        /// reports it as missing.
        /// </summary>
        private readonly Dictionary<Type, IService> services = new Dictionary<Type, IService>();

        /// <summary>
        /// Creates all services which are needed for ImageLib. This functions must be called
        /// before any other function of the ImageLib is called and can only be called once per AppDomain.
        /// </summary>
        /// <param name="options"></param>
        public void CreateServices(Dictionary<string, string> options)
        {
            // Add throws on duplicate keys, so calling this a second time on the same provider
            // fails.
            services.Add(typeof(IObjectNamespaceService), new ObjectNamespaceDictionary(new NullPluginProviderService()));       
            services.Add(typeof(IUriResolverService), new UriResolverService(new NullPluginProviderService()));
            services.Add(typeof(IMemoryManagerService), new MemoryManagerService());
            services.Add(typeof(ICreateILoggerService), new CreateNullLoggerService());

            services.Add(typeof(IFileTypeInfoPoolService), SimpleFileTypeInfoPoolService.WithStandardTypes());
            services.Add(typeof(ISimpleOptionsService), new SimpleOptionsService(options));
            services.Add(typeof(IPyramidHandlerOptionsService), new PyramidHandlerOptionsService());

            // Registered with an explicit null. GetService of IEnvironmentService therefore
            // throws, and TryGetService returns null.
            services.Add(typeof(IEnvironmentService), null);
            var pluginProvider = new NullPluginProviderService();
            // The same instance serves both plugin interfaces.
            services.Add(typeof(IPlugInProvider), pluginProvider);
            services.Add(typeof(IPlugInResolver), pluginProvider);
            services.Add(typeof(IClassFactoryService), new ImageLibClassFactoryService());
            services.Add(typeof(IDisplayPixelCreatorFactory), new DisplayPixelCreatorBaseFactory());
            services.Add(typeof(IHeapInfoProvider), new HeapInfoProvider());
        }

        public T TryGetService<T>() where T : class, IService
        {
            IService service;
            // Unknown types, null entries and entries of the wrong type all yield null.
            return (services.TryGetValue(typeof(T), out service) ? service : null) as T;
        }

        public T GetService<T>() where T : class, IService
        {
            T service = TryGetService<T>();
            if (service == null)
            {
                // invalid use of service provider. put another debug breakpoint at the nullthrow to get the informations about the code which called 
                // GetService with an invalid service interface
                System.Diagnostics.Debugger.Break();
            }
            return service ?? throw new InvalidOperationException();
        }

        public IEnumerable<ServiceRegistrationInfo> GetServiceRegistrations()
        {
            return Enumerable.Empty<ServiceRegistrationInfo>();
        }

        public void Shutdown()
        {
            // Components will take care of their own cleanup.
        }

        /// <summary>
        /// Registers a service for a given interface at the service provider.
        /// </summary>
        /// <typeparam name="TServiceInterface">An interface public by ImageLib. This interface has to 
        /// inherit from IService</typeparam>
        /// <param name="service">An object which implements the interface specified by TServiceInterface</param>
        public void RegisterService<TServiceInterface>(TServiceInterface service)
            where TServiceInterface : IService
        {
            // Only checked at runtime, because the constraint also allows classes. Registering an
            // existing key replaces its entry.
            if (!typeof(TServiceInterface).IsInterface)
            {
                throw new ArgumentException("Generic type argument needs to be an interface!");
            }
            services[typeof(TServiceInterface)] = service;
        }
    }
}
