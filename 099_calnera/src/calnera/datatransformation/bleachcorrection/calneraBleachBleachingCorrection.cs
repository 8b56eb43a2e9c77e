/*
 * Holds the settings and building blocks for bleach correction: per-channel input and output
 * descriptions, intensity statistics and an exponential fit. ScopeStatisticsJob runs
 * ScopeStatisticsFilter over every z plane of one frame and channel. It keeps a running mean and
 * pixel count that are merged tile by tile. ExponentialFitting turns a series of per-frame means
 * into three curve parameters. CopyFilter is a tiled copy filter with the default tiling strategy.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.browser.image;
using calnera.browser.jobs;
// using calnera.browser.voxels; (not in this code base; nothing of it is used here)
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Meta; (not in this code base; nothing of it is used here)
// using calnera.ImageAbstraction.Pyramid; (not in this code base; nothing of it is used here)
using calnera.objectstore;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Range = calnera.browser.filter.Range;

namespace calnera.datatransformation.bleachcorrection
{
    /// <summary>
    /// Describes one source channel: its index, an optional threshold, parameter values and the
    /// action to apply.
    /// </summary>
    public class ChannelSettings
    {
        public int Channel;
        public Nullable<double> Threshold;
        public double[] Parameters;
        public ChannelAction Action;
    }

    public class BleachCorrectionInput
    {
        private Document m_document;
        private IImage5D m_scope;
        private int m_startFrame;
        private ChannelSettings[] m_inputChannels;

        public Document Document
        {
            set { m_document = value; }
            get { return m_document; }
        }
        public IImage5D Scope
        {
            set { m_scope = value; }
            get { return m_scope; }
        }

        public int StartFrame
        {
            set { m_startFrame = value; }
            get { return m_startFrame; }
        }

        public ChannelSettings[] ChannelSettings
        {
            set { m_inputChannels = value; }
            get { return m_inputChannels; }
        }
    }
    /// <summary>
    /// Bundles the output mode, the input description, the target document or scope, given by new
    /// name or existing id, and the owning job.
    /// </summary>
    public class BleachCorrectionSettings
    {
        public BleachCorrectionOutputMode Mode;
        public BleachCorrectionInput Input;
        public Document OutputDocument;
        public String NewTargetScopeName;
        public String ExistingTargetScopeId;
        public BleachCorrectionJob Job;
    }
    /// <summary>
    /// Pairs a source channel's settings with the channel index it is written to in the output.
    /// </summary>
    public class OutputChannel
    {
        public ChannelSettings Input;
        public int Channel;

        public OutputChannel(ChannelSettings input, int channel)
        {
            Input = input;
            Channel = channel;
        }
    }
    public class BleachCorrectionOutput
    {

        public Document Document;
        public IImage5D Scope;
        public int StartFrame;
        public bool CopyStartFrames;
        public OutputChannel[] CopyChannels;
        public OutputChannel[] CorrectChannels;
        public bool SaveDocument;

        /// <summary>
        /// Returns the source channel index of each entry, in the same order. For entries mapping 2
        /// to 0 and 3 to 1 it gives [2, 3]. An entry with a null Input throws.
        /// </summary>
        internal static int[] GetInputChannels(OutputChannel[] outputChannels)
        {
            List<int> inputChannels = new List<int>();
            for (int i = 0; i < outputChannels.Length; i++)
            {
                inputChannels.Add(outputChannels[i].Input.Channel);
            }
            return inputChannels.ToArray();
        }

        /// <summary>
        /// Returns the destination channel indices in entry order; for the same two entries it
        /// gives [0, 1].
        /// </summary>
        internal static int[] GetOutputChannels(OutputChannel[] outputChannels)
        {
            List<int> outputChannelList = new List<int>();
            for (int i = 0; i < outputChannels.Length; i++)
            {
                outputChannelList.Add(outputChannels[i].Channel);
            }
            return outputChannelList.ToArray();
        }
    }

    /// <summary>
    /// A mean together with the number of pixels it covers, so that two partial results can be
    /// merged by weighting each mean by its count.
    /// </summary>
    public class ScopeStatistics
    {
        public Double Mean;
        public ulong Count;
    }

    public partial class ScopeStatisticsFilter : AbstractTiledFilter
    {

        private ScopeStatistics m_statistics;

        private Nullable<double> m_threshold;

        public ScopeStatisticsFilter(Nullable<double> threshold)
            : base()
        {
            // Tiles are at most 4096 by 4096 pixels, so a large plane is processed in several
            // filterTile calls.
            m_strategy = new SimpleTilingStrategy(4096, 4096);
            m_statistics = new ScopeStatistics();
            m_threshold = threshold;
        }
        public ScopeStatisticsFilter()
            : base()
        {
            m_strategy = new SimpleTilingStrategy(4096, 4096);
            m_statistics = new ScopeStatistics();
        }

        public ScopeStatistics Statistics
        {
            get { return m_statistics; }
        }

        /// <summary>
        /// Runs the filter once per plane for the given frames and planes of a single channel. All
        /// results accumulate into the same Statistics object, which is never reset here. Calling
        /// Run twice on one instance therefore merges both runs.
        /// </summary>
        public void Run(Document document, IImage5D scope, Range frames, Range planes, int channel, IProgressMonitor monitor)
        {
            // One monitor work unit is reserved per frame and plane pair of the requested ranges.
            int numOfTasks = frames.Count * planes.Count;
            monitor.BeginTask(numOfTasks);
            Range channelRange = new Range(channel, channel);
            Int32 numOfFrames = scope.Bounds.SizeT;
            foreach (int frame in frames)
            {
                // The frame loop stops at the first index at or past the scope's frame count, and
                // the plane loop stops at that frame's z size.
                if (frame >= numOfFrames)
                    break;
                Int32 numOfZSlices = scope.GetSizeZ(frame);
                foreach (int plane in planes)
                {
                    if (plane >= numOfZSlices)
                        break;
                    Rectangle rect = scope.GetPlaneRectangle(frame, plane);
                    FilterRegion region = new FilterRegion(document, scope, plane, frame, rect, channelRange);
                    // The region points the inherited tiled pipeline at one plane of one channel;
                    // run then calls filterTile for each tile.
                    setSource(region);
                    SubProgressMonitor subMon = new SubProgressMonitor(monitor, 1.0);
                    run(subMon);
                    subMon.Done();
                }
            }
            monitor.Done();
            GC.KeepAlive(this);
        }

        /// <summary>
        /// One input plane and no output planes: the filter only reads pixels and gathers
        /// statistics.
        /// </summary>
        unsafe public override UInt32 getNumSources()
        {
            return 1;
        }

        public override UInt32 getNumOutputs()
        {
            return 0;
        }

        unsafe public override void filterTile(UInt32 channelIndex, DataBufferArray sources, DataBufferArray outputs, IProgressMonitor monitor)
        {
            ScopeStatistics result = new ScopeStatistics();
            autoCalcAvg(sources[0], result);
            // Until a tile with pixels has arrived, the tile result is copied as it is; a first
            // tile with Count 0 leaves Count at 0, so the next tile is copied too.
            if (m_statistics.Count == 0)
            {
                m_statistics.Count = result.Count;
                m_statistics.Mean = result.Mean;
            }
            else
            {
                UInt64 count = result.Count;
                if (count > 0)
                {
                    UInt64 totalCount = m_statistics.Count + count;
                    // Count-weighted merge of the means: a mean of 10 over 100 pixels merged with
                    // a tile mean of 20 over 300 gives 10 * 0.25 + 20 * 0.75 = 17.5 over 400
                    // pixels.
                    m_statistics.Mean = m_statistics.Mean * ((Double)m_statistics.Count / (Double)totalCount) + result.Mean * ((Double)count / (Double)totalCount);
                    m_statistics.Count += result.Count;
                }
            }
        }
    }

    /// <summary>
    /// Computes the mean intensity of one channel over all z planes of one frame. Statistics stays
    /// null until run has finished.
    /// </summary>
    public class ScopeStatisticsJob : DocumentJob
    {
        private IImage5D m_scope;
        private int m_frame;
        private int m_channel;
        private ScopeStatistics m_statistics;
        private Nullable<double> m_threshold;


        public ScopeStatisticsJob(Document document, IImage5D scope, int frame, int channel, Nullable<double> threshold)
            : base(document)
        {
            m_scope = scope;
            m_frame = frame;
            m_channel = channel;
            m_threshold = threshold;
        }

        public ScopeStatisticsJob(Document document, IImage5D scope, int frame, int channel)
            : base(document)
        {
            m_scope = scope;
            m_frame = frame;
            m_channel = channel;
        }

        public ScopeStatistics Statistics
        {
            get { return m_statistics; }
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            Range frames, planes;
            int startFrame = m_frame;
            frames = new Range(startFrame, startFrame);
            // The plane range is inclusive, from 0 to the frame's z size minus one.
            planes = new Range(0, m_scope.GetSizeZ(m_frame) - 1);
            ScopeStatisticsFilter filter = new ScopeStatisticsFilter(m_threshold);
            filter.Run(Document, m_scope, frames, planes, m_channel, monitor);
            m_statistics = filter.Statistics;
            GC.KeepAlive(this);
            return JobResult.DONE;
        }
    }

    public class ExponentialFitting
    {
        /// <summary>
        /// Fits meanValues[referenceFrame + i] - minMean to A * exp(B * i) by weighted linear
        /// regression of its logarithm on i, with each point weighted by its own offset above the
        /// minimum. The results are written as A, B and minMean into parameter[0], [1] and [2], so
        /// parameter needs at least three slots.
        /// </summary>
        public void SolveLeastSquareFitting(Double[] meanValues, Double[] parameter, int referenceFrame)
        {
            int numValues = meanValues.Length;
            // Number of frames from the reference frame to the end; i runs over them, so the
            // fitted curve has i = 0 at the reference frame.
            int Z0 = numValues - referenceFrame;

            // The minimum is taken over all frames, including those before the reference frame,
            // and becomes the constant offset of the curve.
            Double minMean = meanValues[0];
            for (int frame = 1; frame < meanValues.Length; frame++)
            {
                minMean = Math.Min(minMean, meanValues[frame]);
            }

            // Weighted sums for fitting log(mean - minMean) linearly against the frame index
            Double sumW = 0.0;
            Double sumWX = 0.0;
            Double sumWXX = 0.0;
            Double sumWY = 0.0;
            Double sumWXY = 0.0;
            for (int i = 0; i < Z0; i++)
            {
                Double Z = i;
                Double deltaX = meanValues[i + referenceFrame] - minMean;
                // A frame whose mean equals the minimum has offset 0, has no logarithm, and is
                // left out of every sum. For means [100, 60, 40, 30] with reference 0, the minimum
                // is 30 and only i = 0, 1, 2 take part.
                if (deltaX != 0)
                {
                    Double av = Math.Log(deltaX);
                    sumWXX = Z * Z * deltaX + sumWXX;
                    Double weightedZ = deltaX * Z;
                    sumWXY = weightedZ * av + sumWXY;
                    sumWX = weightedZ + sumWX;
                    sumWY = av * deltaX + sumWY;
                    sumW = deltaX + sumW;
                }
            }
            // Determinant of the weighted normal equations. With fewer than two distinct usable
            // frames it is 0, and the double divisions below give infinity or NaN instead of
            // throwing.
            Double det = sumW * sumWXX - sumWX * sumWX;
            // The intercept of the log-linear fit is turned back into the amplitude A by exp; the
            // slope is the decay rate B, which is negative when the means fall.
            parameter[0] = Math.Exp((sumWY * sumWXX - sumWXY * sumWX) / det);
            parameter[1] = (sumW * sumWXY - sumWX * sumWY) / det;
            parameter[2] = minMean;
        }
    }

    /// <summary>
    /// Tiled copy filter that uses SimpleTilingStrategy with its default tile size.
    /// </summary>
    class CopyFilter : CopyImageDataFilter
    {
        public CopyFilter()
            : base()
        {
            m_strategy = new SimpleTilingStrategy();
        }
    }
}
