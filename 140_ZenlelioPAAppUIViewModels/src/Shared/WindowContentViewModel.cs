/*
 * Base for view models shown as a window's content, holding the hosting window, a loaded flag with
 * change notification, and an abstract LoadAsync.
 */
using System.Threading.Tasks;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public abstract class WindowContentViewModel : ViewModelBase, IWindowContentViewModel, IWindowContentViewModelInternals
    {
        /// <summary>
        /// Close does nothing while Window is null, so content that is not yet attached cannot
        /// close anything.
        /// </summary>
        public IWindowViewModel Window
        {
            get => _window;
            set => SetValue(ref _window, value, nameof(Window));
        }

        public abstract Task<bool> LoadAsync(bool firstTime);

        /// <summary>Closes the window that hosts this content.</summary>
        public void Close() => Window?.Close();

        public bool Loaded
        {
            get => _loaded;
            set => SetValue(ref _loaded, value, nameof(Loaded));
        }

        private IWindowViewModel _window;
        private bool _loaded;
    }
}
