using System;

namespace BrowserControls.Dialogs;

/// <summary>
/// Text box with a browse button holding a file system path; the button opens the picker of the
/// derived part.
/// </summary>
public abstract class PathDialogPart : TextBoxButtonDialogPart
{
    protected PathDialogPart()
    {
        ButtonText = "Browse...";
    }

    public string Path
    {
        get => Text;
        set => Text = value;
    }
}
