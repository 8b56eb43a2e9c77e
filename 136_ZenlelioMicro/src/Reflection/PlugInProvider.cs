using System;
using System.Collections;
using System.Collections.Generic;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>A plug-in type found by the plug-in provider, with the attribute it was found by.</summary>
    public class TypeInformation
    {
        public TypeInformation(Type type, PlugInAttribute attribute)
        {
            Type = type;
            Attribute = attribute;
        }

        public Type Type { get; }

        public PlugInAttribute Attribute { get; }
    }

    /// <summary>Finds the plug-in types of a contract and creates their instances.</summary>
    public interface IPlugInProvider : IService
    {
        IEnumerable<TypeInformation> PlugIns { get; }

        IEnumerable<TypeInformation> GetPlugInTypes(Type contractType);

        T CreatePlugInInstance<T>(TypeInformation typeInfo);

        T CreatePlugInInstance<T>(TypeInformation typeInfo, IEnumerable<object> args);

        IEnumerable<T> CreatePlugInInstances<T>(IEnumerable<TypeInformation> typeInfos, IEnumerable<object> args = null) where T : class;

        void InitializePlugIns(Type contractType, IList plugIns);

        void UninitializePlugIns(IList plugIns);
    }

    /// <summary>Creates the plug-ins of a contract.</summary>
    public interface IPlugInResolver : IService
    {
        IEnumerable<TPlugIn> ResolvePlugIns<TPlugIn>();
    }
}

namespace Zenlelio.Micro.Reflection
{
    using System;
    using System.Linq;

    public static class PlugInProviderExtensions
    {
        /// <summary>An instance of the plug-in of the contract registered under the key; null when there is none (or no provider).</summary>
        public static T InstanceFromPlugInKey<T>(this IPlugInProvider provider, Type contractType, string key) where T : class
        {
            TypeInformation typeInfo = provider?.GetPlugInTypes(contractType).FirstOrDefault(t => t.Attribute != null && t.Attribute.IsOfKey(key));
            return typeInfo == null ? null : provider.CreatePlugInInstance<T>(typeInfo);
        }
    }
}
