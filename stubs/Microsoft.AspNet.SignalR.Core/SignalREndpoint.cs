// Stand-in for the ASP.NET SignalR 2 server (see Api.cs): the protocol endpoint mapped by
// app.MapSignalR(), the connection registry and the hub dispatcher.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    /// <summary>One client connection: its queued messages, numbered, and the hubs it joined.</summary>
    internal sealed class ClientConnection
    {
        private readonly List<KeyValuePair<long, string>> _messages = new List<KeyValuePair<long, string>>();
        private long _lastId;
        private TaskCompletionSource<bool> _signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public ClientConnection(string id, IEnumerable<string> hubs)
        {
            Id = id;
            Hubs = new HashSet<string>(hubs, StringComparer.OrdinalIgnoreCase);
        }

        public string Id { get; }
        public HashSet<string> Hubs { get; }
        public bool Closed { get; private set; }

        public void Enqueue(string json)
        {
            lock (_messages)
            {
                _messages.Add(new KeyValuePair<long, string>(++_lastId, json));
                if (_messages.Count > 1000) _messages.RemoveAt(0);
                _signal.TrySetResult(true);
                _signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        public long Cursor
        {
            get { lock (_messages) return _lastId; }
        }

        /// <summary>Messages after the cursor; waits up to the timeout when there are none.</summary>
        public async Task<KeyValuePair<long, List<string>>> ReadAsync(long after, TimeSpan timeout, CancellationToken token)
        {
            Task wait;
            lock (_messages)
            {
                var pending = _messages.Where(m => m.Key > after).ToList();
                if (pending.Count > 0 || Closed)
                    return new KeyValuePair<long, List<string>>(_lastId, pending.Select(m => m.Value).ToList());
                wait = _signal.Task;
            }
            await Task.WhenAny(wait, Task.Delay(timeout, token)).ConfigureAwait(false);
            lock (_messages)
                return new KeyValuePair<long, List<string>>(_lastId, _messages.Where(m => m.Key > after).Select(m => m.Value).ToList());
        }

        public void Close()
        {
            lock (_messages)
            {
                Closed = true;
                _signal.TrySetResult(true);
            }
        }
    }

    internal sealed class ConnectionManager : IConnectionManager
    {
        internal static readonly ConcurrentDictionary<string, ClientConnection> Connections = new ConcurrentDictionary<string, ClientConnection>();

        public IHubContext GetHubContext(string hubName) => new HubContext(hubName);

        public IHubContext GetHubContext<T>() where T : IHub => new HubContext(HubCatalog.NameOf(typeof(T)));

        internal static void Send(string hubName, IEnumerable<ClientConnection> targets, string method, object[] args)
        {
            var json = JsonConvert.SerializeObject(new { H = hubName, M = method, A = args });
            foreach (var connection in targets)
                connection.Enqueue(json);
        }
    }

    internal sealed class HubContext : IHubContext
    {
        public HubContext(string hubName)
        {
            Clients = new HubClients(hubName, null);
        }

        public IHubConnectionContext<dynamic> Clients { get; }
    }

    internal sealed class HubClients : IHubCallerConnectionContext<object>
    {
        private readonly string _hubName;
        private readonly string _callerId;

        public HubClients(string hubName, string callerId)
        {
            _hubName = hubName;
            _callerId = callerId;
        }

        private IEnumerable<ClientConnection> InHub => ConnectionManager.Connections.Values.Where(c => !c.Closed && c.Hubs.Contains(_hubName));

        public object All => new ClientProxy(_hubName, () => InHub);
        public object Caller => new ClientProxy(_hubName, () => InHub.Where(c => c.Id == _callerId));
        public object Others => new ClientProxy(_hubName, () => InHub.Where(c => c.Id != _callerId));
        public object Client(string connectionId) => new ClientProxy(_hubName, () => InHub.Where(c => c.Id == connectionId));
        public object AllExcept(params string[] excludeConnectionIds) => new ClientProxy(_hubName, () => InHub.Where(c => !excludeConnectionIds.Contains(c.Id)));
    }

    /// <summary>clients.Method(args) queues {"H","M","A"} for each target connection.</summary>
    internal sealed class ClientProxy : DynamicObject
    {
        private readonly string _hubName;
        private readonly Func<IEnumerable<ClientConnection>> _targets;

        public ClientProxy(string hubName, Func<IEnumerable<ClientConnection>> targets)
        {
            _hubName = hubName;
            _targets = targets;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            ConnectionManager.Send(_hubName, _targets().ToList(), binder.Name, args);
            result = Task.FromResult(0);
            return true;
        }
    }

    internal static class HubCatalog
    {
        public static string NameOf(Type hubType) => hubType.GetCustomAttribute<HubNameAttribute>()?.HubName ?? hubType.Name;

        public static HubDescriptor Find(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                {
                    if (type.IsAbstract || !typeof(IHub).IsAssignableFrom(type)) continue;
                    if (string.Equals(NameOf(type), name, StringComparison.OrdinalIgnoreCase))
                        return new HubDescriptor { Name = NameOf(type), HubType = type };
                }
            }
            return null;
        }
    }

    internal sealed class OwinRequest : IRequest
    {
        public OwinRequest(IDictionary<string, object> environment)
        {
            Environment = environment;
            var headers = environment.TryGetValue("owin.RequestHeaders", out var h) ? (IDictionary<string, string[]>)h : new Dictionary<string, string[]>();
            Headers = headers.ToDictionary(k => k.Key, k => string.Join(",", k.Value), StringComparer.OrdinalIgnoreCase);
            QueryString = ParseForm((string)environment["owin.RequestQueryString"]);
            Url = environment.TryGetValue("host.Url", out var url) ? (Uri)url : null;
        }

        public Uri Url { get; }
        public IDictionary<string, object> Environment { get; }
        public IDictionary<string, string> Headers { get; }
        public IDictionary<string, string> QueryString { get; }

        internal static IDictionary<string, string> ParseForm(string text)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in (text ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var index = part.IndexOf('=');
                var key = Uri.UnescapeDataString((index < 0 ? part : part.Substring(0, index)).Replace('+', ' '));
                var value = index < 0 ? string.Empty : Uri.UnescapeDataString(part.Substring(index + 1).Replace('+', ' '));
                result[key] = value;
            }
            return result;
        }
    }

    internal sealed class InvokerContext : IHubIncomingInvokerContext
    {
        public IHub Hub { get; set; }
        public MethodDescriptor MethodDescriptor { get; set; }
        public IList<object> Args { get; set; }
    }

    /// <summary>The /signalr endpoint: the server side of the SignalR 2 client protocol.</summary>
    internal sealed class SignalREndpoint
    {
        private static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(10);
        private readonly HubConfiguration _configuration;

        public SignalREndpoint(HubConfiguration configuration)
        {
            _configuration = configuration ?? new HubConfiguration();
        }

        private IDependencyResolver Resolver => _configuration.Resolver ?? GlobalHost.DependencyResolver;

        public async Task<bool> HandleAsync(IDictionary<string, object> env, string path)
        {
            var request = new OwinRequest(env);
            var query = request.QueryString;
            var action = path.Trim('/').ToLowerInvariant();
            var cancel = env.TryGetValue("owin.CallCancelled", out var c) ? (CancellationToken)c : CancellationToken.None;

            switch (action)
            {
                case "negotiate":
                {
                    var hubs = ReadHubs(query);
                    if (hubs == null || !Authorize(hubs, request)) return await Forbidden(env);
                    var id = Guid.NewGuid().ToString();
                    ConnectionManager.Connections[id] = new ClientConnection(id, hubs.Select(h => h.Name));
                    await WriteJson(env, new
                    {
                        Url = "/signalr",
                        ConnectionToken = id,
                        ConnectionId = id,
                        KeepAliveTimeout = (double?)null,
                        DisconnectTimeout = 30.0,
                        ConnectionTimeout = 110.0,
                        TryWebSockets = false,
                        ProtocolVersion = query.TryGetValue("clientProtocol", out var protocol) ? protocol : "2.1",
                        TransportConnectTimeout = 5.0,
                        LongPollDelay = 0.0
                    });
                    return true;
                }
                case "ping":
                    await WriteJson(env, new { Response = "pong" });
                    return true;
            }

            if (!query.TryGetValue("connectionToken", out var token) || !ConnectionManager.Connections.TryGetValue(token, out var connection))
                return await Forbidden(env);

            var hubDescriptors = connection.Hubs.Select(HubCatalog.Find).Where(h => h != null).ToList();
            if (!Authorize(hubDescriptors, request)) return await Forbidden(env);
            var transport = query.TryGetValue("transport", out var t) ? t : "longPolling";

            switch (action)
            {
                case "connect":
                case "reconnect":
                    if (transport == "serverSentEvents")
                    {
                        await StreamEvents(env, connection, action == "connect", cancel);
                        return true;
                    }
                    if (action == "connect")
                    {
                        await WriteJson(env, new { C = connection.Cursor.ToString(), S = 1, M = new object[0] });
                        return true;
                    }
                    goto case "poll";
                case "poll":
                {
                    long.TryParse(query.TryGetValue("messageId", out var m) ? m : null, out var after);
                    var read = await connection.ReadAsync(after, PollTimeout, cancel).ConfigureAwait(false);
                    await WriteRaw(env, "application/json; charset=UTF-8", Frame(read.Key, read.Value, false));
                    return true;
                }
                case "start":
                    foreach (var hub in hubDescriptors)
                        await InvokeLifetime(hub, connection, request, h => h.OnConnected());
                    await WriteJson(env, new { Response = "started" });
                    return true;
                case "send":
                {
                    var form = OwinRequest.ParseForm(await new StreamReader((Stream)env["owin.RequestBody"], Encoding.UTF8).ReadToEndAsync().ConfigureAwait(false));
                    var data = JObject.Parse(form["data"]);
                    var result = await Invoke(data, connection, request).ConfigureAwait(false);
                    await WriteRaw(env, "application/json; charset=UTF-8", result.ToString(Formatting.None));
                    return true;
                }
                case "abort":
                    connection.Close();
                    ConnectionManager.Connections.TryRemove(connection.Id, out _);
                    foreach (var hub in hubDescriptors)
                        await InvokeLifetime(hub, connection, request, h => h.OnDisconnected(true));
                    await WriteRaw(env, "text/plain", string.Empty);
                    return true;
            }
            return false;
        }

        private static List<HubDescriptor> ReadHubs(IDictionary<string, string> query)
        {
            if (!query.TryGetValue("connectionData", out var data) || string.IsNullOrEmpty(data)) return new List<HubDescriptor>();
            var result = new List<HubDescriptor>();
            foreach (var item in JArray.Parse(data))
            {
                var hub = HubCatalog.Find((string)(item["Name"] ?? item["name"]));
                if (hub == null) return null;
                result.Add(hub);
            }
            return result;
        }

        private static bool Authorize(IEnumerable<HubDescriptor> hubs, IRequest request)
        {
            foreach (var hub in hubs)
                foreach (var attribute in hub.HubType.GetCustomAttributes(true).OfType<IAuthorizeHubConnection>())
                    if (!attribute.AuthorizeHubConnection(hub, request))
                        return false;
            return true;
        }

        private IHub Activate(HubDescriptor descriptor, ClientConnection connection, IRequest request)
        {
            var hub = (IHub)Resolver.GetService(descriptor.HubType);
            if (hub == null)
            {
                var constructor = descriptor.HubType.GetConstructors().OrderByDescending(ci => ci.GetParameters().Length).First();
                var args = constructor.GetParameters().Select(p => Resolver.GetService(p.ParameterType)).ToArray();
                hub = (IHub)constructor.Invoke(args);
            }
            hub.Context = new HubCallerContext(request, connection.Id);
            hub.Clients = new HubClients(descriptor.Name, connection.Id);
            return hub;
        }

        private async Task InvokeLifetime(HubDescriptor descriptor, ClientConnection connection, IRequest request, Func<IHub, Task> call)
        {
            var hub = Activate(descriptor, connection, request);
            try
            {
                await call(hub).ConfigureAwait(false);
            }
            finally
            {
                hub.Dispose();
            }
        }

        private async Task<JObject> Invoke(JObject data, ClientConnection connection, IRequest request)
        {
            var id = (string)data["I"];
            var response = new JObject { ["I"] = id };
            try
            {
                var descriptor = HubCatalog.Find((string)data["H"]) ?? throw new InvalidOperationException($"'{data["H"]}' Hub could not be resolved.");
                var args = (JArray)data["A"] ?? new JArray();
                var method = descriptor.HubType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                                 .FirstOrDefault(mi => string.Equals(mi.Name, (string)data["M"], StringComparison.OrdinalIgnoreCase) && mi.GetParameters().Length == args.Count && mi.DeclaringType != typeof(object))
                             ?? throw new InvalidOperationException($"'{data["M"]}' method could not be resolved on hub '{descriptor.Name}'.");
                var values = method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray();
                var hub = Activate(descriptor, connection, request);
                try
                {
                    var context = new InvokerContext { Hub = hub, Args = values, MethodDescriptor = new MethodDescriptor { Name = method.Name, Hub = descriptor, Method = method } };
                    foreach (var attribute in descriptor.HubType.GetCustomAttributes(true).OfType<IAuthorizeHubMethodInvocation>())
                        if (!attribute.AuthorizeHubMethodInvocation(context, false))
                            throw new UnauthorizedAccessException($"Caller is not authorized to invoke the {method.Name} method on {descriptor.Name}.");

                    object result;
                    try
                    {
                        result = method.Invoke(hub, values);
                    }
                    catch (TargetInvocationException ex)
                    {
                        throw ex.InnerException ?? ex;
                    }
                    if (result is Task task)
                    {
                        await task.ConfigureAwait(false);
                        var resultProperty = task.GetType().GetProperty("Result");
                        result = task.GetType().IsGenericType && resultProperty != null && resultProperty.PropertyType.Name != "VoidTaskResult" ? resultProperty.GetValue(task) : null;
                    }
                    if (method.ReturnType != typeof(void) && method.ReturnType != typeof(Task))
                        response["R"] = result == null ? JValue.CreateNull() : JToken.FromObject(result);
                }
                finally
                {
                    hub.Dispose();
                }
            }
            catch (Exception ex)
            {
                response["E"] = _configuration.EnableDetailedErrors ? ex.Message : "There was an error invoking Hub method.";
            }
            return response;
        }

        private static string Frame(long cursor, IEnumerable<string> messages, bool initialize)
        {
            var builder = new StringBuilder();
            builder.Append("{\"C\":\"").Append(cursor).Append('"');
            if (initialize) builder.Append(",\"S\":1");
            builder.Append(",\"M\":[").Append(string.Join(",", messages)).Append("]}");
            return builder.ToString();
        }

        private static async Task StreamEvents(IDictionary<string, object> env, ClientConnection connection, bool initialize, CancellationToken cancel)
        {
            ((IDictionary<string, string[]>)env["owin.ResponseHeaders"])["Content-Type"] = new[] { "text/event-stream" };
            var body = (Stream)env["owin.ResponseBody"];
            async Task Write(string text)
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                await body.WriteAsync(bytes, 0, bytes.Length, cancel).ConfigureAwait(false);
                await body.FlushAsync(cancel).ConfigureAwait(false);
            }

            var cursor = connection.Cursor;
            await Write("data: initialized\n\n").ConfigureAwait(false);
            if (initialize)
                await Write("data: " + Frame(cursor, new string[0], true) + "\n\n").ConfigureAwait(false);
            while (!connection.Closed && !cancel.IsCancellationRequested)
            {
                var read = await connection.ReadAsync(cursor, PollTimeout, cancel).ConfigureAwait(false);
                if (read.Value.Count == 0)
                {
                    await Write("data: {}\n\n").ConfigureAwait(false);
                    continue;
                }
                cursor = read.Key;
                await Write("data: " + Frame(cursor, read.Value, false) + "\n\n").ConfigureAwait(false);
            }
        }

        private static Task WriteJson(IDictionary<string, object> env, object value) =>
            WriteRaw(env, "application/json; charset=UTF-8", JsonConvert.SerializeObject(value));

        private static async Task WriteRaw(IDictionary<string, object> env, string contentType, string text)
        {
            ((IDictionary<string, string[]>)env["owin.ResponseHeaders"])["Content-Type"] = new[] { contentType };
            var bytes = Encoding.UTF8.GetBytes(text);
            var body = (Stream)env["owin.ResponseBody"];
            await body.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
        }

        private static Task<bool> Forbidden(IDictionary<string, object> env)
        {
            env["owin.ResponseStatusCode"] = 403;
            return Task.FromResult(true);
        }
    }
}

namespace Owin
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public static class OwinExtensions
    {
        public static IAppBuilder MapSignalR(this IAppBuilder builder) => builder.MapSignalR(new HubConfiguration());

        /// <summary>Serves the SignalR protocol under /signalr.</summary>
        public static IAppBuilder MapSignalR(this IAppBuilder builder, HubConfiguration configuration)
        {
            var endpoint = new SignalREndpoint(configuration);
            Func<AppFunc, AppFunc> middleware = next => async env =>
            {
                var path = (string)env["owin.RequestPath"];
                if (path.StartsWith("/signalr", StringComparison.OrdinalIgnoreCase)
                    && await endpoint.HandleAsync(env, path.Substring("/signalr".Length)).ConfigureAwait(false))
                    return;
                await next(env).ConfigureAwait(false);
            };
            return builder.Use(middleware);
        }
    }
}
