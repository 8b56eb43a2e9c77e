/*
 * Computes a bleach-correction preview for one plane of one time point in one channel. run first
 * computes the means of the start frame and the source frame and caches them in the PreviewOutput,
 * then takes their ratio. RunPreview then filters the chosen plane into plane 0 of the preview
 * image set, reshaping that plane to the source rectangle when needed. Jobs are grouped by the
 * family object passed in, which belongsTo compares by reference.
 */
using System;
using System.Drawing;

using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.browser.filter;
using calnera.browser.image;

using Range = calnera.browser.filter.Range;

namespace calnera.datatransformation.bleachcorrection
{
    public class PreviewJob : BleachCorrectionJob
    {
        protected PreviewOutput m_previewOutput;
        protected ChannelSettings m_channelSettings;

        protected object m_family;

        public PreviewJob(BleachCorrectionInput input, int inputChannelIndex, PreviewOutput previewOutput, object family)
        {
            m_previewOutput = previewOutput;
            m_family = family;
            Rule = (ISchedulingRule)new PreviewRule(family);
            Name = "Bleach Correction Preview";

            SetInputOutput(input, null);
            m_channelSettings = input.ChannelSettings[inputChannelIndex];
            
            GC.KeepAlive(this);
        }

        public PreviewJob(BleachCorrectionInput input, PreviewOutput previewOutput, object family)
        {
            m_previewOutput = previewOutput;
            m_family = family;
            Rule = (ISchedulingRule)new PreviewRule(family);
            Name = "Bleach Correction Preview";

            SetInputOutput(input, null);
            // Without an index, the settings of the first channel entry are used.
            m_channelSettings = input.ChannelSettings[0];
            
            GC.KeepAlive(this);
        }

        public PreviewOutput Preview
        {
            get
            {
                return m_previewOutput;
            }
        }

        public override bool belongsTo(object @object)
        {
            return @object == m_family;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            // One progress unit for the filtering plus one for each mean still to compute: 3 when
            // both means are missing, 1 when both are cached.
            int nrOfPreviewTasks = (m_previewOutput.StartMean != null) ? 1 : 2;
            nrOfPreviewTasks += (m_previewOutput.SourceMean != null) ? 0 : 1;

            // An out-of-range frame or plane fails before any progress task starts.
            if (m_previewOutput.SourceFrame >= m_input.Scope.Bounds.SizeT)
            {
                GC.KeepAlive(this);
                return JobResult.Error;
            }
            
            if (m_previewOutput.SourcePlane >= m_input.Scope.GetSizeZ(m_previewOutput.SourceFrame))
            {
                GC.KeepAlive(this);
                return JobResult.Error;
            }
            monitor.BeginTask("Preview", nrOfPreviewTasks);

            if (m_previewOutput.StartMean == null)
            {
                // Means are stored in the preview output, so later previews with the same output
                // skip recomputing them.
                m_previewOutput.StartMean = CalcMean(m_input.StartFrame, m_channelSettings, new SubProgressMonitor(monitor, 1));
            }

            if (m_previewOutput.SourceMean == null)
            {
                m_previewOutput.SourceMean = CalcMean(m_previewOutput.SourceFrame, m_channelSettings, new SubProgressMonitor(monitor, 1));
            }

            // Ratio of start mean to source mean, e.g. 200 / 100 gives 2; a source mean of 0 gives
            // infinity or NaN, which falls back to 0.
            double ratio = (double)m_previewOutput.StartMean / (double)m_previewOutput.SourceMean;
            if (double.IsNaN(ratio) || double.IsInfinity(ratio))
            {
                ratio = 0;
            }

            RunPreview(m_previewOutput.SourceFrame, ratio, new SubProgressMonitor(monitor, 1));

            monitor.Done();

            GC.KeepAlive(this);
            // Reports Canceled if the monitor was cancelled, otherwise Succeeded.
            return monitor.IsCanceled ? JobResult.Canceled : JobResult.Succeeded;
        }

        protected void RunPreview(int sisFrame, double ratio, IProgressMonitor monitor)
        {
            // An out-of-range frame or plane returns silently here, without an error.
            if (sisFrame >= 0 && sisFrame < m_input.Scope.Bounds.SizeT)
            {
                if (m_previewOutput.SourcePlane >= 0 && m_previewOutput.SourcePlane < m_input.Scope.GetSizeZ(sisFrame))
                {
                    Rectangle plane = m_input.Scope.GetPlaneRectangle(sisFrame, m_previewOutput.SourcePlane);
                    Filter filter = CreateFilter(ratio);
                    Range channels = new Range(m_channelSettings.Channel, m_channelSettings.Channel);

                    int src_plane, out_plane, src_cur_frame, out_cur_frame;

                    src_plane = m_previewOutput.SourcePlane;
                    src_cur_frame = sisFrame;
                    FilterRegion srcRegion = new FilterRegion(m_input.Document, m_input.Scope, src_plane, src_cur_frame, plane, channels);

                    // An empty preview image set gets one plane of the source rectangle.
                    if (m_previewOutput.Scope.FrameCount == 0 || m_previewOutput.Scope.GetPlaneCount(0) == 0) // try to insert planes
                        m_previewOutput.Scope.InsertPlanes(0, 0, 1, plane);

                    // A plane of another size is replaced: the new plane goes in at index 0, and
                    // the old one, now at index 1, is removed.
                    if (m_previewOutput.Scope.GetPlaneRectangle(0, 0) != plane) // adapt planes
                    {
                        m_previewOutput.Scope.InsertPlanes(0, 0, 1, plane);
                        m_previewOutput.Scope.RemovePlanes(0, 1, 1);
                    }

                    out_plane = 0;
                    out_cur_frame = 0;

                    Range outChannels = new Range(0, 0);
                    IImage5D previewScope = m_previewOutput.Document.ImageContainer.GetImage(m_previewOutput.Scope.Id);

                    int chan = m_channelSettings.Channel;
                    // Output channel 0 takes the source channel's settings, so the preview
                    // displays like the input channel.
                    previewScope.SetChannelSettings(0,m_input.Scope.GetChannelSettings(chan));

                    // The output region is always frame 0, plane 0, channel 0.
                    FilterRegion outRegion = new FilterRegion(m_previewOutput.Document, previewScope, out_plane, out_cur_frame, plane, outChannels);

                    filter.setSource(srcRegion);
                    filter.setOutput(outRegion);

                    // The task label is 1-based: frame 0 shows as time point 1.
                    monitor.BeginTask(string.Format("Processing time point {0}", sisFrame + 1), 1);
                    filter.run(monitor);
                    monitor.Done();
                    GC.KeepAlive(this);
                }
                else
                {
                    GC.KeepAlive(this);
                }
            }
            else
            {
                GC.KeepAlive(this);
            }
        }
    }
}
