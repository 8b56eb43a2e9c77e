using System;
using System.Linq;
using System.Reflection;
using calnera.vision.remote.v1;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Xunit;

namespace Remote.Tests
{
    public class GrpcApplicationServiceTests
    {
        // A remote client reaches the program's application service over loopback: ping, the
        // application and API versions, and the refusal of commands.
        // The program binds its own (internal) implementation; the test takes it from the assembly.
        private static ApplicationService.ApplicationServiceBase ProgramApplicationService() =>
            (ApplicationService.ApplicationServiceBase)Activator.CreateInstance(
                Assembly.Load("calnera.vision.remote").GetType("calnera.vision.remote.ApplicationServiceImpl"), true);

        [Fact]
        public void Client_pings_and_reads_versions_and_commands_are_refused()
        {
            var server = new Server
            {
                Services = { ApplicationService.BindService(ProgramApplicationService()) },
                Ports = { new ServerPort("localhost", ServerPort.PickUnused, ServerCredentials.Insecure) },
            };
            server.Start();
            var channel = new Channel("localhost", server.Ports.Single().BoundPort, ChannelCredentials.Insecure);
            try
            {
                var client = new ApplicationService.ApplicationServiceClient(channel);

                client.Ping(new Empty());
                Assert.Equal("4.6.0", client.GetAppVersion(new Empty()).Version);
                Assert.Equal(typeof(VersionResponse).Assembly.GetName().Version.ToString(), client.GetApiVersion(new Empty()).Version);
                var refused = Assert.Throws<RpcException>(() => client.ExecuteCommand(new CommandRequest()));
                Assert.Equal(StatusCode.Unimplemented, refused.StatusCode);
            }
            finally
            {
                channel.ShutdownAsync().Wait();
                server.ShutdownAsync().Wait();
            }
        }
    }
}
