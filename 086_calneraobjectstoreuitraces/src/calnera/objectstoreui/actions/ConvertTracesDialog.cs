/*
 * Sets up an OK/Cancel message box that confirms converting traces to segments; ShowDialog writes
 * the trace count into the main instruction before showing it.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
	/// <summary>
	/// Dialog to confirm the conversion of one or more traces into segments.
	/// </summary>
	[DesignerCategory("Generic")]
	class ConvertTracesDialog : BrowserControls.MessageBox
	{
		public ConvertTracesDialog()
		{
			Text = "Convert Traces to Segments";
			MainInstruction = "Convert Traces to Segments";
			MessageBoxButtons = MessageBoxButtons.OKCancel;
			MessageIcon = MessageBoxIcon.Information;
			HelpId = 5014;
			Message = "The converted segments will hold no information regarding the trace structure. The original trace objects will be kept.";
		}

		internal DialogResult ShowDialog(long[] ids)
		{
			// Replaces the heading set in the constructor, e.g. 4 ids give "4 traces will be
			// converted"; ids must not be null.
			MainInstruction = $"{ids.Length} traces will be converted";
			return base.ShowDialog();
		}
	}
}
