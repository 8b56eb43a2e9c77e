/*
 * View item holding raw XML set through SetContent, without raising any change notification.
 */
namespace metadataviewer.model
{
    internal class XmlViewItem : ViewItem
    {
        public string XML => m_xml;

        public void SetContent(string xml)
        {
            m_xml = xml;
        }

        private string m_xml;
    }
}
