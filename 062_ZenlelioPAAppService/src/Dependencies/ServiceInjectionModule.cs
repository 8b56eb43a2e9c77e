/*
 * Registers the service's components with an Autofac container: SignalR hubs found in the assembly
 * holding TrayIconHub, the agent and hub host, client and thing factories, registry sessions,
 * updater and OTAC installation parts, file upload and post-processing, log history and settings
 * IO. Most services are container-wide singletons. The two client factories and IThingClient live
 * once per lifetime scope, and registry sessions are created anew for each resolve. IThingClient
 * is not built by type but by a delegate that asks IThingClientFactory when the scope first
 * requests it.
 */
using Autofac;
using Autofac.Integration.SignalR;
using NLog;
using System;
using System.Reflection;
using Zenlelio.PA.App.Service.Modules.Updater;
using Zenlelio.PA.Infrastructure.SignalR.Server;
using Zenlelio.PA.Infrastructure.SignalR.Server.Hubs;
using Zenlelio.PA.Infrastructure.SignalR.Server.Security;
using Zenlelio.PA.Infrastructure.SignalR.Server.Services;
using Zenlelio.PA.Shared.Resources;
using Zenlelio.PA.Toolkit.Common.Registry;
using Zenlelio.PA.TWX.Shared;
using Zenlelio.PA.TWX.Shared.Domain.Services.Quararex;
using Zenlelio.PA.TWX.Shared.FileUploadQueueModule;
using Zenlelio.PA.TWX.Shared.Helpers;
using Zenlelio.PA.TWX.Shared.Quararex;
using Zenlelio.PA.App.Service.Dependencies.SignalR;
using Microsoft.Win32;

namespace Zenlelio.PA.App.Service.Dependencies
{
    // --------------------------------------------------------------------------------------------
    public class ServiceInjectionModule : Autofac.Module
    {
        // ------------------------------------------------------------------------
        private static readonly ILogger Log = LogManager.GetLogger("ServiceInjectionModule");

        // -------------------------------------------------------------------------------
        protected override void Load(ContainerBuilder builder)
        {
            // Register signalr stuff
            builder.RegisterHubs(typeof(TrayIconHub).Assembly);
            
            // Registered as their own concrete types with Autofac's default per-dependency
            // lifetime, so each resolve builds a fresh instance and callers must ask for
            // ZenlelioAgent or SignalRHubHost themselves, not an interface.
            builder.RegisterType<ZenlelioAgent>();
            builder.RegisterType<SignalRHubHost>();
            // One instance for the whole container, so every hub and service taking this interface
            // shares the same object and whatever it holds.
            builder.RegisterType<SignalRConnectionManagerProvider>().As<ISignalRConnectionManagerProvider>().SingleInstance();
            builder.RegisterType<TrayHubIntegration>().As<ITrayHubIntegration>().SingleInstance();
            builder.RegisterType<ZDTHubIntegration>().As<IZDTHubIntegration>().SingleInstance();
            builder.RegisterType<FileUploadQueue>().As<IFileUploadQueue>().SingleInstance();
            // Both client factories live once per lifetime scope, not as singletons. A singleton
            // that depends on one receives the instance from the scope it was built in, which is
            // the root container.
            builder.RegisterType<ThingClientFactory>().As<IThingClientFactory>().InstancePerLifetimeScope();
            builder.RegisterType<TwxClientFactory>().As<ITwxClientFactory>().InstancePerLifetimeScope();
            builder.RegisterType<ZenlelioClientManager>().As<IZenlelioClientManager>().SingleInstance();
            builder.RegisterType<ThingFactory>().As<IThingFactory>().SingleInstance();
            builder.RegisterType<QuararexClientConfigurator>().As<IClientConfiguratorProvider>().SingleInstance();

            //Registry management and agent specific settings
            builder.RegisterType<RegistrySession>().As<IRegistrySession>().InstancePerDependency();
  
            builder.RegisterType<SafeModeHandler>().As<ISafeModeHandler>().SingleInstance();

            builder.RegisterType<Updater>().As<IUpdater>().SingleInstance();

            builder.RegisterType<UpdaterFactory>().As<IUpdaterFactory>().SingleInstance();

            builder.RegisterType<TimeoutTimerFactory>().As<ITimeoutTimerFactory>().SingleInstance();

            // Register the default certificate provider
            builder.Register(context => new DefaultCertificateProvider("af241d4dc34b66aaf5e52b3d3ffdd5104fb0fe53")).
                As<ICertificateProvider>();

            //Register namespace file stuff
            builder.RegisterType<PostProcessor>().As<IPostProcessor>().SingleInstance();
            builder.RegisterType<FileUploadWorker>().As<IFileUploadWorker>().SingleInstance();

            //Register the logHistory manager
            builder.RegisterType<LogHistoryManager>().As<ILogHistoryManager>().SingleInstance();

            //Quararex
            builder.RegisterType<QuararexHelper>().As<IQuararexHelper>().SingleInstance();

            builder.RegisterType<PostStepExecutorFactory>()
                .As<IPostStepExecutorFactory>()
                .SingleInstance();
            // Both executors are registered under the same IPostStepExecutor service. Resolving
            // IEnumerable<IPostStepExecutor> yields the two in this order, while resolving a
            // single IPostStepExecutor returns the last one registered, PostStepUpdateLogExecutor,
            // so reordering or adding lines changes that default.
            builder.RegisterType<PostStepDeleteExecutor>().As<IPostStepExecutor>().SingleInstance();
            builder.RegisterType<PostStepUpdateLogExecutor>().As<IPostStepExecutor>().SingleInstance();

            // OTAC
            builder.RegisterType<UpdateSignatureProvider>().As<IUpdateSignatureProvider>()
                .SingleInstance();
            // Every OTAC part is a singleton, so any state one of them keeps, for example
            // OTACFileMap or BackupManager, is shared by all consumers for the life of the
            // container.
            builder.RegisterType<OTACInstaller>().As<IOTACInstaller>().SingleInstance();
            builder.RegisterType<VersionHelper>().As<IVersionHelper>().SingleInstance();
            builder.RegisterType<OTACPackageExtractor>().As<IOTACPackageExtractor>().SingleInstance();
            builder.RegisterType<OTACValidator>().As<IOTACValidator>().SingleInstance();
            builder.RegisterType<CertificateValidator>().As<ICertificateValidator>().SingleInstance();
            builder.RegisterType<OTACFileMap>().As<IOTACFileMap>().SingleInstance();
            builder.RegisterType<BackupManager>().As<IBackupManager>().SingleInstance();

            //Register app settings io - someone might like to mock this
            builder.RegisterType<AppSettingsIO>().As<IAppSettingsIO>().SingleInstance();

            // The client is built by the factory at resolve time. Any exception is logged as a
            // warning and rethrown, since the container rejects a null result: resolving
            // IThingClient then fails with the factory's exception as its cause, for example when
            // the registry state leaves no client available.
            builder.Register(context =>
            {
                try
                {
                    // Resolved through the requesting context, so the factory comes from the same
                    // lifetime scope as the client being built.
                    var factory = context.Resolve<IThingClientFactory>();
                    return factory.Create();
                }
                catch (Exception e)
                {
                    Log.Warn(e,
                        "Failed to compose {Name}. This may be normal because of the client not beeing available depending on registry states.",
                        nameof(IThingClientFactory));
                    // A bare throw keeps the factory's original stack trace for whoever resolved
                    // IThingClient.
                    throw;
                }
            }).As<IThingClient>().InstancePerLifetimeScope();

            base.Load(builder);
        }
    }
}
