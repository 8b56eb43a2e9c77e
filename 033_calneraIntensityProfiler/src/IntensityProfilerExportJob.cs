/*
 * Runs the intensity-profile export as a background job. It turns the profiler window's current
 * profiles into a ProfileExcelExport and passes that to a spreadsheet ExportJob. With the current
 * sampling rate, points are copied from the chart series. Otherwise each visible channel of every
 * displayed geometry is resampled from the image at the dialog's rate, with the window's rate
 * swapped in meanwhile. The dialog and profiler window must be assigned before run is called. The
 * dialog's flags decide which rows appear and which channels are kept.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using ExcelExport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms.DataVisualization.Charting;

using Point3D = calnera.objectstore.geometry.Point3D;
namespace calnera.IntensityProfiler
{
    class IntensityProfilerExportJob : Job
    {
        internal
        ExportObjectsDialog dialog;
        internal
        IntensityProfilerWindow m_profilerWindow;
        public override JobResult run(IProgressMonitor monitor)
        {
            IDataSource dataSource = null;
            ProfileExcelExport profileExport=new ProfileExcelExport();
            profileExport.series = new List<SeriesExcelExport>();
            if (dialog.useStandardSampleRate)
            {
                monitor.BeginTask("Loading Intensity Profiles from the Data Set", 100);
                int count = m_profilerWindow.m_profileChart.Series.Count();
                {
                    foreach (Series s in m_profilerWindow.m_profileChart.Series)
                    {
                        profileExport.series.Add(new SeriesExcelExport());

                        profileExport.series.Last().name = s.Name;
                        for (int i = 0; i < s.Points.Count(); i++)
                        {
                            profileExport.series.Last().xValue.Add(s.Points[i].XValue);
                            profileExport.series.Last().yValue.Add(s.Points[i].YValues[0]);
                        }
                        // Each series adds 0.5 / count × 100, so 4 series add 12.5 each, 50 in
                        // total, before writing starts.
                        monitor.Worked(0.5 / count * 100);
                    }
                    monitor.Task = "Writing Data to File";
                }
            }
            else
            {
                // GetSeriesExcelExport reads m_SamplingRate from the window, so the dialog's rate
                // is put there only while resampling. The old value is written back afterwards.
                long temp = m_profilerWindow.m_SamplingRate;
                m_profilerWindow.m_SamplingRate = dialog.samplerate;
                SetNewSamplingRateForExcelExport(profileExport, monitor);
                m_profilerWindow.m_SamplingRate = temp;
            }
            // This is integer division of chart series by displayed geometries, counted from the
            // chart in both paths. For example, 6 series over 2 geometries give 3 channels.
            profileExport.numberOfChannels = m_profilerWindow.m_profileChart.Series.Count() / m_profilerWindow.m_CurrentlyDisplayedGeometry.Count();
            profileExport.numberOfGeometries = m_profilerWindow.m_CurrentlyDisplayedGeometry.Count();
            profileExport.xDisplayed = dialog.exportDistances;
            profileExport.yDisplayed = dialog.exportValues;
            // Read after loading because, on the resampling path, GetSeriesExcelExport updates
            // m_PixelTypeFloat.
            profileExport.floatValues = m_profilerWindow.m_PixelTypeFloat;
            profileExport.unitSymbol = m_profilerWindow.m_unitSymbol;
            // Filtering applies only when the window has a channel selection. With none, all
            // channels are kept even if the dialog asks for selected ones.
            if (dialog.exportOnlySelected && m_profilerWindow.m_channel.Count() > 0)
            {
                // Channels and geometries are walked from the end so that removing a series does
                // not shift indices still to be removed. With 2 geometries, dropping channel 1
                // removes series 3 and then series 2.
                for (int c = profileExport.numberOfChannels - 1; c >= 0; c--)
                {
                    if (!m_profilerWindow.m_channel.Contains(c))
                    {
                        for (int g = profileExport.numberOfGeometries - 1; g >= 0; g--)
                        {

                            profileExport.series.RemoveAt(profileExport.numberOfGeometries * c + g);
                        }
                    }
                }
                // The page layout divides rows by this count, so it has to describe the series
                // that remain.
                profileExport.numberOfChannels = m_profilerWindow.m_channel.Count();
            }
            dataSource = new IntensityProfilerDataSource(profileExport);
            var exportjob = new ExportJob(new ExportSettings
            {
                Filename = dialog.Filename,
                Format = dialog.ExportFileFormat,
                DataSource = dataSource,
            });
            // The spreadsheet export is scheduled as its own job, and its Result is returned as
            // this job's result.
            Browser.JobManager.schedule(exportjob, 0);
            return exportjob.Result;
        }

        /// <summary>
        /// Appends one series per visible channel and displayed geometry, with channel as the outer
        /// loop, so the list ends up channel-major. Progress uses a fraction of 100 / (SizeC ×
        /// geometries), so with fewer visible than total channels this stage reports less than 100.
        /// </summary>
        private void SetNewSamplingRateForExcelExport(ProfileExcelExport profileExport,IProgressMonitor monitor)
        {
            IImage5D image = m_profilerWindow.m_ViewerContext.getStackViewModel().getScope();
            var viewModel = m_profilerWindow.m_ViewerContext?.getStackViewModel();
            if(viewModel == null)
            {
                return ;
            }
            Series profilSeries = new Series() ;

            int numberOfWorkingCalls = image.Bounds.SizeC * m_profilerWindow.m_CurrentlyDisplayedGeometry.Count();
            monitor.BeginTask("Loading Intensity Profiles from the Data Set", 100);
            foreach (uint c in viewModel.getVisibleChannels())
            {
                var channel = (int)c;
                for (int i = 0; i < m_profilerWindow.m_CurrentlyDisplayedGeometry.Count(); i++)
                {
                    profileExport.series.Add(GetSeriesExcelExport(image, (int)viewModel.getTick(), (int)viewModel.getPlane(), channel, i, m_profilerWindow.m_CurrentlyDisplayedGeometry.Count(),false,monitor,1d/ numberOfWorkingCalls*100));
                    bool differentNames = false;
                    int duplicate = 0;
                    // Repeats until the newest name differs from all earlier ones. On each pass
                    // that finds a match, a " #n" counter is inserted, either just before the
                    // marker or at the start of the name, and the check runs again.
                    while (!differentNames)
                    {
                        bool duplicateExists = false;
                        for (int j = 0; j < profileExport.series.Count - 1; j++)
                        {
                            if (profileExport.series[j].name == profileExport.series.Last().name)
                            {
                                duplicateExists = true;
                            }
                        }
                        if (duplicateExists)
                        {
                            int pos = profileExport.series.Last().name.IndexOfAny("[;;;]\0".ToArray());
                            if (pos > 0 && pos + 6 < profilSeries.Name.Length)
                            {
                                if (duplicate > 0 && duplicate < 10)
                                {
                                    profilSeries.Name = profileExport.series.Last().name.Substring(0, pos - 3) + profileExport.series.Last().name.Substring(pos, profilSeries.Name.Length - pos);
                                    pos = pos - 3;
                                }
                                else if (duplicate >= 10)
                                {
                                    profileExport.series.Last().name = profileExport.series.Last().name.Substring(0, pos - 4) + profileExport.series.Last().name.Substring(pos, profilSeries.Name.Length - pos);
                                    pos = pos - 4;
                                }
                                duplicate++;
                                profileExport.series.Last().name = profileExport.series.Last().name.Insert(pos - 1, " #" + duplicate);
                            }
                            else
                            {
                                profileExport.series.Last().name = profileExport.series.Last().name.Insert(0, " #" + duplicate);
                            }
                        }
                        else
                        {
                            differentNames = true;
                        }
                    }
                }
            }
            monitor.Task = "Writing Data to File";
        }
        /// <summary>
        /// Builds one sampled profile for a geometry and channel. The line points of all its
        /// Line3DGeometry members are joined, their bounds merged, and ReadProfile samples the
        /// image along them at samplingRate. Distances run from 0 to the converted path length.
        /// </summary>
        private SeriesExcelExport GetSeriesExcelExport(IImage5D image, int frame, int plane, int channel, int geometry, int geometryCount, bool customSamplingRate, IProgressMonitor monitor, double fractionOfWork)
        {
            SeriesExcelExport profileSeries = new SeriesExcelExport();

            List<Point3D> points = new List<Point3D>();
            calnera.objectstore.geometry.GeometryBounds bounds = new GeometryBounds();
            bool init = true;
            for (int j = 0; j < m_profilerWindow.m_CurrentlyDisplayedGeometry[geometry].Count(); j++)
            {
                var type = m_profilerWindow.m_CurrentlyDisplayedGeometry[geometry][j].GetType();
                // Members are told apart by type name. Polygons are skipped, and only
                // Line3DGeometry members add points; any other type is ignored too.
                if (type.Name == "PolygonGeometry")
                {
                    continue;

                }
                else if (type.Name == "Line3DGeometry")
                {
                    var currentLine = (Line3DGeometry)m_profilerWindow.m_CurrentlyDisplayedGeometry[geometry][j];
                    points.AddRange(currentLine.Line.ToList());
                    // The first line's bounds start the box, and later lines only widen it on each
                    // axis.
                    if (init)
                    {
                        bounds = m_profilerWindow.m_CurrentlyDisplayedGeometry[geometry][j].Bounds;
                        init = false;
                    }
                    else
                    {
                        var tempBounds = m_profilerWindow.m_CurrentlyDisplayedGeometry[geometry][j].Bounds;
                        if (tempBounds.X1 < bounds.X1) { bounds.X1 = tempBounds.X1; }
                        if (tempBounds.X2 > bounds.X2) { bounds.X2 = tempBounds.X2; }
                        if (tempBounds.Y1 < bounds.Y1) { bounds.Y1 = tempBounds.Y1; }
                        if (tempBounds.Y2 > bounds.Y2) { bounds.Y2 = tempBounds.Y2; }
                        if (tempBounds.Z1 < bounds.Z1) { bounds.Z1 = tempBounds.Z1; }
                        if (tempBounds.Z2 > bounds.Z2) { bounds.Z2 = tempBounds.Z2; }
                    }
                }
            }
            if (points.Count == 0)
            {
                // A geometry without lines yields a series with no samples and no name.
                return profileSeries;
            }
            double pixelLength = ReadProfile.GetLength3D(points);
            double pixelSize = ReadProfile.GetLength3DinPixelSize(image, points);
            // Converts the length in pixel-size units into the window's display unit.
            pixelSize *= m_profilerWindow.m_UnitConversionRate;
            long samplingRate = m_profilerWindow.m_SamplingRate;
            // Sets a value on the window that run later copies into floatValues.
            m_profilerWindow.m_PixelTypeFloat = image.PixelType == PixelType.Float;

            double[] profileValues = ReadProfile.GetProfile(image, bounds, points, frame, plane, channel, samplingRate);

            monitor.Worked(0.5 * fractionOfWork);



            // Fewer than two samples leave the series empty, so no spacing is computed from
            // samplingRate - 1.
            if (m_profilerWindow.m_CurrentlyDisplayedGeometry[geometry].Count > 0 && profileValues.Length > 1)
            {
                double value = profileValues[0];
                profileSeries.xValue.Add(0);
                profileSeries.yValue.Add(value);
                for (int p = 1; p < profileValues.Length; p++)
                {
                    value = profileValues[p];
                    // Samples are evenly spaced, with the last one at the full length. With
                    // samplingRate 5 and length 8, sample 2 sits at 2 / 4 × 8 = 4.
                    profileSeries.xValue.Add(p / (double)(samplingRate - 1) * pixelSize);
                    profileSeries.yValue.Add(value);
                }
            }

            // The second half of this call's share of progress, matching the first.
            monitor.Worked(0.5 * fractionOfWork);

            // An empty channel name falls back to "Channel n" with n one-based. A name shared with
            // another channel gets " - Channel #n" added. GetRowHeader splits on the marker placed
            // between the object name and the channel part.
            string channelName = image.GetChannelSettings(channel).Name;
            if (channelName == "")
            {
                profileSeries.name = m_profilerWindow.m_CurrentObjectsNames[geometry][0] + " [;;;]\0" + " Channel" + (channel + 1);
            }
            else
            {
                if (IntensityProfilerWindow.duplicateChannelNames(image, channel))
                {
                    channelName = channelName + " - Channel #" + (int)(channel + 1);
                }
                profileSeries.name = m_profilerWindow.m_CurrentObjectsNames[geometry][0] + " [;;;]\0 " + (string)channelName;
            }
            return profileSeries;
        }
    }
}
