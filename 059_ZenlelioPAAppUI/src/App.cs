using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Autofac;
using NLog;
using Zenlelio.PA.App.UI.Dependencies;
using Zenlelio.PA.App.UI.ViewModels;
using Zenlelio.PA.App.UI.ViewModels.Dependencies;
using Zenlelio.PA.App.UI.ViewModels.Features.Legal;
using Zenlelio.PA.App.UI.ViewModels.Features.Settings;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;
using Zenlelio.PA.Infrastructure.SignalR.Client;
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
using Zenlelio.PA.Infrastructure.SignalR.Client.Core;
using Zenlelio.PA.Infrastructure.SignalR.Client.Environment;
using Zenlelio.PA.Infrastructure.SignalR.Client.Extensions;
using Zenlelio.PA.Shared.Resources;
using Zenlelio.PA.Toolkit.Common.Registry;

namespace Zenlelio.PA.App.UI
{
    /// <summary>
    /// The tray application. It builds the container from the [RegisterAs] classes of the view
    /// model and UI assemblies plus the agent API client (the hub on this machine, its port read
    /// from the registry), creates MainViewModel and loads it; the notification host then shows
    /// the tray icon. The application runs until it is shut down explicitly.
    /// </summary>
    public class App : Application
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(App));

        public IContainer Container { get; private set; }

        [STAThread]
        public static void Main()
        {
            var app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Container = BuildContainer(typeof(MainViewModel).Assembly, typeof(App).Assembly);
            var main = Container.Resolve<MainViewModel>();
            Container.Resolve<ILoader>().LoadAsync(main).ContinueWith(t =>
            {
                if (t.IsFaulted || !t.Result)
                    Log.Error(t.Exception, "The tray application could not be loaded.");
            });
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Container?.Dispose();
            base.OnExit(e);
        }

        public static IContainer BuildContainer(params Assembly[] assemblies)
        {
            var builder = new ContainerBuilder();
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract))
            {
                foreach (var registration in type.GetCustomAttributes<RegisterAsAttribute>(false))
                {
                    var entry = builder.RegisterType(type).As(registration.ServiceType);
                    switch (registration.InjectionType)
                    {
                        case InjectionType.Singleton:
                            entry.SingleInstance();
                            break;
                        case InjectionType.Scope:
                            entry.InstancePerLifetimeScope();
                            break;
                        default:
                            entry.InstancePerDependency();
                            break;
                    }
                }
            }

            builder.RegisterType<RegistryManager>().As<IRegistryManager>().SingleInstance();
            builder.Register(c => (IServiceProvider)c.Resolve<ILifetimeScope>()).As<IServiceProvider>();

            // The services of the view models whose classes carry no [RegisterAs].
            builder.RegisterType<Loader>().As<ILoader>().SingleInstance();
            builder.RegisterType<AgentController>().As<IAgentController>().SingleInstance();
            builder.RegisterType<LegalPermissionManager>().As<ILegalPermissionManager>().SingleInstance();
            builder.RegisterType<TimeoutTimerFactory>().As<ITimeoutTimerFactory>().SingleInstance();
            builder.RegisterType<WindowService>().As<IWindowService>().SingleInstance();
            builder.RegisterType<WindowComposer>().As<IWindowComposer>().SingleInstance();
            builder.RegisterType<ViewModelMappings>().As<IViewModelMappingProvider>().SingleInstance();
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            builder.RegisterType<FileDialogService>().As<IFileDialogService>().SingleInstance();
            builder.RegisterType<UserInterfaceSettings>().As<IUserInterfaceSettings>().SingleInstance();
            builder.RegisterType<UserChoiceManager>().As<IUserChoiceManager>().SingleInstance();

            // The agent's tray API: https on 127.0.0.1, port published by the agent in the registry.
            builder.RegisterInstance(new HubConnectionSettings { Scheme = Uri.UriSchemeHttps, Host = "127.0.0.1" }).As<IHubConnectionSettings>();
            builder.RegisterInstance(new ServerPortListener(TimeSpan.FromSeconds(1))).As<IServerPortListener>();
            builder.RegisterInstance(new LogBinder(Infrastructure.SignalR.Client.Core.TraceLevel.All)).As<IHubConnectionBinder>();
            builder.RegisterInstance(new CertificateBinder(Constants.Communication.ClientThumbPrint)).As<IHubConnectionBinder>();
            builder.RegisterType<HubConnectionReceivedMediator>().As<IHubConnectionReceivedBroadcaster>().As<IHubConnectionReceivedListener>().SingleInstance();
            builder.RegisterType<HubConnectionHubMessageListener>().As<IHubConnectionHubMessageListener>().SingleInstance();
            builder.RegisterType<HubConnectionMessageBaseListener>().As<IHubConnectionMessageBaseListener>().SingleInstance();
            builder.RegisterType<HubConnectionManager>().As<IHubConnectionManager>().SingleInstance();
            builder.RegisterType<HubConnectionFactory>().As<IHubConnectionFactory>().SingleInstance();
            builder.RegisterType<DefaultTransportProvider>().As<IHubTransportProvider>().SingleInstance();
            builder.RegisterInstance(new TrayIconApiClientFactorySettings());
            builder.RegisterType<TrayIconApiClientFactory>().As<ITrayIconApiClientFactory>().SingleInstance();

            return builder.Build();
        }
    }
}
