/*
 * Declares read-only access to the window view model that hosts this content.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Shared.Navigation
{
    public interface IWindowContentViewModel
    {
        IWindowViewModel Window { get; }
    }
}
