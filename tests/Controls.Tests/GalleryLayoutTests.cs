using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.browser.gallery;
using Xunit;

namespace Controls.Tests
{
    public class GalleryLayoutTests
    {
        private class Planes : GalleryItemGroup
        {
            private readonly int m_count;

            public Planes(int count) => m_count = count;

            public override int getItemCount() => m_count;

            public override GalleryItem getItem(int idx) => new GalleryItem(createReference(idx)) { Label = "plane " + idx };
        }

        [Fact]
        public void FitToWidthPutsAsManyColumnsAsFitAndFindsTheItemsOfAnArea()
        {
            var planes = new Planes(10) { Visible = true };
            var layouter = new FitToWidthGalleryItemLayouter(new LinkedList<GalleryItemGroup>(new[] { planes }))
            {
                TileSize = new Size(96, 96),
                Spacing = new Point(4, 4)
            };

            // (500 - 4) / (96 + 4) gives four columns, so plane 9 is in row 2, column 1.
            layouter.initializeLayout(new Size(500, 300));
            Assert.Equal(new Point(104, 204), layouter.getPosition(planes.createReference(9)));
            Assert.Equal(9, layouter.getItemAt(new Point(150, 250)).Index);
            Assert.Equal("plane 9", planes.createReference(9).getItem().Label);

            // The second row's middle columns.
            VisibleGalleryItemCollection visible = layouter.getVisibleItemsInArea(new Rectangle(110, 110, 180, 80));
            Assert.Equal(new[] { 5, 6 }, visible.Select(r => r.Index).ToArray());
        }
    }
}
