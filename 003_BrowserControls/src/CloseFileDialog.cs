/*
 * Sets up a Yes/No/Cancel question asking whether to save a named file, with different wording and
 * an extra check box for new files.
 */
using System.Windows.Forms;

namespace BrowserControls
{
    public class CloseFileDialog : MessageBox
    {
        public CloseFileDialog(string fileName, bool allowCancel, bool isFileNew)
        {
			InitializeComponent( fileName, isFileNew );

            this.AllowCancel = allowCancel;
        }

		private void InitializeComponent(string fileName, bool isFileNew)
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.ButtonTextCancel = "Cancel";
            this.ButtonTextNo = isFileNew ? "&Discard file" : "&Discard changes";
			this.ButtonTextYes = "&Save";
			this.ClientSize = new System.Drawing.Size(404, 126);
			this.MainInstruction = isFileNew ? "Do you want to keep " + fileName + "?" : "Do you want to save changes to " + fileName + "?";
			this.Message = "";
			this.MessageBoxButtons = System.Windows.Forms.MessageBoxButtons.YesNoCancel;
			this.MessageIcon = System.Windows.Forms.MessageBoxIcon.Question;
			this.Name = "CloseFileDialog";
			this.Text = "calnera";
			if (isFileNew)
			{
				this.ShowCheckBox = true;
				this.CheckBoxText = "Always save new files";
			}
			this.ResumeLayout(false);
			this.PerformLayout();

		}
    }
}
