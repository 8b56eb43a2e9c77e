using System;

namespace calnera.browser.gallery
{
    /// <summary>
    /// This class is a container for holding an item ind the cache
    /// and the last time this item has been accessed.
    /// </summary>
    public class CacheItem
    {
        #region Data
        /// <summary>
        /// Stays at DateTime.MinValue until set, because the constructor does not stamp it, so
        /// callers must set LastAccess whenever the item is stored or read.
        /// </summary>
        private DateTime m_lastAccess;
        private GalleryItem m_item;
        #endregion

        #region Constructor
        public CacheItem(GalleryItem i)
        {
            this.m_item = i;
        }
        #endregion

        #region Properties
        public GalleryItem Item
        {
            get { return m_item; }
        }

        public DateTime LastAccess
        {
            get { return m_lastAccess; }
            set { m_lastAccess = value; }
        }
        #endregion
    }
}
