/*
 * Serves as both plug-in provider and resolver when there are no plug-ins: listing, resolving and
 * batch creation all return empty sequences, and the initialize and uninitialize calls do nothing.
 * The two single-instance creators still build the type named in the TypeInformation through
 * Activator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Imaging.ImageLibInfrastructure
{
    /// <summary>
    /// base service when no plugin provider service is defined for application
    /// </summary>
    class NullPluginProviderService : IPlugInProvider, IPlugInResolver
    {
        public IEnumerable<TypeInformation> PlugIns { get; } = Enumerable.Empty<TypeInformation>();

        public IEnumerable<TypeInformation> GetPlugInTypes(Type contractType)
        {
            return Enumerable.Empty<TypeInformation>();
        }

        public T CreatePlugInInstance<T>(TypeInformation typeInfo)
        {
            // Needs a public parameterless constructor on typeInfo.Type, and the cast throws if
            // the created object is not a T.
            return (T)Activator.CreateInstance(typeInfo.Type);
        }


        T IPlugInProvider.CreatePlugInInstance<T>(TypeInformation typeInfo, IEnumerable<object> args)
        {
            // args is copied into an array to select the constructor, so it must not be null.
            return (T)Activator.CreateInstance(typeInfo.Type, args.ToArray());
        }

        /// <summary>
        /// Returns nothing even when typeInfos is not empty, unlike the single-instance creators.
        /// </summary>
        public IEnumerable<T> CreatePlugInInstances<T>(IEnumerable<TypeInformation> typeInfos, IEnumerable<object> args = null) where T : class
        {
            return Enumerable.Empty<T>();
        }


        public void InitializePlugIns(Type contractType, IList plugIns)
        {
        }

        public void UninitializePlugIns(IList plugIns)
        {
        }

        IEnumerable<TPlugIn> IPlugInResolver.ResolvePlugIns<TPlugIn>()
        {
            return Enumerable.Empty<TPlugIn>();
        }
    }
}
