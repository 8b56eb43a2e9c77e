using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>Entry class for clients which forgot to initialize the ApplicationFramework.</summary>
    public static class ImageLib
    {
        /// <summary>
        /// Initializes an the AppplicationFramework based on a default ImageLib environment.
        /// The method must be called only once.
        /// </summary>
        public static void Init()
        {
            // The cast selects the Dictionary overload and passes no options.
            Init((Dictionary<string, string>)null);
        }

        public static void Init([MaybeNull] Dictionary<string, string> options)
        {
            var serviceProvider = new ImageLibInfrastructure.ImageLibServiceProvider();
            // The provider is injected before the services are created, so services constructed in
            // CreateServices can already resolve ApplicationServiceProvider.Instance. For example,
            // PyramidHandlerOptionsService relies on this.
            ApplicationServiceProvider.InjectApplicationServiceProvider(serviceProvider);
            serviceProvider.CreateServices(options);
        }

        /// <summary>
        /// Registers a service for a given interface at the ImageLib service provider.
        /// </summary>
        /// <typeparam name="TServiceInterface">An interface public by ImageLib. This interface has to 
        /// inherit from IService</typeparam>
        /// <param name="service">An object which implements the interface specified by TServiceInterface</param>
        public static void RegisterService<TServiceInterface>(TServiceInterface service)
            where TServiceInterface : Zenlelio.Micro.Interfaces.IService
        {
            // Fails when Init has not run, or when another provider type has been injected.
            var provider = ApplicationServiceProvider.Instance as ImageLibInfrastructure.ImageLibServiceProvider;
            if (provider == null)
            {
                throw new InvalidOperationException("Cannot access ServiceProvider. Call ImageLib.Init first!");
            }

            provider.RegisterService(service);
        }        

        public static void UnInit()
        {
            // Clears the global provider. After this, Init must be called again before the library
            // is used.
            ApplicationServiceProvider.ClearServiceProvider();
        }
    }
}
