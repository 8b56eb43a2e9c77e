/*
 * Backs a dialog with Ok, Cancel and Close buttons and a Remember option. Each command pushes the
 * view model itself into its own subject. Subscribers to WhenOk, WhenCancel or WhenClose decide
 * what happens, and can read Remember and change IsVisible on the instance they receive.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.Toolkit.Common.Utility;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public class OkCancelRememberDialogViewModel : ViewModelBase
    {
        public OkCancelRememberDialogViewModel()
        {
            // The commands complete synchronously and use TaskCommand's default error handler.
            // They do not hide the dialog or reset Remember themselves.
            OkCommand = new TaskCommand(_ =>
            {
                Log.Debug("Ok was pressed. Forwarding event.");
                _whenOk.OnNext(this);
                return Task.CompletedTask;
            });
            CancelCommand = new TaskCommand(_ =>
            {
                Log.Debug("Cancel was pressed. Forwarding event.");
                _whenCancel.OnNext(this);
                return Task.CompletedTask;
            });
            CloseCommand = new TaskCommand(_ =>
            {
                Log.Debug("Close was pressed. Forwarding event.");
                _whenClose.OnNext(this);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Command setters are private and used only by the constructor, before any view can have
        /// subscribed.
        /// </summary>
        public IAsyncCommand<object> CloseCommand
        {
            get => _closeCommand;
            private set => SetValue(ref _closeCommand, value, nameof(CloseCommand));
        }

        public IAsyncCommand<object> OkCommand
        {
            get => _okCommand;
            private set => SetValue(ref _okCommand, value, nameof(OkCommand));
        }

        public IAsyncCommand<object> CancelCommand
        {
            get => _cancelCommand;
            private set => SetValue(ref _cancelCommand, value, nameof(CancelCommand));
        }

        /// <summary>
        /// Remember is two-way state for the view; nothing in this class reads it.
        /// </summary>
        public bool Remember
        {
            get => _remember;
            set => SetValue(ref _remember, value, nameof(Remember));
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetValue(ref _isVisible, value, nameof(IsVisible));
        }

        public IObservable<OkCancelRememberDialogViewModel> WhenOk => _whenOk;
        public IObservable<OkCancelRememberDialogViewModel> WhenCancel => _whenCancel;
        public IObservable<OkCancelRememberDialogViewModel> WhenClose => _whenClose;
        private static readonly ILogger Log = LogManager.GetLogger(nameof(OkCancelRememberDialogViewModel));
        /// <summary>
        /// Plain subjects keep no history. A subscriber sees only presses made after it subscribes,
        /// and every press is delivered, even repeated presses of the same button.
        /// </summary>
        private readonly ISubject<OkCancelRememberDialogViewModel> _whenOk = new Subject<OkCancelRememberDialogViewModel>();
        private readonly ISubject<OkCancelRememberDialogViewModel> _whenCancel = new Subject<OkCancelRememberDialogViewModel>();
        private readonly ISubject<OkCancelRememberDialogViewModel> _whenClose = new Subject<OkCancelRememberDialogViewModel>();
        private IAsyncCommand<object> _closeCommand;
        private IAsyncCommand<object> _okCommand;
        private IAsyncCommand<object> _cancelCommand;
        private bool _remember;
        private bool _isVisible;

    }
}
