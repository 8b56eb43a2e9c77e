using System.Threading.Tasks;
using calnera.vision.remote.v1;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Xunit;

namespace Remote.Tests
{
    public class GrpcDocumentServiceTests
    {
        private sealed class OpenDocuments : DocumentService.DocumentServiceBase
        {
            public override Task<DocumentInfoList> GetAllOpenDocuments(Empty request, ServerCallContext context)
            {
                var list = new DocumentInfoList();
                list.Documents.Add(new DocumentInfo
                {
                    Document = new DocumentReference { FilePath = "/data/a.czi" },
                    Scopes = { new ScopeInfo { Name = "scene 1", SizeX = 0.5, Width = 640, Height = 480, Channels = 3, PixelType = PixelType.PixelTypeUint16 } },
                });
                return Task.FromResult(list);
            }
        }

        // The remote service's stubs over Grpc.Core: a client lists the open documents of a server.
        [Fact]
        public void Client_lists_open_documents_over_grpc()
        {
            var server = new Server { Services = { DocumentService.BindService(new OpenDocuments()) } };
            int port = server.Ports.Add(new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure));
            server.Start();
            var channel = new Channel("127.0.0.1", port, ChannelCredentials.Insecure);
            try
            {
                var client = new DocumentService.DocumentServiceClient(channel);
                var list = client.GetAllOpenDocuments(new Empty());
                var document = Assert.Single(list.Documents);
                Assert.Equal("/data/a.czi", document.Document.FilePath);
                Assert.Equal(PixelType.PixelTypeUint16, document.Scopes[0].PixelType);
                Assert.Equal(480, document.Scopes[0].Height);

                var ex = Assert.Throws<RpcException>(() => client.SupportsOpenCZI(new Empty()));
                Assert.Equal(StatusCode.Unimplemented, ex.StatusCode);
            }
            finally
            {
                channel.ShutdownAsync().Wait();
                server.ShutdownAsync().Wait();
            }
        }
    }
}
