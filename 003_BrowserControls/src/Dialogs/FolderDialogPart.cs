/*
 * Provides a path row for choosing a directory. The button opens a FolderBrowserDialog seeded with
 * the current path. Validation builds a DirectoryInfo and reports an error status if that throws
 * or the directory is missing. The dialog is created lazily on first use and can be replaced
 * through FolderDialog. Subclasses adjust creation and checks through CreateDialog and DoValidate.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace BrowserControls.Dialogs;

public class FolderDialogPart : PathDialogPart
{
    public FolderDialogPart()
    {
        Button.Text = "Select...";
    }

    protected override void OnValidating(CancelEventArgs e)
    {
        base.OnValidating(e);
        if (e.Cancel)
            return;

        var path = Path;
        Status? status = null;

        // Exceptions from DirectoryInfo, e.g. for an empty path, become an error status carrying
        // their message.
        try
        {
            var info = new DirectoryInfo(path);
            status = DoValidate(info);
        }
        catch (Exception ex)
        {
            status = Status.Error(ex.Message);
        }
        
        UpdateStatus(status);
    }

    protected override void OnButtonClick(object? sender, EventArgs e)
    {
        var dialog = FolderDialog;
        if (dialog is null)
            return;

        try
        {
            // A path the dialog rejects is ignored, so the dialog still opens.
            dialog.SelectedPath = Path;
        }
        catch (Exception) { }

        if (dialog.ShowDialog() == DialogResult.OK)
        {
            Path = dialog.SelectedPath; 
        }
    }

    private FolderBrowserDialog? m_dialog;
    public FolderBrowserDialog FolderDialog
    {
        get => m_dialog ?? (m_dialog = CreateDialog());
        set => m_dialog = value;
    }

    protected virtual FolderBrowserDialog CreateDialog()
    {
        return new FolderBrowserDialog();
    }

    protected virtual Status? DoValidate(DirectoryInfo directoryInfo)
    {
        if (!directoryInfo.Exists)
        {
            return Status.Error("The specified directory does not exists.");
        }

        return null;
    }
}
