/*
 * Runs as a document job that computes the maximum intensity projection for each tile in a range
 * of frames and planes. Frames form the outer loop and planes the inner one; each plane's tiles
 * come from the sort handler and go one by one to the tile source wrapper, while the progress text
 * and step count are updated per tile. The job returns CANCELED as soon as its state becomes
 * COMPLETING.
 */
using System;
using calnera.ImageAbstraction;
using calnera.browser.gallery;
using calnera.browser.jobs;

namespace calnera.browser
{
internal class AllTilesMaximumIntensityJob : DocumentJob
{
    private TileSortHandler m_sortHandler;
    private MaximumIntensityTileSourceWrapper m_tileSource;
    private FramePlaneRange m_framePlaneRange;

    public override JobResult run(IProgressMonitor progressMonitor)
    {
        string message;
        // Ranges are inclusive, so Start 2 and End 4 give 3 frames. The total assumes every plane
        // has as many tiles as the sort handler's current plane.
        uint frameCount = m_framePlaneRange.Frames.End - m_framePlaneRange.Frames.Start + 1;
        uint planeCount = m_framePlaneRange.LastPlane - m_framePlaneRange.FirstPlane + 1;
        uint tileCount = m_sortHandler.CurrentPlaneTileCount * planeCount * frameCount;

        progressMonitor.BeginTask("Check Maximum Intensity Projection...", tileCount);

        for (uint frame = m_framePlaneRange.Frames.Start; frame <= m_framePlaneRange.Frames.End; ++frame)
        {
            for (uint plane = m_framePlaneRange.FirstPlane; plane <= m_framePlaneRange.LastPlane; ++plane)
            {
                foreach (GalleryItemReference tileItemReference in m_sortHandler.getPlaneTiles(frame, plane))
                {
                    // Tile, plane and frame indices are zero-based, so the displayed numbers add
                    // one.
                    int tileIdx = tileItemReference.Index + 1;
                    message = string.Format("Check Maximum Intensity Projection for tile {0}", tileIdx);
                    if (planeCount > 1)
                        message += string.Format(" of plane {0}", plane + 1);
                    if (frameCount > 1)
                        message += string.Format(" of frame {0}", frame + 1);
                    progressMonitor.Task = message;

                    m_tileSource.getMaximumIntensityProjectionTile(tileItemReference, true, false);
                    progressMonitor.Worked();

                    // Checked only after a tile has been processed, so cancellation never
                    // interrupts a projection midway.
                    if (State == JobState.COMPLETING)
                    {
                        GC.KeepAlive(this);
                        return JobResult.CANCELED;
                    }
                }
            }
        }

        GC.KeepAlive(this);
        return JobResult.COMPLETED;
    }
}
}
