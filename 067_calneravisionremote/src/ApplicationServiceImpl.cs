using System.Reflection;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using calnera.vision.remote.v1;

namespace calnera.vision.remote;

// Service implementations

// === AppService.proto ===
internal class ApplicationServiceImpl : ApplicationService.ApplicationServiceBase
{
    public override Task<Empty> ExecuteCommand(CommandRequest request, ServerCallContext context)
    {
        // This is a dead end of the Grpc API implementation. Not all actions are useful to call via a Grpc context.
        throw new RpcException(
            new Status(
                StatusCode.Unimplemented,
                "Cannot execute given command."));
    }

    /// <summary>
    /// Reports the version of the assembly that holds the generated gRPC contract types, so it
    /// tracks the API definition rather than the host application.
    /// </summary>
    public override Task<VersionResponse> GetApiVersion(Empty request, ServerCallContext context)
    {
        var assemblyVersion = Assembly.GetAssembly(typeof(VersionResponse)).GetName().Version.ToString();
        
        return Task.FromResult(new VersionResponse { Version = assemblyVersion });
    }

    public override Task<VersionResponse> GetAppVersion(Empty request, ServerCallContext context)
    {
        // Fixed string, independent of any assembly version; it has to be kept in step with the
        // application by hand.
        return Task.FromResult(new VersionResponse { Version = "4.6.0" });
    }

    /// <summary>
    /// Returns an empty reply so clients can check that the server is reachable without touching
    /// any document.
    /// </summary>
    public override Task<Empty> Ping(Empty request, ServerCallContext context)
    {
        return Task.FromResult(new Empty());
    }
}
