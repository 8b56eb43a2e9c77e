/*
 * Provides the shared base for read-only dialogs that display an existing feature. A single Close
 * button takes the place of Finish and Cancel. Derived dialogs add read-only rows with
 * AddTextPart, then call CreatePartControls and SetSizeWithAutoscale.
 */
using BrowserControls.Dialogs;
using System.Windows.Forms;

#pragma warning disable S1104 // Allow public fields for documentation and editor designer

namespace calnera.objectstoreui.featureeditors;


/// <summary>
/// Base class for dialogs viewing existing features.
/// </summary>
[System.ComponentModel.DesignerCategory("Generic")]
class AbstractViewFeatureDialog : StatusDialog
{
    #region C O N S T R U C T I O N

    public AbstractViewFeatureDialog()
    {
        InfoPanel.Visible = false;

        Text = "Custom Feature";
        StartPosition = FormStartPosition.CenterParent;

        FinishButtonText = "Close";
        ButtonPanel.FinishButton.Enabled = true;
        ButtonPanel.CancelButton.Visible = false;

        // Using the Close button as both accept and cancel button makes Enter and Escape both
        // close the dialog.
        AcceptButton = ButtonPanel.FinishButton;
        CancelButton = ButtonPanel.FinishButton;
    }

    #endregion

    #region P R O T E C T E D   M E T H O D S

    protected void SetSizeWithAutoscale(int width, int height)
    {
        var size = this.ApplyAutoScaleDimensions(new System.Drawing.Size(width, height), new System.Drawing.SizeF(6, 13));
        this.MinimumSize = size;
        this.Size = size;
    }


    protected void AddTextPart(string name, string text)
    {
        var part = new TextBoxDialogPart() { Name = name, Text = text };
        // Read-only keeps the value selectable for copying while blocking edits.
        part.TextBox.ReadOnly = true;
        AddPart(part);
    }

    #endregion
}
