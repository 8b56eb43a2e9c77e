/*
 * Declares a tab's header, display order and enable flag, and a stream raised when the tab asks
 * for focus.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public interface ITabItem
    {
        string HeaderText { get; }

        int Order { get; }

        System.IObservable<ITabItem> WhenFocusRequested { get; }

        bool IsEnabled { get; set; }
    }
}
