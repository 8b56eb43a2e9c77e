using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.ImageAbstraction;

namespace calnera.analysis.ui.dialogs
{
	/// <summary>
	/// Provides a list view item for the BatchProgressDialog list.
	/// </summary>
	class BatchAnalysisListViewItem : ListViewItem
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="BatchAnalysisListViewItem"/> class.
		/// </summary>
		/// <param name="batchItem">Batch item to represent.</param>
		public BatchAnalysisListViewItem(BatchAnalysisItem batchItem)
		{
			BatchItem = batchItem;

			// The Folder column comes first, so column order is folder, document, image set,
			// region; the progress dialog appends a fifth column for the result.
			Text = Path.GetDirectoryName(batchItem.Filename);
			SubItems.Add(Path.GetFileName(batchItem.Filename));
			SubItems.Add(batchItem.ScopeName);

			// A null ROI means the whole image set is analysed, shown with a bracketed placeholder
			// instead of a region name.
			if (batchItem.Roi == null)
				SubItems.Add("[full image set]");
			else
				SubItems.Add(batchItem.Roi.Name);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the batch item.
		/// </summary>
		public BatchAnalysisItem BatchItem { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// Updates the ROI according to the assigned BatchItem.
		/// </summary>
		public void UpdateRoi()
		{
			// Assumes the region subitem at index 3 exists, which the constructor always adds.
			if (BatchItem.Roi == null)
				SubItems[3].Text = "[full image set]";
			else
				SubItems[3].Text = BatchItem.Roi.Name;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			// The folder at index 0 is left out, so the title reads like "doc.ext, Scope, Region".
			string[] values = { SubItems[1].Text, SubItems[2].Text, SubItems[3].Text };
			return string.Join(", ", values);
		}

		#endregion
	}
}
