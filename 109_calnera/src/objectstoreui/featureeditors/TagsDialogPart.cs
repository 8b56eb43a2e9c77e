/*
 * Combo-box dialog part for tags: SetTags replaces the drop-down entries, and TagName reads or
 * writes the part's Text.
 */
using System.Windows.Forms;
using BrowserControls.Dialogs;

namespace calnera.objectstoreui.featureeditors
{
	internal class TagsDialogPart : ComboBoxDialogPart
	{
		public TagsDialogPart() : base()
		{
		}

		public void SetTags(string[] tags)
		{
			// Clearing first makes repeated calls replace the list instead of appending.
			this.ComboBox.Items.Clear();
			this.ComboBox.Items.AddRange(tags);
		}

		public string TagName
		{
			get
			{
				return this.Text;
			}
			set
			{
				this.Text = value;
			}
		}
	}
}
