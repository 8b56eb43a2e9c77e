// Stand-in for the ASP.NET SignalR 2 server (Microsoft.AspNet.SignalR.Core), which is not served
// here. It holds the hub API the agent's hubs use (Hub, GlobalHost, dependency resolver,
// AuthorizeAttribute, hub contexts) and, in SignalREndpoint.cs, a small server side of the
// SignalR 2 protocol (negotiate, longPolling and serverSentEvents, start, send, abort, ping)
// that the Microsoft.AspNet.SignalR.Client 2.4 package talks to.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;

namespace Microsoft.AspNet.SignalR
{
    public interface IRequest
    {
        Uri Url { get; }
        IDictionary<string, object> Environment { get; }
        IDictionary<string, string> Headers { get; }
        IDictionary<string, string> QueryString { get; }
    }

    public class HubCallerContext
    {
        public HubCallerContext(IRequest request, string connectionId)
        {
            Request = request;
            ConnectionId = connectionId;
        }

        public string ConnectionId { get; }
        public IRequest Request { get; }
    }

    public abstract class Hub : IHub
    {
        public HubCallerContext Context { get; set; }

        /// <summary>Calls on Clients.All / Clients.Caller / Clients.Others reach the connected clients.</summary>
        public IHubCallerConnectionContext<dynamic> Clients { get; set; }

        public virtual Task OnConnected() => Task.FromResult(0);

        public virtual Task OnDisconnected(bool stopCalled) => Task.FromResult(0);

        public virtual Task OnReconnected() => Task.FromResult(0);

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class HubConfiguration
    {
        public bool EnableDetailedErrors { get; set; }
        public IDependencyResolver Resolver { get; set; }
    }

    public interface IDependencyResolver : IDisposable
    {
        object GetService(Type serviceType);
        IEnumerable<object> GetServices(Type serviceType);
        void Register(Type serviceType, Func<object> activator);
        void Register(Type serviceType, IEnumerable<Func<object>> activators);
    }

    /// <summary>Holds registered factories; the connection manager is registered by default.</summary>
    public class DefaultDependencyResolver : IDependencyResolver
    {
        private readonly ConcurrentDictionary<Type, IList<Func<object>>> _resolvers = new ConcurrentDictionary<Type, IList<Func<object>>>();

        public DefaultDependencyResolver()
        {
            var connectionManager = new ConnectionManager();
            Register(typeof(IConnectionManager), () => connectionManager);
        }

        public virtual object GetService(Type serviceType)
        {
            return _resolvers.TryGetValue(serviceType, out var activators) && activators.Count > 0 ? activators[activators.Count - 1]() : null;
        }

        public virtual IEnumerable<object> GetServices(Type serviceType)
        {
            return _resolvers.TryGetValue(serviceType, out var activators) ? activators.Select(a => a()).ToList() : null;
        }

        public virtual void Register(Type serviceType, Func<object> activator)
        {
            _resolvers[serviceType] = new List<Func<object>> { activator };
        }

        public virtual void Register(Type serviceType, IEnumerable<Func<object>> activators)
        {
            _resolvers[serviceType] = activators.ToList();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public static class DependencyResolverExtensions
    {
        public static T Resolve<T>(this IDependencyResolver resolver) => (T)resolver.GetService(typeof(T));

        public static object Resolve(this IDependencyResolver resolver, Type type) => resolver.GetService(type);

        public static IEnumerable<T> ResolveAll<T>(this IDependencyResolver resolver) => (resolver.GetServices(typeof(T)) ?? Enumerable.Empty<object>()).Cast<T>();
    }

    public static class GlobalHost
    {
        private static IDependencyResolver _resolver = new DefaultDependencyResolver();

        public static IDependencyResolver DependencyResolver
        {
            get => _resolver;
            set => _resolver = value ?? throw new ArgumentNullException(nameof(value));
        }

        public static IConnectionManager ConnectionManager => DependencyResolver.Resolve<IConnectionManager>();
    }

    /// <summary>Hub-level authorization: checked when a client connects and on every hub method call.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class AuthorizeAttribute : Attribute, IAuthorizeHubConnection, IAuthorizeHubMethodInvocation
    {
        public virtual bool AuthorizeHubConnection(HubDescriptor hubDescriptor, IRequest request) => true;

        public virtual bool AuthorizeHubMethodInvocation(IHubIncomingInvokerContext hubIncomingInvokerContext, bool appliesToMethod) => true;
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public interface IHub : IDisposable
    {
        HubCallerContext Context { get; set; }
        IHubCallerConnectionContext<dynamic> Clients { get; set; }
        Task OnConnected();
        Task OnDisconnected(bool stopCalled);
        Task OnReconnected();
    }

    public interface IHubConnectionContext<T>
    {
        T All { get; }
        T Client(string connectionId);
        T AllExcept(params string[] excludeConnectionIds);
    }

    public interface IHubCallerConnectionContext<T> : IHubConnectionContext<T>
    {
        T Caller { get; }
        T Others { get; }
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            HubName = hubName;
        }

        public string HubName { get; }
    }

    public class HubDescriptor
    {
        public string Name { get; set; }
        public Type HubType { get; set; }
    }

    public class MethodDescriptor
    {
        public string Name { get; set; }
        public HubDescriptor Hub { get; set; }
        public System.Reflection.MethodInfo Method { get; set; }
    }

    public interface IHubIncomingInvokerContext
    {
        IHub Hub { get; }
        MethodDescriptor MethodDescriptor { get; }
        IList<object> Args { get; }
    }

    public interface IAuthorizeHubConnection
    {
        bool AuthorizeHubConnection(HubDescriptor hubDescriptor, IRequest request);
    }

    public interface IAuthorizeHubMethodInvocation
    {
        bool AuthorizeHubMethodInvocation(IHubIncomingInvokerContext hubIncomingInvokerContext, bool appliesToMethod);
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager
    {
        IHubContext GetHubContext(string hubName);
        IHubContext GetHubContext<T>() where T : IHub;
    }
}
