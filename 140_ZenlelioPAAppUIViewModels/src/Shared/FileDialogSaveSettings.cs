/*
 * Holds the default extension and file name offered by a save dialog.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public class FileDialogSaveSettings
    {
        public string DefaultExtension { get; set; }

        public string DefaultName { get; set; }
    }
}
