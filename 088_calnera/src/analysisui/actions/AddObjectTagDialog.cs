/*
 * Dialog that asks for an object tag. Each text change revalidates the input: Finish is disabled
 * for blank text, and the dialog grows to show a warning when the text matches an entry in Tags.
 */
using BrowserControls.Dialogs;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.analysisui.actions;

class AddObjectTagDialog : StatusDialog
{
    private TextBoxDialogPart m_tagPart;

    /// <summary>
    /// Existing tags to compare against; while this is null, no warning is shown.
    /// </summary>
    public string[]? Tags;

    public AddObjectTagDialog()
    {
        m_tagPart = new TextBoxDialogPart();
        m_tagPart.Name = "Tag:";
        m_tagPart.TextBox.TextChanged += ValidateTag;
        AddPart(m_tagPart);

        CreatePartControls();

        Text = "Set Import Object Tag";
        InfoPanel.Visible = false;
        InfoMessage = "The tag already exists, more objects than those selected may be imported.";
        InfoPanel.MessageStyle = BrowserControls.InfoPanelMessageStyle.Warning;
        InfoPanel.Height = 28;
        Size = ApplyAutoScaleDimensions(new Size(400, 140), new SizeF(6, 13));
        StartPosition = FormStartPosition.CenterParent;
        AcceptButton = ButtonPanel.FinishButton;

        // Runs once at construction so Finish starts disabled for the empty text box; Tags is
        // still null at this point.
        ValidateTag(this, EventArgs.Empty);
    }

    private void ValidateTag(object? sender, EventArgs e)
    {
        // Uses an exact, case-sensitive match, so "Cell" and "cell" count as different tags.
        InfoPanel.Visible = Tags is not null && Array.Exists(Tags, x => x == m_tagPart.TextBox.Text);
        if (InfoPanel.Visible)
        {
            // 28 pixels taller than the 140 base height, matching the info panel height set in the
            // constructor.
            Size = ApplyAutoScaleDimensions(new Size(400, 168), new SizeF(6, 13));
        }
        else
        {
            Size = ApplyAutoScaleDimensions(new Size(400, 140), new SizeF(6, 13));
        }
        ButtonPanel.FinishButton.Enabled = !string.IsNullOrWhiteSpace(m_tagPart.TextBox.Text);
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        m_tagPart.TextBox.Focus();
    }

    public string GetTag()
    {
        return m_tagPart.Text;
    }
}
