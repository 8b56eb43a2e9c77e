using System.Threading.Tasks;

namespace Zenlelio.Micro.Copilot.Interfaces
{
    public interface IInternetConnectionChecker
    {
        Task<bool> IsInternetAvailableAsync();
    }
}
