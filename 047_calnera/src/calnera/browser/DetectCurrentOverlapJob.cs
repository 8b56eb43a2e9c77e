using System;
using System.Collections.Generic;
using System.Drawing;

using calnera.ImageAbstraction;

using calnera.browser.jobs;

using calnera.browser.image;

using calnera.browser.gallery;

namespace calnera.browser
{
    internal class DetectCurrentOverlapJob : DocumentJob
    {
        public override JobResult run(IProgressMonitor progressMonitor)
        {
            uint cnt = m_sortHandler.CurrentPlaneTileCount;

            progressMonitor.BeginTask("Detecting tile overlap...", (double)(cnt * 2));

            List<Rectangle> tileBounds = new List<Rectangle>();

            foreach (GalleryItemReference item in m_sortHandler.CurrentPlaneTiles)
            {
                Rectangle bounds = getTileBounds(item);
                tileBounds.Add(bounds);

                progressMonitor.Worked();

                if (State == JobState.Cancelled)
                    break;
            }

            int minWidth = int.MaxValue;
            int minHeight = int.MaxValue;

            for (int i = 0; i < tileBounds.Count; ++i)
            {
                for (int j = ((int)i + 1); j < tileBounds.Count; ++j)
                {
                    Rectangle rect2 = tileBounds[j];
                    Rectangle rect1 = tileBounds[(int)i];

                    if (rect1.IntersectsWith(rect2))
                    {
                        Rectangle intersection = Rectangle.Intersect(tileBounds[(int)i], tileBounds[(int)j]);

                        if(intersection.Width > 0)
                            minWidth = Math.Min(minWidth, intersection.Width);

                        if(intersection.Height > 0)
                            minHeight = Math.Min(minHeight, intersection.Height);
                    }
                }

                progressMonitor.Worked();

                if (State == JobState.Cancelled)
                    break;
            }

            minWidth = (minWidth == int.MaxValue) ? 0 : minWidth;
            minHeight = (minHeight == int.MaxValue) ? 0 : minHeight;

            int newOverlapX = Math.Max(60, minWidth);
            int newOverlapY = Math.Max(60, minHeight);

            Overlap = new Size(newOverlapX / 2, newOverlapY / 2);

            GC.KeepAlive(this);

            return State == JobState.Cancelled ? JobResult.Cancelled : JobResult.Succeeded;
        }

        public Size Overlap { get; set; }
        private TileSortHandler m_sortHandler;

        /// <summary>
        /// computes the space from the left upper corner where this item should be place to
        /// </summary>
        protected Rectangle getTileBounds(GalleryItemReference item)
        {
            Image5D image = item.ItemGroup.getBackendObject<Image5D>();

            if (image == null)
            {
                GC.KeepAlive(this);
                return Rectangle.Empty;
            }

            var newPosition = m_sortHandler.getTilePosition(item);
            var newTileBounds = image.GetFrameRectangle();

            var rect = new Rectangle(newPosition.X, newPosition.Y, newTileBounds.Width, newTileBounds.Height);
            GC.KeepAlive(this);

            return rect;
        }
    }
}
