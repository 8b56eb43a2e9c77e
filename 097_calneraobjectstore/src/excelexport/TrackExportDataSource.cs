/*
 * Feeds the generic exporter with track reports: one page per export feature, all sharing one
 * TrackFeatureLoader. Initialize loads the tracks. When UseFrameTime has attached an image,
 * Initialize also reads each frame's time so pages can head their columns with seconds.
 */
using ExcelExport;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;

namespace calnera.objectstore.excelexport
{
    internal class TrackExportDataSource : IDataSource
    {
        /// <summary>
        /// Set by UseFrameTime. It stays null for reports numbered by time point.
        /// </summary>
        IImage5D m_image;

        TrackFeatureLoader m_featureLoader;
        Dictionary<int, TimeSpan> m_frameTimes;
        public TrackExportDataSource(TrackFeatureLoader featureLoader)
        {
            if (featureLoader == null) throw new ArgumentNullException("source");
            m_featureLoader = featureLoader;
        }

        /// <summary>
        /// The page count is known before Initialize because the loader resolves its features in
        /// its constructor.
        /// </summary>
        public int PageCount => m_featureLoader.FeatureCount;

        /// <summary>
        /// Builds a new page on every call. Pages get the frame map only when an image is attached,
        /// and that switches their headers from time point numbers to seconds.
        /// </summary>
        public virtual IDataPage GetPage(int index)
        {
            ExportFeature exportFeature = m_featureLoader.GetFeature(index);
            TrackExportDataPage page = new TrackExportDataPage(m_featureLoader, exportFeature);
            if (m_image != null)
            {
                page.UseFrameTime(m_frameTimes);
            }
            return page;
        }

        public virtual void Initialize(IProgressMonitor monitor)
        {
            // Hands the monitor's token to the loader before any loading starts.
            m_featureLoader.SetCancellationToken(monitor.Token);
            monitor.Task = "Loading track information";
            m_featureLoader.LoadTracks();
            m_frameTimes = new Dictionary<int, TimeSpan>();
            // Frame times are read only when there is at least one time column. With no column
            // the map stays empty, as no page header looks up a key in it.
            if (m_image != null && m_featureLoader.ColumnCount > 0)
            {
                int lastFrame = m_featureLoader.LastFrame;
                // Covers FirstFrame through LastFrame inclusive, the same range the pages turn
                // into columns.
                for (int frame = m_featureLoader.FirstFrame; frame <= lastFrame; frame++)
                {
                    m_frameTimes[frame] = m_image.GetTime(frame);
                }
            }
        }

        /// <summary>
        /// Must be called before Initialize, or no frame times are read.
        /// </summary>
        public void UseFrameTime(IImage5D image)
        {
            m_image = image;
        }
    }
}
