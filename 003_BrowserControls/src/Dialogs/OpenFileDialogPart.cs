/*
 * Provides a file row whose button shows an open-file dialog. A typed path is accepted only if the
 * file exists.
 */
using System.IO;
using System.Windows.Forms;

namespace BrowserControls.Dialogs;

public class OpenFileDialogPart : FileDialogPart
{
    protected override FileDialog CreateDialog()
    {
        return new OpenFileDialog();
    }

    protected override Status? DoValidate(FileInfo fileInfo)
    {
        if (!fileInfo.Exists)
        {
            return Status.Error("The specified file does not exists.");
        }

        return null;
    }
}
