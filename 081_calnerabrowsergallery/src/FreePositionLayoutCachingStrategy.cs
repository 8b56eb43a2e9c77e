/*
 * Chooses which gallery items to prefetch for a free-position layout. One overload returns just
 * the given item. The other enlarges the visible area by a fraction of its size, clips it to the
 * layouter's layout area, and returns every item found there. One shared instance is handed out,
 * so its extend factor (0.5 unless changed) applies to every caller.
 */
using System.Collections.Generic;
using System.Drawing;

namespace calnera.browser.gallery {
	/// <summary>
	/// Summary description for FreePositionLayoutCachingStrategy.
	/// </summary>
	public class FreePositionLayoutCachingStrategy : GalleryCachingStrategy {
		/// <summary>
		/// Created once when the type is initialised. The constructor is protected, so getInstance
		/// is the public way to reach it, and a change to CacheExtendFactor is seen by every user.
		/// </summary>
		static FreePositionLayoutCachingStrategy m_instance = new FreePositionLayoutCachingStrategy();

		public static FreePositionLayoutCachingStrategy getInstance() {
      return m_instance;
    }

		public float CacheExtendFactor {
			get {
				return m_cacheExtendFactor;
			}
			set {
				m_cacheExtendFactor = value;
			}
		}

		protected FreePositionLayoutCachingStrategy()
		{
			m_cacheExtendFactor = 0.5f;
		}

		public virtual IEnumerable<GalleryItemReference> getItemsToPrefetchAround(GalleryItemReference selectedItem)
		{
			List<GalleryItemReference> result = new List<GalleryItemReference>();
			result.Add(selectedItem);

      return result;
    }
		public virtual IEnumerable<GalleryItemReference> getItemsToPrefetchAround(VisibleGalleryItemCollection visibleItems)
		{
      Rectangle area = visibleItems.getLayoutArea();

			float cacheExtendFactor = m_cacheExtendFactor;

			{
				float factorX = cacheExtendFactor;
				float factorY = cacheExtendFactor;
				// Inflate grows each side by the given amount, so the total size grows by twice
				// the factor: a 200x100 area with factor 0.5 grows by 100 and 50 per side and
				// becomes 400x200 around the same centre.
				area.Inflate((int)(area.Width * factorX), (int)(area.Height * factorY));
			}

      // Do not prefetch outside layout area
      {
        Rectangle layoutArea = visibleItems.getLayouter().LayoutArea;
        // If the enlarged area misses the layout area, Intersect leaves an empty rectangle, and
        // the collection built from it has no items.
        area.Intersect(layoutArea);
      }
      List<GalleryItemReference> result = new List<GalleryItemReference>(visibleItems.getLayouter().getVisibleItemsInArea(area));

      return result;
    }

		float m_cacheExtendFactor;
	}
}
