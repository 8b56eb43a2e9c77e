/*
 * Declares loading an ILoadable. Loader implements it and returns false when the load throws.
 */
using System.Threading.Tasks;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public interface ILoader
    {
        Task<bool> LoadAsync(ILoadable loadable);
    }
}
