/*
 * Builds the merge options form with a tag picker and two check boxes, each exposed as a property
 * that reads or writes the part directly. The analyzer overload of ShowDialog fills the info line
 * with the object and time-point counts before showing the form modally. Callers set the
 * properties, call that overload and read the properties back on OK.
 */
using calnera.objectstore.commands.convert;
using BrowserControls;
using BrowserControls.Dialogs;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
	[DesignerCategory("Generic")]
	class MergeObjectsDialog : StatusDialog
	{
		featureeditors.TagsDialogPart m_tagsPart;
		CheckBoxDialogPart m_mergeOverlappingPart;
		CheckBoxDialogPart m_removePart;

		public MergeObjectsDialog()
		{
			m_tagsPart = new featureeditors.TagsDialogPart();
			m_tagsPart.Name = "Tag (optional):";

			m_mergeOverlappingPart = new CheckBoxDialogPart();
			m_mergeOverlappingPart.Text = "Merge only overlapping objects";

			m_removePart = new CheckBoxDialogPart();
			m_removePart.Text = "Remove original objects";

			AddPart(m_tagsPart);
			AddPart(m_mergeOverlappingPart);
			AddPart(m_removePart);
			CreatePartControls();

			Text = "Merge Segments";
			// The outer window size is scaled and then used as the minimum size.
			Size = ApplyAutoScaleDimensions(new System.Drawing.Size(500, 256));
			MinimumSize = Size;
			InfoHeader = "Merge selected segments";
			StartPosition = FormStartPosition.CenterParent;
			FinishButtonText = "OK";
			AcceptButton = ButtonPanel.FinishButton;
		}

		public string TagName
		{
			get { return m_tagsPart.TagName; }
			set { m_tagsPart.TagName = value; }
		}

		public bool MergeOverlapping
		{
			get { return m_mergeOverlappingPart.Checked; }
			set { m_mergeOverlappingPart.Checked = value; }
		}

		public bool RemoveOriginal
		{
			get { return m_removePart.Checked; }
			set { m_removePart.Checked = value; }
		}

		public void SetTags(string[] tags)
		{
			m_tagsPart.SetTags(tags);
		}

		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			ContextHelpProvider.ShowHelp(5020);
			hevent.Handled = true;
		}

		internal DialogResult ShowDialog(ObjectModificationAnalyzer analyzer)
		{
			// With 5 valid objects over 2 frames the line reads "5 objects on 2 time point(s) will
			// be merged."
			InfoMessage = string.Format("{0} objects on {1} time point(s) will be merged.", analyzer.ValidObjectCount, analyzer.FrameCount);
			return ShowDialog();
		}
	}
}
