/*
 * Declares opening a window view model asynchronously under an OpenConfiguration.
 */
using System.Threading.Tasks;

namespace Zenlelio.PA.App.UI.ViewModels.Shared.Navigation
{
    public interface IWindowService
    {
        Task OpenAsync(OpenConfiguration configuration, IWindowViewModel windowViewModel);
    }
}
