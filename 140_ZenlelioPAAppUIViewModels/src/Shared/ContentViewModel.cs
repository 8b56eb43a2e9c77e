/*
 * Base for content view models that can be validated and loaded, leaving LoadAsync to subclasses.
 */
using System.Threading.Tasks;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public abstract class ContentViewModel : VerifiableViewModelBase, ILoadable
    {
        public abstract Task<bool> LoadAsync(bool firstTime);
        public bool Loaded { get; set; }
    }
}
