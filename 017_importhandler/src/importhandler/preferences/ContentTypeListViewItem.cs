/*
 * Shows a content type as a list view row with its name in the first column and an empty second
 * sub-item, keeping the type and its reader flag at hand.
 */
using calnera.MediaHandler;
using System.Windows.Forms;

namespace importhandler.preferences
{
	/// <summary>
	/// List view items for content types.
	/// </summary>
	class ContentTypeListViewItem : ListViewItem
	{
		private ContentType m_contentType;

		public ContentTypeListViewItem(ContentType contentType)
		{
			Text = contentType.Name;
			m_contentType = contentType;
			SubItems.Add(string.Empty);
		}

		public ContentType ContentType
		{
			get { return m_contentType; }
		}

		public bool HasReader
		{
			get { return m_contentType.HasReader; }
		}
	}
}
