/*
 * Base metadata row with a category, name and content. Only Content raises a notification, and
 * only when its value differs.
 */
namespace metadataviewer.model
{
    internal class ViewItem : PropertyChangedSource
    {
        public string Category { get; set; }

        public string Name { get; set; }

        public string Content { get => m_content; set { if (m_content != value) { m_content = value; OnPropertyChanged(nameof(Content)); } } }

        private string m_content;
    }
}
