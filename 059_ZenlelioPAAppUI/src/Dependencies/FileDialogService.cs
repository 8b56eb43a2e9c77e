/*
 * Asks the user for a save path through a Windows Forms SaveFileDialog and returns it as an
 * already completed task. The result is the chosen file name on OK and null on any other dialog
 * result. The dialog runs synchronously on the calling thread.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using Zenlelio.PA.App.UI.ViewModels.Shared;

namespace Zenlelio.PA.App.UI.Dependencies
{
    public class FileDialogService : IFileDialogService
    {
        public Task<string> GetSavePathAsync(FileDialogSaveSettings settings)
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.DefaultExt = settings.DefaultExtension;
                saveFileDialog.AddExtension = true;

                if (settings.DefaultName != null)
                {
                    saveFileDialog.FileName = settings.DefaultName;
                }

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    return Task.FromResult(saveFileDialog.FileName);
                }

                return Task.FromResult((string)null);
            }
        }
    }
}
