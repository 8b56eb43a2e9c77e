/*
 * Pairs a display label with an item group, and ToString returns the label so the descriptor shows
 * as its label wherever it is turned into text.
 */
namespace calnera.browser.gallery
{
    public class GalleryItemGroupDescriptor
    {
        private string m_label;
        private GalleryItemGroup m_itemGroup;

        /// <summary>
        /// Neither argument is checked, so nulls are stored as given.
        /// </summary>
        public GalleryItemGroupDescriptor(string label, GalleryItemGroup group)
        {
            m_label = label;
            m_itemGroup = group;
        }

        public string Label => m_label;

        public GalleryItemGroup ItemGroup => m_itemGroup;

        public override string ToString()
        {
            return m_label;
        }
    }
}
