using System.Collections.ObjectModel;

namespace BrowserControls.SegmentedControl
{
	/// <summary>
	/// Represents a collection of Segments in a SegmentedControl
	/// </summary>
	public class SegmentList : Collection<Segment>
	{
		private SegmentedControl m_parent;

		/// <summary>
		/// Initializes a new instance of the SegmentList class with the specified parent SegmentedControl.
		/// </summary>
		/// <param name="parent">The parent to be associated with the new list.</param>
		internal SegmentList(SegmentedControl parent)
		{
			m_parent = parent;
		}

		/// <summary>
		/// Inserts an element into the Collection&lt;T&gt; at the specified index. 
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="item">The object to insert.</param>
		protected override void InsertItem(int index, Segment item)
		{
			// The item is already in the list when the parent is notified, so the parent sees the
			// updated collection.
			base.InsertItem(index, item);
        
			m_parent.OnSegmentAdded(item);
		}

		/// <summary>
		/// Removes the element at the specified index of the Collection&lt;T&gt;.
		/// </summary>
		/// <param name="index">The zero-based index of the element to remove.</param>
		protected override void RemoveItem(int index)
		{
			// Read the item first; after removal the index no longer refers to it.
			Segment item = this[index];
			base.RemoveItem(index);

			m_parent.OnSegmentRemoved(item);
		}

		/// <summary>
		/// Replaces the element at the specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item"></param>
		protected override void SetItem(int index, Segment item)
		{
			Segment oldItem = this[index];
			base.SetItem(index, item);

			// A replacement is reported as a removal of the old item followed by an addition of
			// the new one, in that order.
			m_parent.OnSegmentRemoved(oldItem);
			m_parent.OnSegmentAdded(item);
		}

		/// <summary>
		/// Removes all elements from the Collection&lt;T&gt;.
		/// </summary>
		protected override void ClearItems()
		{
			Segment[] items = new Segment[Count];
			CopyTo(items, 0);
			base.ClearItems();

			foreach (Segment item in items)
				m_parent.OnSegmentRemoved(item);
		}
	}
}
