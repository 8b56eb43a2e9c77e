/*
 * Declares asking for a save path from the given dialog settings, answered asynchronously as a
 * string.
 */
using System.Threading.Tasks;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public interface IFileDialogService
    {
        Task<string> GetSavePathAsync(FileDialogSaveSettings settings);
    }
}
