/*
 * Hosts the notification window and shows pushed connection states one at a time. PushState
 * subscribes the host to whichever close, settings, show and hide streams a state offers, then
 * queues it. A background loop started in the constructor polls that queue every 100 ms. It
 * displays each state through the visualizer, the NotificationPanel property and the state's
 * OnStatePushed hook. A state that implements IDeferredComplete holds the loop until it emits
 * WhenCompleted, so later states wait behind it. Tray left clicks open and show this window, and
 * double clicks open the settings window.
 */
#region Resources

using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification.States;
using Zenlelio.PA.App.UI.ViewModels.Features.Settings;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;

#endregion

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    [RegisterAs(InjectionType.Singleton, typeof(INotificationHost))]
    public class NotificationHostViewModel : WindowViewModel, INotificationHost
    {
        private readonly IAgentConnectionVisualizer _connectionVisualizer;
        private readonly SettingsWindowViewModel _settingsWindowViewModel;
        private readonly IWindowService _windowService;
        private ITrayIconController _trayController;
        private IAgentConnectionState _notificationPanel;
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger("NotificationHostViewModel");
        /// <summary>
        /// Shared between PushState callers and ProcessLoop, and every access locks on the queue
        /// itself.
        /// </summary>
        private Queue<IAgentConnectionState> _processingQueue = new Queue<IAgentConnectionState>();

        public NotificationHostViewModel(IWindowService windowService,
            ITrayIconController trayIconController,
            IAgentConnectionVisualizer connectionVisualizer,
            Shared.ILoader loader,
            SettingsWindowViewModel settingsWindowViewModel)
            : base(loader, windowService)
        {
            _windowService = windowService;
            _trayController = trayIconController;
            _connectionVisualizer = connectionVisualizer;
            _settingsWindowViewModel = settingsWindowViewModel;

            // The loop never ends, so its task is discarded and it runs for the life of this
            // singleton.
            Task.Run(ProcessLoop);

            // ObserveOnDispatcher captures the dispatcher of the subscribing thread, so the click
            // handlers run on the dispatcher of the thread that builds this host.
            _trayController.WhenLeftClicked
                .ObserveOnDispatcher()
                .Subscribe(OnLeftClicked);
            _trayController.WhenDoubleClicked
                .ObserveOnDispatcher()
                .Subscribe(OnSettingsRequested);

            _trayController.Show();
        }

        public ITrayIconController TrayController
        {
            get => _trayController;
            set => SetValue(ref _trayController, value);
        }

        /// <summary>
        /// Nothing needs loading, so this always reports success.
        /// </summary>
        public override Task<bool> LoadAsync(bool firstTime)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Binding comes before enqueueing, so requests the state raises while still queued already
        /// reach the host. Pushing the same instance twice subscribes twice, and each of its events
        /// then runs the handlers twice.
        /// </summary>
        public void PushState(IAgentConnectionState state)
        {
            BindState(state);
            lock (_processingQueue)
            {
                _processingQueue.Enqueue(state);
            }
        }

        /// <summary>
        /// The type tests are independent, so one state can get all four subscriptions.
        /// ServiceActivationState gets close and settings through its base, plus show and hide. The
        /// handlers run on the dispatcher of whichever thread called PushState.
        /// </summary>
        private void BindState(IAgentConnectionState state)
        {
            if (state is IInteractiveConnectionState interactiveState)
            {
                interactiveState.WhenCloseRequested
                    .ObserveOnDispatcher()
                    .Subscribe(OnCloseRequested);

                interactiveState.WhenSettingsRequested
                    .ObserveOnDispatcher()
                    .Subscribe(OnSettingsRequested);
            }

            if (state is IVisionRequest visionRequest)
            {
                visionRequest.WhenVisibleRequested
                    .ObserveOnDispatcher()
                    .Subscribe(OnVisibleRequested);
            }

            if (state is IHideRequest hideRequest)
            {
                hideRequest.WhenHideRequested
                    .ObserveOnDispatcher()
                    .Subscribe(OnHideRequested);
            }
        }

        private void OnHideRequested(IHideRequest obj)
        {
            Log.Debug("OnHideRequested called.");
            Hide();
        }

        private void OnVisibleRequested(IVisionRequest obj)
        {
            Log.Debug("OnVisibleRequested called.");
            Show();
        }

        public IAgentConnectionState NotificationPanel
        {
            get => _notificationPanel;
            set => SetValue(ref _notificationPanel, value);
        }

        /// <summary>
        /// Handles a settings button press in a state. The overload below handles a tray double
        /// click, and both open the same settings window.
        /// </summary>
        private void OnSettingsRequested(IInteractiveConnectionState obj)
        {
            OpenSettings();
        }

        private void OpenSettings()
        {
            Log.Debug("Opening settings because the user requested it.");
            
            var settingsWindow = _settingsWindowViewModel;

            // The same injected settings view model is opened every time, and the open task is
            // discarded.
            _ = _windowService.OpenAsync(new OpenConfiguration(false), settingsWindow);
        }

        private void OnCloseRequested(IInteractiveConnectionState obj)
        {
            Log.Debug("Closing the host because the user requested it.");
            Hide();
        }

        public void Hide()
        {
            IsVisible = false;
        }

        /// <summary>
        /// Opens this host through the window service, then marks it visible once that completes.
        /// </summary>
        private async void OnLeftClicked(ITrayIconController obj)
        {
            await _windowService.OpenAsync(new OpenConfiguration(false), this);
            IsVisible = true;
        }

        /// <summary>
        /// Each pass waits 100 ms and takes at most one state. If two states are pushed together,
        /// the first shows after about 100 ms and the second after about 200 ms.
        /// </summary>
        private async Task ProcessLoop()
        {
            while (true)
            {
                await Task.Delay(100);
                IAgentConnectionState state = null;
                lock (_processingQueue)
                {
                    if (_processingQueue.Count != 0)
                    {
                        state = _processingQueue.Dequeue();
                    }
                }
                if (state != null)
                {
                    Log.Debug("Processing current state of type {Type}", state.GetType());
                    if (state is IDeferredComplete deferredComplete)
                    {
                        Log.Debug("State implements {Type}. Waiting for {Name} event.", typeof(IDeferredComplete), nameof(IDeferredComplete.WhenCompleted));
                        var tcs = new TaskCompletionSource<IAgentConnectionState>();

                        // Subscribing before DisplayState matters because the subject keeps no
                        // history. A completion raised during OnStatePushed would otherwise be
                        // missed.
                        deferredComplete.WhenCompleted.Subscribe( completedState =>
                        {
                            Log.Debug("Completion event occured. Proceeding with queue.");
                            tcs.TrySetResult(completedState); 
                        });
                        
                        DisplayState(state);
                        Log.Debug("Waiting for state to be completed.");
                        // Until WhenCompleted emits, every later state stays queued, and if it
                        // never emits, none of them are displayed.
                        await tcs.Task;
                        // Skips the plain DisplayState below, which has already run for this
                        // state.
                        continue;
                    }
                    DisplayState(state);
                }
            }
        }

        /// <summary>
        /// Runs on the loop's worker thread, not the dispatcher. The icon and panel are updated
        /// before OnStatePushed, so the hook runs with this state already set as NotificationPanel.
        /// </summary>
        private void DisplayState(IAgentConnectionState state)
        {
            Log.Debug("Displaying the state.");
            _connectionVisualizer.Update(state);
            NotificationPanel = state;
            state.OnStatePushed();
        }

        private void OnSettingsRequested(ITrayIconController obj)
        {
            OpenSettings();
        }
    }
}
