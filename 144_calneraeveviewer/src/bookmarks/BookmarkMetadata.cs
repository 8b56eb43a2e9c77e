/*
 * Pairs a bookmark with its name, an id kept out of JSON, and a thumbnail bitmap that is built
 * lazily. The thumbnail is created from the bookmark on first read and cached. Assigning a new
 * bookmark clears and disposes the cached bitmap, so the next read rebuilds it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading;
using Newtonsoft.Json;

namespace calnera.eveviewer.bookmarks
{
    [SuppressMessage("Microsoft.Design", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "Class is not a collection. Name MetadataList was not accepted due to implying that this is a list.")]
    internal class BookmarkMetadata
    {
        #region Fields

        private Bitmap m_cachedThumbnail;

        private Bookmark m_value; 
        #endregion Fields

        #region Properties
        [JsonIgnore]
        public long Id { get; set; }

        public string Name { get; set; }

        public Bookmark Value
        {
            get { return m_value; }
            set
            {
                m_value = value;
                // Replacing the bookmark invalidates the thumbnail, and the old bitmap is disposed
                // here.
                SetCachedThumbnail(null);
            }
        }

        [JsonIgnore]
        public Bitmap CachedThumbnail
        {
            get
            {
                // The field is read once into a local, so the null test and the return use the
                // same reference even if another thread swaps the field meanwhile.
                Bitmap cachedThumbnail = m_cachedThumbnail;
                if (cachedThumbnail == null)
                {
                    Bookmark value = m_value;
                    if (value != null)
                    {
                        cachedThumbnail = value.CreateThumbnail();
                        SetCachedThumbnail(cachedThumbnail);
                    }
                }

                return cachedThumbnail;
            }
        }

        #endregion Properties

        #region Methods

        internal void SetCachedThumbnail(Bitmap value)
        {
            // Interlocked.Exchange swaps the field atomically, so only the caller that removed a
            // bitmap disposes it. Passing null just empties the cache.
            var discardedThumbnail = Interlocked.Exchange(ref m_cachedThumbnail, value);
            if (discardedThumbnail != null)
            {
                discardedThumbnail.Dispose();
            }
        }

        public override string ToString()
        {
            // Returns an empty string, not the name.
            return string.Empty;
        } 
        #endregion Methods
    }
}
