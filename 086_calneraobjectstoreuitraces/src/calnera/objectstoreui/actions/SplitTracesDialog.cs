/*
 * Builds the split options dialog from two checkbox parts, one for grouping and one for removing
 * the originals. Each part's checked state is exposed as a bool property. The caller sets both
 * properties first, then calls ShowDialog with the selected ids to fill in the count message, and
 * reads the properties back after OK.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrowserControls;
using BrowserControls.Dialogs;

namespace calnera.objectstoreui.actions
{
	[DesignerCategory("Generic")]
	class SplitTracesDialog : StatusDialog
	{
		private CheckBoxDialogPart m_groupPart;
		private CheckBoxDialogPart m_removePart;

		public SplitTracesDialog()
		{
			m_groupPart = new CheckBoxDialogPart()
			{
				Text = "Group split traces",
			};
			m_removePart = new CheckBoxDialogPart
			{
				Text = "Remove original traces",
			};

			AddPart(m_groupPart);
			AddPart(m_removePart);

			CreatePartControls();

			Text = "Split Traces";
			// The 500x230 base size is scaled against 6x13 font metrics, and the minimum size is
			// then pinned to the scaled result.
			Size = ApplyAutoScaleDimensions(new Size(500, 230), new SizeF(6f, 13f));
			MinimumSize = Size;
			InfoHeader = "Splits selected traces";
			StartPosition = FormStartPosition.CenterParent;
			FinishButtonText = "OK";
			AcceptButton = ButtonPanel.FinishButton;
		}

		public bool GroupByTrace
		{
			get => m_groupPart.Checked;
			set => m_groupPart.Checked = value;
		}

		public bool RemoveOriginal
		{
			get => m_removePart.Checked;
			set => m_removePart.Checked = value;
		}

		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			ContextHelpProvider.ShowHelp(5026);
			// Marking the event handled keeps it from being passed on to parent controls.
			hevent.Handled = true;
		}

		internal DialogResult ShowDialog(long[] ids)
		{
			// The count is ids.Length, e.g. 3 ids give "3 objects will be split."
			InfoMessage = string.Format("{0} objects will be split.", ids.Length);
			return base.ShowDialog();
		}
	}
}
