using System;
using System.Windows.Forms;

namespace BrowserControls.SegmentedControl
{
	/// <summary>
	/// Provides data for the SelectionChanged event of the SegmentedControl.
	/// </summary>
	public class SelectionChangedEventArgs : System.EventArgs
	{
		private int m_oldSelection;
		private int m_newSelection;
		private SegmentedControl m_control;

		/// <summary>
		/// Creates a new instance of the SelectionChangedEventArgs class.
		/// </summary>
		/// <param name="segmentedControl">The SegmentedControl that changed its selection.</param>
		/// <param name="oldSelection">The index of the old selected segment.</param>
		/// <param name="newSelection">The index of the new selected segment.</param>
		public SelectionChangedEventArgs(SegmentedControl segmentedControl, int oldSelection, int newSelection) 
		{
			if (segmentedControl == null)
			{
				throw new ArgumentNullException("Control parameter must be not null!");
			}

			// -1 is allowed and means no segment; the upper bound is checked against the segment
			// count at construction only.
			if (oldSelection < -1 || oldSelection >= segmentedControl.SegmentCount)
			{
				throw new ArgumentOutOfRangeException("oldSelection", @"Selection parameter must be a valid segment index for the given control!");
			}

			if (newSelection < -1 || newSelection >= segmentedControl.SegmentCount)
			{
				throw new ArgumentOutOfRangeException("newSelection", @"Selection parameter must be a valid segment index for the given control!");
			}

			m_oldSelection = oldSelection;
			m_newSelection = newSelection;
			m_control = segmentedControl;
		}

		/// <summary>
		/// Gets the index of the old selected segment.
		/// </summary>
		public int OldSelectionIndex
		{
			get { return m_oldSelection; }
		}

		/// <summary>
		/// Gets the index of the new selected segment.
		/// </summary>
		public int NewSelectionIndex
		{
			get { return m_newSelection; }
		}

		/// <summary>
		/// Gets SegmentedControl that changed its selection.
		/// </summary>
		public SegmentedControl SegmentedControl
		{
			get { return m_control; }
		}

		/// <summary>
		/// Gets the old selected segment.
		/// </summary>
		public Segment OldSelection
		{
			// When the index is -1 the collection indexer throws, so check OldSelectionIndex
			// before reading this.
			get { return m_control.Segments[m_oldSelection]; }
		}

		/// <summary>
		/// Gets the new selected segment.
		/// </summary>
		public Segment NewSelection
		{
			// Same as OldSelection: throws when NewSelectionIndex is -1.
			get { return m_control.Segments[m_newSelection]; }
		}
	}
}
