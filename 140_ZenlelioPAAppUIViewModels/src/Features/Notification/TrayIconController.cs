/*
 * View model behind the tray icon. It exposes the icon image, a visibility flag and a two-part
 * tooltip for binding. It also turns the bound left-click and double-click commands into Rx events
 * that the notification host listens to. UpdateAsync maps a TrayIconState to an image through the
 * injected provider after switching to the UI thread. The tooltip is a fixed service name plus "v"
 * and the version of the assembly containing ViewModelBase.
 */
#region Resources

using NLog;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.PA.App.UI.ViewModels.Helpers;
using Zenlelio.PA.App.UI.ViewModels.Utility;

#endregion

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    [RegisterAs(InjectionType.Singleton, typeof(ITrayIconController))]
    public class TrayIconController : ViewModelBase, ITrayIconController
    {
        #region Logging
        private static readonly ILogger Log = LogManager.GetLogger("TrayIconController");
        #endregion

        private readonly ITrayImageSourceProvider _imageSourceProvider;

        private ImageSource _iconSource;
        private string _tooltipFront;
        private string _tooltipEnd;

        private ICommand _leftClickCommand;
        private ICommand _doubleClickCommand;

        public TrayIconController(ITrayImageSourceProvider imageSourceProvider)
        {
            _imageSourceProvider = imageSourceProvider ?? throw new ArgumentNullException(nameof(imageSourceProvider));

            var version = AssemblyHelper.GetVersion(typeof(ViewModelBase).Assembly);
            TooltipFront = "ZENLELIO Predictive Service";
            // The tooltip end is "v" followed by whatever version string AssemblyHelper returns.
            TooltipEnd = $"v{version}";

            // The subjects these commands push into are field initializers, which run before this
            // constructor body, so they already exist here.
            LeftClickCommand = new TaskCommand(LeftClickExecute);
            DoubleClickCommand = new TaskCommand(DoubleClickExecute);
        }

        /// <summary>
        /// The subject keeps no history, so double clicks before anyone subscribes are lost.
        /// </summary>
        private Task DoubleClickExecute(object arg)
        {
            _whenDoubleClicked.OnNext(this);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same pattern as the double click, feeding WhenLeftClicked, to which the host reacts by
        /// opening its window.
        /// </summary>
        private Task LeftClickExecute(object arg)
        {
            _whenLeftClicked.OnNext(this);
            return Task.CompletedTask;
        }

        public ImageSource IconSource
        {
            get => _iconSource;
            set => SetValue(ref _iconSource, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetValue(ref _isVisible, value);
        }

        public string TooltipFront
        {
            get => _tooltipFront;
            set => SetValue(ref _tooltipFront, value);
        }

        public string TooltipEnd
        {
            get => _tooltipEnd;
            set => SetValue(ref _tooltipEnd, value);
        }

        /// <summary>
        /// The log runs on the caller's thread. The image is requested and assigned only after
        /// awaiting UIHelper.Thread.
        /// </summary>
        public async Task UpdateAsync(TrayIconState state)
        {
            Log.Debug("Updating trace icon to {State}", state);
            await UIHelper.Thread;
            IconSource = _imageSourceProvider.Provide(state);
        }

        public void Hide()
        {
            IsVisible = false;
        }

        public void Show()
        {
            IsVisible = true;
        }

        private ISubject<ITrayIconController> _whenLeftClicked = new Subject<ITrayIconController>();
        public IObservable<ITrayIconController> WhenLeftClicked => _whenLeftClicked;

        private ISubject<ITrayIconController> _whenDoubleClicked = new Subject<ITrayIconController>();
        public IObservable<ITrayIconController> WhenDoubleClicked => _whenDoubleClicked;

        /// <summary>
        /// Starts true, so the icon is visible from construction. The host's call to Show sets the
        /// same value again.
        /// </summary>
        private bool _isVisible = true;

        public ICommand LeftClickCommand
        {
            get => _leftClickCommand;
            set => SetValue(ref _leftClickCommand, value);
        }

        public ICommand DoubleClickCommand
        {
            get => _doubleClickCommand;
            set => SetValue(ref _doubleClickCommand, value);
        }
    }
}
