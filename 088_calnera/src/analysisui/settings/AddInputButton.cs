using System.Drawing;
using System.Windows.Forms;

namespace calnera.analysisui.settings
{
    /// <summary>
    /// The flat "Add …" button under a list of inputs: borderless, text on the left, the hand
    /// cursor over it. Its users set the caption ("Add channel") and handle Click.
    /// </summary>
    public class AddInputButton : Button
    {
        public AddInputButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            TextAlign = ContentAlignment.MiddleLeft;
            Cursor = Cursors.Hand;
            UseVisualStyleBackColor = true;
        }
    }
}
