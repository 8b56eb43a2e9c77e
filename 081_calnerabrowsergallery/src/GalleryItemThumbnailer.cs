/*
 * An abstract thumbnail producer. Subclasses create a thumbnail for an item and supply a default
 * image, and finished images are reported through ThumbnailUpdateEvent. dispose sets a flag that
 * makes fireThumbnailUpdateEvent drop further updates, then calls cancel, which does nothing
 * unless it is overridden. disposeThumbnail releases an image unless it is the same object
 * getDefaultThumbnail returns.
 */
using System;
using System.Drawing;
using System.Collections.Generic;


namespace calnera.browser.gallery
{
    public abstract class GalleryItemThumbnailer
    {
        #region --- support for async thumbnails ---
        #region --- event interface ---
        public delegate void ThumbnailUpdateEventHandler(GalleryItemThumbnailer source, GalleryItem item, Image newThumbnail);

        private ThumbnailUpdateEventHandler m_thumbnailUpdateHandler;

        public event ThumbnailUpdateEventHandler ThumbnailUpdateEvent
        {
            add
            {
                lock (this)
                {
                    m_thumbnailUpdateHandler = (ThumbnailUpdateEventHandler)Delegate.Combine(m_thumbnailUpdateHandler, value);
                    GC.KeepAlive(this);
                }
            }

            remove
            {
                lock (this)
                {
                    m_thumbnailUpdateHandler = (ThumbnailUpdateEventHandler)Delegate.Remove(m_thumbnailUpdateHandler, value);
                    GC.KeepAlive(this);
                }
            }
        }
        /// <summary>
        /// Bypasses the disposing check that fireThumbnailUpdateEvent applies.
        /// </summary>
        protected void raise_ThumbnailUpdateEvent(GalleryItemThumbnailer value0, GalleryItem value1, Image value2)
        {
            ThumbnailUpdateEventHandler handler = m_thumbnailUpdateHandler;
            if (handler != null)
            {
                handler(value0, value1, value2);
            }

        }
        /// <summary>
        /// Once dispose has run, updates are dropped silently, so an image finished afterwards
        /// never reaches subscribers.
        /// </summary>
        public virtual void fireThumbnailUpdateEvent(GalleryItem item, Image newThumbnail)
        {
            if (!m_disposing)
            {
                ThumbnailUpdateEventHandler handler = m_thumbnailUpdateHandler;
                if (handler != null)
                {
                    handler(this, item, newThumbnail);
                }
            }
        }
        #endregion
        #endregion

        #region --- support for built-in thumbnail size ---
        /// <summary>
        /// Starts as an empty Size (0,0) until it is set; the setter does no validation.
        /// </summary>
        private Size m_thumbnailSize;

        public virtual Size ThumbnailSize
        {
            get
            {
                return m_thumbnailSize;
            }
            set
            {
                m_thumbnailSize = value;
            }
        }

        private bool m_disposing = false;

        public bool Disposing => m_disposing;
        #endregion


        #region --- support for async thumbnail generators ---
        public abstract Image createThumbnail(GalleryItem item);

        public abstract Image getDefaultThumbnail();

        /// <summary>
        /// The default thumbnail is never disposed here, and null is ignored; any other image is
        /// disposed. The comparison is by object identity against whatever getDefaultThumbnail
        /// returns at the time of the call.
        /// </summary>
        public virtual void disposeThumbnail(Image thumbnail)
        {
            if (!ReferenceEquals(thumbnail, getDefaultThumbnail()))
            {
                if ((object)thumbnail != null)
                {
                    thumbnail.Dispose();
                }
            }

            GC.KeepAlive(this);
        }

        public virtual void cancel()
        {
        }

        public virtual void dispose()
        {
            // The flag is set before cancel, so any update fired during cancellation is already
            // suppressed; nothing here ever clears it.
            m_disposing = true;
            cancel();
        }

        //***********************************************
        #endregion
        //***********************************************
    }
}
