using System.Threading.Tasks;
using System.Windows.Input;

namespace Zenlelio.PA.Toolkit.Common.Utility
{
    /// <summary>A command whose execution is a task; WPF binds it as an ICommand.</summary>
    public interface IAsyncCommand<in T> : ICommand
    {
        bool CanExecute(T parameter);
        Task ExecuteAsync(T parameter);
        void RaiseCanExecuteChanged();
    }

    /// <summary>Opens a URL in the user's browser.</summary>
    public interface IBrowserService
    {
        bool OpenUrl(string uri);
    }
}
