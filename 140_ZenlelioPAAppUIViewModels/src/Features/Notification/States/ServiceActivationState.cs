/*
 * Activation prompt shown as a notification. The constructor reads the stored don't-show-again
 * flag from the registry. When the host displays the state, it asks to be shown and starts an
 * automatic close, but only if that flag is unset. Activate closes the view and completes
 * WhenCompleted, which releases the host's queue. Revoke cancels through the service manager on a
 * worker thread and then closes. WhenCompleted emits only from Activate, so every state queued
 * after this one waits until Activate runs.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Zenlelio.PA.Toolkit.Common.Registry;
using Zenlelio.PA.App.UI.ViewModels.Features.Legal;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.App.UI.ViewModels.Resources;
using System.Windows.Input;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification.States
{
    public class ServiceActivationState : InteractiveConnectionTextState, IDeferredComplete, IVisionRequest, ILegalNotificationState
    {
        #region private attributes
        private readonly IServiceManager _manager;
        private readonly IUserInterfaceSettings _userInterfaceSettings;
        private readonly IRegistryManager _registryManager;
        private ISubject<IVisionRequest> _whenVisibleRequested = new Subject<IVisionRequest>();
        private ISubject<IAgentConnectionState> _whenCompleted = new Subject<IAgentConnectionState>();
        private bool _doNotShowAgain;
        private string _headerText;
        private string _bodyText;
        private string _showAgainText;
        private ICommand _activateCommand;
        private ICommand _revokeCommand;

        #endregion

        #region ctor
        /// <summary>
        /// No message text is passed, since header and body properties carry the text instead.
        /// </summary>
        public ServiceActivationState(IServiceManager manager, IUserInterfaceSettings userInterfaceSettings, IRegistryManager registryManager) : base(null)
        {
            _manager = manager;
            _userInterfaceSettings = userInterfaceSettings;
            _registryManager = registryManager;

            ActivateCommand = new TaskCommand(ActivateExecute);
            RevokeCommand = new TaskCommand(RevokeExecute);
            HeaderText = "ZENLELIO Predictive Service";  
            BodyText = "Before you can benefit from the Remote Service Program we ask you to complete the following steps:\n\n1. Activate the ZENLELIO Predictive Service as Windows administrator\n2. Accept the terms & conditions\n3. Set your proxy server configuration\n4. Update your user information (optional)\n";
            // Read once here and assigned to the field directly, so no change notification is
            // raised.
            _doNotShowAgain = hasDontShowAgain();
            ShowAgainText = "Don't show this message again.";
        }
        #endregion

        #region command handlers
        /// <summary>
        /// Cancel receives the checkbox value current at the press and runs on a worker thread.
        /// Closing follows only after it returns. Revoke does not complete WhenCompleted, so the
        /// host queue stays held.
        /// </summary>
        private async Task RevokeExecute(object arg)
        {
            await Task.Run(() => { 
                //// Cancel installation and remember  choice
                _manager.Cancel(DoNotShowAgain);
            }
            );

            //// Close the view
            CloseCommand?.Execute(null);
        }

        /// <summary>
        /// Closes first, then emits this state and completes. The host's waiting task receives the
        /// state itself. A second activation emits nothing, because a completed Subject ignores
        /// later OnNext calls.
        /// </summary>
        private Task ActivateExecute(object arg)
        {
            //// Close the view
            CloseCommand?.Execute(null);

            //// Notify activation
            _whenCompleted.OnNext(this);
            _whenCompleted.OnCompleted();
            return Task.CompletedTask;
        }

        #endregion

        #region properties
        public bool DoNotShowAgain
        {
            get => _doNotShowAgain;
            set => SetValue(ref _doNotShowAgain, value);
        }

        public string HeaderText
        {
            get => _headerText;
            set => SetValue(ref _headerText, value);
        }

        public string BodyText
        {
            get => _bodyText;
            set => SetValue(ref _bodyText, value);
        }
        public string ShowAgainText
        {
            get => _showAgainText;
            set => SetValue(ref _showAgainText, value);
        }

        public ICommand ActivateCommand
        {
            get => _activateCommand;
            set => SetValue(ref _activateCommand, value);
        }

        public ICommand RevokeCommand
        {
            get => _revokeCommand;
            set => SetValue(ref _revokeCommand, value);
        }
        #endregion

        /// <summary>
        /// Waits the configured consent delay and then closes. This does not complete the state, so
        /// an auto-hidden prompt still holds the host queue until activated.
        /// </summary>
        public async void AutoHideAsync()
        {
            try
            {
                await Task.Delay(_userInterfaceSettings.ConsentHideDelay);
                CloseCommand.Execute(null);
            }
            catch (OperationCanceledException)
            { }
        }
        #region interface members

        /// <summary>
        /// With DoNotShowAgain false, the host is asked to show and the auto-hide timer starts.
        /// With it true, nothing appears, yet the queue still waits for activation.
        /// </summary>
        public override void OnStatePushed()
        {
            if (DoNotShowAgain==false)
            {
                _whenVisibleRequested.OnNext(this);
                AutoHideAsync();
            }
            base.OnStatePushed();
        }

        public override TrayIconState Icon => TrayIconState.Blue;

        public IObservable<IVisionRequest> WhenVisibleRequested => _whenVisibleRequested;

        public IObservable<IAgentConnectionState> WhenCompleted => _whenCompleted;
        #endregion
        #region private methods
        /// <summary>
        /// The registry session is disposed as soon as the flag is read.
        /// </summary>
        private bool hasDontShowAgain()
        {
            var hide = false;
            using (var session = _registryManager.StartSession())
            {
                hide = session.ActivatedDoNotShowAgain;
            }
            return hide;
        }
        #endregion
    }
}
