/*
 * Reports whether a key message targets a TextBox with shortcuts enabled and whether the key is
 * one of that box's own editing shortcuts. Command-key processing can then let such keys reach the
 * text box.
 */
using System.Windows.Forms;

namespace BrowserControls
{
	public class ControlUtil
	{
		public static bool IsKeyHandledByTextBox(ref Message msg, Keys keyData)
		{
			TextBox textBox = TextBox.FromHandle(msg.HWnd) as TextBox;
			if (textBox == null || !textBox.ShortcutsEnabled)
				return false;

			switch (keyData) {
			case Keys.Z | Keys.Control:
			case Keys.E | Keys.Control:
			case Keys.C | Keys.Control:
			case Keys.Y | Keys.Control:
			case Keys.X | Keys.Control:
			case Keys.Control | Keys.Back:
			case Keys.V | Keys.Control:
			case Keys.Control | Keys.Delete:
			case Keys.A | Keys.Control:
			case Keys.L | Keys.Control:
			case Keys.R | Keys.Control:
			case Keys.Shift | Keys.Insert:
			case Keys.Shift | Keys.Delete:
				return true;
			default:
				return false;
			}
		}
	}
}
