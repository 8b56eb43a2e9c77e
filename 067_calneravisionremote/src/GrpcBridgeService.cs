/*
 * Runs the gRPC bridge as an application startup service. Starting only subscribes to the main
 * window's initialization, and the server with all remote services is built and started when that
 * event fires. Stopping unsubscribes, disposes the shared document event notifier and shuts the
 * server down if one was created.
 */
using System;
using calnera.browser.runtime;
using calnera.browser.ui;
using calnera.ImageAbstraction;
using calnera.vision.remote;
using calnera.vision.remote.v1;
using Grpc.Core;
using Grpc.Reflection;
using Grpc.Reflection.V1Alpha;
using Microsoft.Extensions.Logging;

namespace calnera.vision.remote;

public class GrpcBridgeService : IStartupService
{
    private DocumentEventNotifier eventNotifier;
    private Server server;
    private ILogger<GrpcBridgeService> logger;


    public GrpcBridgeService(ILogger<GrpcBridgeService> logger)
    {
        this.logger = logger;
    }
    public Task StartAsync(IProgressMonitor? monitor)
    {
        BrowserUI.MainWindowInitialized += StartConnectionListener;
        return Task.CompletedTask;
    }

    public Task StopAsync()
    {
        BrowserUI.MainWindowInitialized -= StartConnectionListener;
        EventNotifier.Dispose();
        return server?.ShutdownAsync() ?? Task.CompletedTask;
    }

    /// <summary>
    /// Created on first access and disposed in StopAsync; if nothing used it earlier, StopAsync
    /// creates one only to dispose it.
    /// </summary>
    internal DocumentEventNotifier EventNotifier => eventNotifier ??= new();

    private void StartConnectionListener(object sender, EventArgs e)
    {
        try
        {
            // The server listens only on the loopback name on port 17288 without TLS, and the
            // reflection service describes only DocumentService and itself.
            server = new Server
            {
                Services =
                {
                    // --------------- AppService ---------------
                    calnera.vision.remote.v1.ApplicationService.BindService(new ApplicationServiceImpl()),
                    // --------------- DocumentService ---------------
                    calnera.vision.remote.v1.DocumentService.BindService(new DocumentServiceImpl(this)),
                    // --------------- ObjectsService ---------------
                    calnera.vision.remote.v1.ObjectsService.BindService(new ObjectsServiceImpl()),
                    // --------------- Viewer2dService ---------------
                    calnera.vision.remote.v1.Viewer2dService.BindService(new Viewer2dServiceImpl()),
                    // --------------- Viewer3dService ---------------
                    calnera.vision.remote.v1.Viewer3dService.BindService(new Viewer3dServiceImpl()),
                    // --------------- PipelineService ---------------
                    calnera.vision.remote.v1.PipelineService.BindService(new PipelineServiceImpl()), 
                    // --------------- gRPC Services ---------------
                    ServerReflection.BindService(
                        new ReflectionServiceImpl(DocumentService.Descriptor, ServerReflection.Descriptor) 
                    )
                },
                Ports = { new ServerPort("localhost", 17288, ServerCredentials.Insecure) }
            };

            server.Start();
        }
        catch (Exception ex)
        {
            // A failure is only logged and the application keeps running without the bridge;
            // StopAsync still shuts the server down if its construction succeeded.
            logger.Error($"An error occured while starting the server", ex);
        }
    }
}
