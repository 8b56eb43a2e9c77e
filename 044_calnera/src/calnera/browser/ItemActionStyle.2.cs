/*
 * Action styles; RenameItemAction is the one that sets Rename.
 */
using System.Windows.Forms;

namespace calnera.browser
{
	public enum ItemActionStyle
	{
		Action = 0,
		Toggle = 1,
		Rename = 2
	}
}
