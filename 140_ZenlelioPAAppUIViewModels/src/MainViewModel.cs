/*
 * Starts the agent connection pipeline when the view is loaded and forwards every connection state
 * it reports to the notification host. LoadAsync subscribes to WhenStateChanged on the dispatcher
 * before calling Start. A failure in either step is logged and reported as false instead of
 * thrown.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;

namespace Zenlelio.PA.App.UI.ViewModels
{
        [RegisterAs(InjectionType.Singleton, typeof(MainViewModel))]
    public class MainViewModel : ViewModelBase, ILoadable
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(MainViewModel));
        private readonly IAgentConnectionPipeline _agentConnectionPipeline;
        private readonly INotificationHost _notificationHost;

        public MainViewModel(
            IAgentConnectionPipeline agentConnectionPipeline,
            INotificationHost notificationHost)
        {
            _agentConnectionPipeline = agentConnectionPipeline ?? throw new ArgumentNullException(nameof(agentConnectionPipeline));
            _notificationHost = notificationHost ?? throw new ArgumentNullException(nameof(notificationHost));
        }

        public Task<bool> LoadAsync(bool firstTime)
        {
            try
            {
                // ObserveOnDispatcher binds to the dispatcher of the calling thread, so LoadAsync
                // must run on the UI thread for PushState to be called there. Subscribing before
                // Start lets states raised while the pipeline starts reach OnStateChanged.
                _agentConnectionPipeline.WhenStateChanged.ObserveOnDispatcher().Subscribe(OnStateChanged);
                _agentConnectionPipeline.Start();
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                Log.Error(e);
                return Task.FromResult(false);
            }
        }

        private void OnStateChanged(IAgentConnectionState state)
        {
            _notificationHost.PushState(state);
        }

        public bool Loaded { get; set; }
    }
}
