using System.Collections.Generic;
using System.Drawing;

namespace calnera.browser.gallery
{
    // The constructors of the grid layouter and of the layouters' visible-item collections.

    public partial class GridGalleryLayouter
    {
        /// <summary>
        /// Lays out the given groups in the given number of columns; a layouter that works out its
        /// columns from the view (FitToWidthGalleryItemLayouter) passes 0.
        /// </summary>
        public GridGalleryLayouter(LinkedList<GalleryItemGroup> itemGroups, int columns)
        {
            m_items = itemGroups;
            m_totalColumns = columns;
            m_layouts = new Dictionary<GalleryItemGroup, GroupLayout>();
            m_cachingStrategy = new BasicGridLayoutCachingStrategy();
        }

        protected partial class GridGalleryLayouterItemCollection
        {
            /// <summary>The area's grid rows and columns are worked out at once by reset.</summary>
            public GridGalleryLayouterItemCollection(GridGalleryLayouter layouter, Rectangle area, GalleryItemReference first, GalleryItemReference last)
            {
                m_layouter = layouter;
                m_layoutArea = area;
                m_start = first;
                m_stop = last;
                reset();
            }
        }
    }

    public partial class FreePositionLayouter
    {
        protected partial class FreePositionLayouterItemCollection
        {
            /// <summary>Finds the items in the area at once; the area grows to cover them.</summary>
            public FreePositionLayouterItemCollection(FreePositionLayouter layouter, Rectangle area)
            {
                m_layouter = layouter;
                m_layoutArea = area;
                initialize();
            }
        }
    }
}
