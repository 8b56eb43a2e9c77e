/*
 * Provides a file row with a save dialog. A typed path fails when its extension lacks a required
 * save capability, and an existing file only produces an overwrite warning.
 */
using System.IO;
using System.Windows.Forms;

namespace BrowserControls.Dialogs;

public class SaveFileDialogPart : FileDialogPart
{
    public FileSaveCapabilities? RequiredFileSaveCapability { get; set; }

    protected override FileDialog CreateDialog()
    {
        return new SaveFileDialog();
    }

    protected override Status? DoValidate(FileInfo fileInfo)
    {
        // The capability check runs first, so an unsupported format reports an error even if the
        // file exists.
        if(RequiredFileSaveCapability is not null)
        {
            if(!FileSaveCapabilityHelper.IsCapabilitySupported(fileInfo, RequiredFileSaveCapability.Value))
            {
                return Status.Error("The specified file format is not supported for this operation.");
            }
        }

        if (fileInfo.Exists)
        {
            return Status.Warning("The specified file already exists and will be overwritten.");
        }

        return null;
    }
}
