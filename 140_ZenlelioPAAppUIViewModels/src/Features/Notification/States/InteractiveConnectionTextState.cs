/*
 * Base for notification states that carry a title, a message and optional close and settings
 * buttons. Its two commands turn button presses into events on Rx subjects, which the notification
 * host subscribes to in PushState. Settings also emits a hide request, while close emits only the
 * close event. Subclasses supply the tray icon and may override OnStatePushed, which the host
 * calls after updating the icon and panel. Every bindable property raises change notification
 * through SetValue.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.App.UI.ViewModels.Resources;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification.States
{
    public abstract class InteractiveConnectionTextState : ViewModelBase, IInteractiveConnectionState, IHideRequest
    {
        private string _messageText;
        private string _titleText;
        private bool _allowsClosing;
        private bool _allowsSettings;
        private string _footerText;
        private ICommand _closeCommand;
        private ICommand _settingsCommand;

        /// <summary>
        /// These plain subjects replay nothing, so only subscribers attached before a button press
        /// receive it.
        /// </summary>
        private ISubject<IInteractiveConnectionState> _whenCloseRequested = new Subject<IInteractiveConnectionState>();
        public IObservable<IInteractiveConnectionState> WhenCloseRequested => _whenCloseRequested;

        private ISubject<IInteractiveConnectionState> _whenSettingsRequested = new Subject<IInteractiveConnectionState>();
        public IObservable<IInteractiveConnectionState> WhenSettingsRequested => _whenSettingsRequested;

        private readonly ISubject<IHideRequest> _whenHideRequested = new Subject<IHideRequest>();
        public IObservable<IHideRequest> WhenHideRequested => _whenHideRequested;

        /// <summary>
        /// The message may be null, as ServiceActivationState passes. The title always starts as
        /// the translated default.
        /// </summary>
        protected InteractiveConnectionTextState(string messageText)
        {
            MessageText = messageText;
            TitleText = Translations.AgentConnection_Text_DefaultTitle;

            CloseCommand = new TaskCommand(CloseExecute);
            SettingsCommand = new TaskCommand(SettingsExecute);
        }

        /// <summary>
        /// Protected so subclasses can ask the host to hide. In this class, only the settings
        /// command uses it.
        /// </summary>
        protected void Hide()
        {
            _whenHideRequested.OnNext(this);
        }

        /// <summary>
        /// Emits the settings event first, then the hide event. With the host bound, the settings
        /// window opens and then the host hides.
        /// </summary>
        private Task SettingsExecute(object arg)
        {
            _whenSettingsRequested.OnNext(this);
            Hide();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Emits only the close event. The host answers it by hiding itself.
        /// </summary>
        private Task CloseExecute(object arg)
        {
            _whenCloseRequested.OnNext(this);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Compares runtime types only, so two GenericIconWithTextState instances with different
        /// icons or texts count as equivalent. A null argument throws.
        /// </summary>
        public bool IsEquivalent(IAgentConnectionState state)
        {
            return GetType() == state.GetType();
        }

        public string MessageText
        {
            get => _messageText;
            set => SetValue(ref _messageText, value);
        }

        public string TitleText
        {
            get => _titleText;
            set => SetValue(ref _titleText, value);
        }

        public bool AllowsClosing
        {
            get => _allowsClosing;
            set => SetValue(ref _allowsClosing, value);
        }

        public bool AllowsSettings
        {
            get => _allowsSettings;
            set => SetValue(ref _allowsSettings, value);
        }

        public string FooterText
        {
            get => _footerText;
            set => SetValue(ref _footerText, value);
        }

        public abstract TrayIconState Icon { get; }

        /// <summary>
        /// Default hook does nothing, and subclasses override it to react once displayed.
        /// </summary>
        public virtual void OnStatePushed()
        {
        }

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set => SetValue(ref _closeCommand, value);
        }

        public ICommand SettingsCommand
        {
            get => _settingsCommand;
            set => SetValue(ref _settingsCommand, value);
        }
    }
}
