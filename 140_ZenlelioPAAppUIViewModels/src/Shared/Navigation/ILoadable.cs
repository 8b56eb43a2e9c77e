/*
 * Loader passes firstTime as !Loaded and sets Loaded after a load that does not throw.
 */
using System.Threading.Tasks;

namespace Zenlelio.PA.App.UI.ViewModels.Shared.Navigation
{
    public interface ILoadable
    {
        Task<bool> LoadAsync(bool firstTime);

        bool Loaded { get; set; }
    }
}
