/*
 * Declares building a WPF Window from a window view model.
 */
using System.Windows;

namespace Zenlelio.PA.App.UI.ViewModels.Shared.Navigation
{
    public interface IWindowComposer
    {
        Window Compose(IWindowViewModel viewModel);
    }
}
