/*
 * Provides the shared base for settings tabs: header text, enabled flag, a HasChanges flag that
 * publishes its changes, focus and revert notifications, and abstract hooks for ordering and
 * committing. Subclasses implement OnRevertAsync and TryCommitChangesAsync, and they set
 * HasChanges through the protected setter.
 */
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Shared;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Settings
{
    public abstract class SettingsTabViewModelBase : ContentViewModel, ISettingsTab
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(SettingsTabViewModelBase));

        private string _headerText;

        private bool _hasChanges;

        /// <summary>
        /// ClaimFocus publishes this tab on this subject so that listeners can bring the tab to the
        /// front.
        /// </summary>
        private ISubject<ITabItem> _whenFocusRequested = new Subject<ITabItem>();

        private ISubject<IRevertible> _whenReverted = new Subject<IRevertible>();

        private bool _isEnabled;

        private ISubject<bool> _whenHasChangesChanged = new Subject<bool>();

        public abstract int Order { get; }

        public string HeaderText
        {
            get { return this._headerText; }
            protected set { SetValue(ref this._headerText, value); }
        }

        public IObservable<ITabItem> WhenFocusRequested
        {
            get { return this._whenFocusRequested; }
        }

        protected void ClaimFocus()
        {
            this._whenFocusRequested.OnNext(this);
        }
        
        public abstract Task OnRevertAsync();

        public async Task RevertAsync()
        {
            // WhenReverted is notified only after the subclass's revert has completed. If
            // OnRevertAsync throws, no notification is sent.
            await OnRevertAsync();

            this._whenReverted.OnNext(this);
        }

        public IObservable<IRevertible> WhenReverted
        {
            get { return this._whenReverted; }
        }

        public bool HasChanges
        {
            get { return this._hasChanges; }
            protected set {

                // WhenHasChangesChanged emits only when SetValue reports a change, so repeated
                // assignments of the same value produce no notification.
                if (SetValue(ref this._hasChanges, value)) {
                    this._whenHasChangesChanged.OnNext(value);
                }
            }
        }

        public bool IsEnabled
        {
            get { return this._isEnabled; }
            set { SetValue(ref this._isEnabled, value); }
        }

        public IObservable<bool> WhenHasChangesChanged
        {
            get {
                return this._whenHasChangesChanged;
            }
        }

        public abstract Task<bool> TryCommitChangesAsync(bool force);

        public abstract int CommitOrder { get; }
    }
}
