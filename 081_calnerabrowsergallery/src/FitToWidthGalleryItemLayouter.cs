using System.Collections.Generic;

namespace calnera.browser.gallery
{
    public class FitToWidthGalleryItemLayouter : GridGalleryLayouter
    {

        public FitToWidthGalleryItemLayouter(LinkedList<GalleryItemGroup> itemGroups) : base(itemGroups, 0)
        {

        }

        #region implementation of abstract methods

		/// <summary>
		/// Counts the columns that fit after a leading gap, e.g. width 500, spacing 4, tile 96: 496
		/// / 100 = 4. A view narrower than one tile still gets one column.
		/// </summary>
		public override void initializeLayout(System.Drawing.Size viewSize)
		{
            System.Drawing.Size tileSize = TileSize;
			System.Drawing.Point spacing = Spacing;
			int columns = (viewSize.Width - spacing.X) / (tileSize.Width + Spacing.X);
			m_totalColumns = columns;
			if (columns == 0)
			{
				if (viewSize.Width > Spacing.X)
				{
					m_totalColumns = 1;
				}
			}
			// The base layout divides by the column count, so zero columns must reset instead.
			if (m_totalColumns == 0)
			{
				resetLayout();
			}
			else
			{
				base.initializeLayout(viewSize);
			}
		}
        #endregion

		protected override void resetLayout()
		{
			base.resetLayout();
			m_totalColumns = 0;
		}

	}
}
