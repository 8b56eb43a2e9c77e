using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace calnera.browser
{
	public partial class ColumnControl
	{
		/// <summary>
		/// The list view row of the adapter's item at the index: made from the adapter's column
		/// item (label, additional columns, tool tip, tag) on first use and kept in the cache until
		/// it is invalidated.
		/// </summary>
		protected ListViewItem getListItem(int idx)
		{
			if (this.m_listItemCache.TryGetValue(idx, out ListViewItem cached))
				return cached;
			ColumnItem columnItem = this.m_columnAdapter.createItem(idx);
			var item = new ListViewItem(columnItem?.Label ?? string.Empty);
			if (columnItem != null)
			{
				foreach (string content in columnItem.AdditionalContent)
					item.SubItems.Add(content);
				item.ToolTipText = columnItem.ToolTip;
				item.Tag = columnItem.Tag;
			}
			// The last column only carries the sort indicator.
			item.SubItems.Add(string.Empty);
			this.m_listItemCache[idx] = item;
			return item;
		}

		/// <summary>Selects every item of the list.</summary>
		protected void SelectAllItems()
		{
			this.m_listView.BeginUpdate();
			for (int i = 0; i < this.m_listView.VirtualListSize; i++)
				this.m_listView.SelectedIndices.Add(i);
			this.m_listView.EndUpdate();
		}

		/// <summary>The window theme call of the list view (uxtheme).</summary>
		private static class Module1
		{
			[DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
			public static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);
		}
	}
}
