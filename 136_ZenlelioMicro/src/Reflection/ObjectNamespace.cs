using System;
using System.Collections.Generic;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>The named objects the application publishes, looked up by metadata paths of the form "/Name/rest".</summary>
    public interface IObjectNamespaceService : IService
    {
        bool ContainsKey(string key);

        object this[string key] { get; set; }
    }
}

namespace Zenlelio.Micro
{
    /// <summary>
    /// The objects published by name (<see cref="IObjectNamespaceService"/>). The registered
    /// service is the instance; without a service provider the process has one of its own.
    /// </summary>
    public class ObjectNamespaceDictionary : Dictionary<string, object>, IObjectNamespaceService
    {
        private static readonly ObjectNamespaceDictionary ProcessInstance = new ObjectNamespaceDictionary(null);

        public ObjectNamespaceDictionary(IPlugInProvider plugInProvider)
            : base(StringComparer.Ordinal)
        {
            PlugInProvider = plugInProvider;
        }

        /// <summary>The plug-in provider the dictionary was made with.</summary>
        public IPlugInProvider PlugInProvider { get; }

        public static ObjectNamespaceDictionary Instance
        {
            get
            {
                return ApplicationServiceProvider.Instance?.TryGetService<IObjectNamespaceService>() as ObjectNamespaceDictionary ?? ProcessInstance;
            }
        }
    }
}

namespace Zenlelio.Micro.Reflection
{
    /// <summary>Thrown when no plug-in or service of a needed contract is registered.</summary>
    [Serializable]
    public class MissingPlugInException : Exception
    {
        public MissingPlugInException()
        {
        }

        public MissingPlugInException(string message)
            : base(message)
        {
        }

        public MissingPlugInException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
