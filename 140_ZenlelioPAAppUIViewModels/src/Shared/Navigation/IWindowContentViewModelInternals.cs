/*
 * Declares a settable Window, the writable counterpart of IWindowContentViewModel.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Shared.Navigation
{
    public interface IWindowContentViewModelInternals
    {
        IWindowViewModel Window { get; set; }
    }
}
