using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Zenlelio.PA.App.UI.ViewModels.Shared.Navigation
{
    /// <summary>
    /// Base of the view models that own a window: a title, visibility, one content view model at a
    /// time (PushContent sets its Window), and show/close requests the window service listens to.
    /// Loading goes through the loader (ILoadable).
    /// </summary>
    public abstract class WindowViewModel : ViewModelBase, IWindowViewModel, ILoadable
    {
        private readonly Subject<IWindowViewModel> _whenShowRequested = new Subject<IWindowViewModel>();
        private readonly Subject<object> _whenCloseRequested = new Subject<object>();
        private string _windowTitle;
        private bool _isVisible = true;
        private IWindowContentViewModel _content;

        protected WindowViewModel(ILoader loader, IWindowService windowService)
        {
            Loader = loader ?? throw new ArgumentNullException(nameof(loader));
            WindowService = windowService ?? throw new ArgumentNullException(nameof(windowService));
        }

        protected ILoader Loader { get; }

        protected IWindowService WindowService { get; }

        public string WindowTitle
        {
            get => _windowTitle;
            set => SetValue(ref _windowTitle, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetValue(ref _isVisible, value);
        }

        public IWindowContentViewModel Content
        {
            get => _content;
            private set => SetValue(ref _content, value);
        }

        public void PushContent(IWindowContentViewModel content)
        {
            if (content is IWindowContentViewModelInternals internals)
                internals.Window = this;
            Content = content;
        }

        public IObservable<IWindowViewModel> WhenShowRequested => _whenShowRequested;

        public void Show() => _whenShowRequested.OnNext(this);

        public IObservable<object> WhenCloseRequested => _whenCloseRequested;

        public void Close() => _whenCloseRequested.OnNext(this);

        public bool Loaded { get; set; }

        public abstract Task<bool> LoadAsync(bool firstTime);
    }
}
