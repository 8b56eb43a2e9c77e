using System;
using System.ComponentModel;
using System.IO;
using System.Reflection.Emit;
using System.Windows.Forms;

namespace BrowserControls.Dialogs;

/// <summary>
/// Base for parts that pick a single file; subclasses supply the concrete dialog and the file check
/// applied to a typed path.
/// </summary>
public abstract class FileDialogPart : PathDialogPart
{
    /// <summary>
    /// Creates the actual dialog.
    /// </summary>
    protected abstract FileDialog CreateDialog();

    /// <summary>
    /// Validates the file when the user entered the path through the textbox.
    /// </summary>
    protected abstract Status? DoValidate(FileInfo fileInfo);

    protected override void OnValidating(CancelEventArgs e)
    {
        base.OnValidating(e);
        // A cancelled base validation wins; the path is then not checked and the status is left
        // alone.
        if (e.Cancel)
            return;

        var path = Path;
        Status? status = null;

        if (string.IsNullOrEmpty(path))
        {
            status = Status.Error("The file path must not be blank.");
        }
        else
        {
            // FileInfo throws on malformed paths such as illegal characters, so the exception text
            // becomes the error status.
            try
            {
                var info = new FileInfo(path);
                status = DoValidate(info);
            }
            catch (Exception ex)
            {
                status = Status.Error(ex.Message);
            }
        }
        // A null status clears any earlier mark, so a valid path removes a previous error.
        UpdateStatus(status);
    }

    protected override void OnButtonClick(object? sender, EventArgs e)
    {
        var dialog = FileDialog;
        if (dialog is null)
            return;

        // Both values are taken from the current path on every open, so the dialog starts where
        // the textbox points.
        dialog.InitialDirectory = GetInitialDirectory();
        dialog.FileName = GetInitialFileName();

        if (dialog.ShowDialog() == DialogResult.OK)
        {
            Path = dialog.FileName;
        }        
    }

    private FileDialog m_dialog = null!;
    /// <summary>
    /// Created on first access and then reused, so dialog settings such as filters persist between
    /// openings.
    /// </summary>
    public FileDialog FileDialog => m_dialog ??= CreateDialog();

    /// <summary>
    /// Returns the directory to set as initial dir of the file dialog.
    /// This is the directory part of the current path.
    /// C:\TestDir\TestFile.txt -> returns C:\TestDir
    /// </summary>
    protected virtual string GetInitialDirectory()
    {
        try
        {
            return System.IO.Path.GetDirectoryName(Path)!;
        }
        catch (Exception) { }

        // Falls back to an empty string when the path cannot be split, letting the dialog pick its
        // own start folder.
        return string.Empty;
    }

    /// <summary>
    /// Returns the filename to set as initial filename of the file dialog.
    /// This does not include the paths part of the current path.
    /// C:\TestDir\TestFile.txt -> returns TestFile.txt
    /// </summary>
    protected virtual string GetInitialFileName()
    {
        try
        {
            return System.IO.Path.GetFileName(Path)!;
        }
        catch (Exception) { }

        return string.Empty;
    }
}
