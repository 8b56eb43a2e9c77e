/*
 * Accumulates per-channel minimum and maximum values over many processing blocks. The constructor
 * loads an extrema evaluator from the processing registry and initialises it for one pixel size
 * and type. Gather runs the evaluator on each block and merges the results into a shared map under
 * a lock, so blocks can be gathered from several threads. GetMinMaxForChannel reads the merged
 * values, Clear empties the map for reuse, and Release finishes the evaluator once gathering is
 * over.
 */
using calnera.processing;
using calnera.processing.settings;
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.processing.data;
using calnera.ImageAbstraction;
using calnera.analysis.core;

namespace calnera.analysis.imageProcessing.utils
{
    public class MinMaxGatherer
    {
        private ProcessingObjectDescriptor m_processorHandler;
        private ImageEvaluationFilter m_processor;
        private Dictionary<ChannelIdentifier, Extrema[]> m_channelMinMaxMap;

        object m_lock = new object();

        #region Constructor

        public MinMaxGatherer(PixelSize pixelSize, PixelType pixelType)
        {
            m_processorHandler = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(ImageEvaluationIdentifiers.ExtremaEvaluatorID);
            if (m_processorHandler is null)
                throw new Exception("Necessary processor could not be loaded");

            m_processor = m_processorHandler.CreateInstance(ProcessingSettings.Empty) as ImageEvaluationFilter;
            if (m_processor is null)
                throw new Exception("Necessary processor could not be loaded");
            m_processor.Initialize(pixelSize, pixelType);
            
            m_channelMinMaxMap = new Dictionary<ChannelIdentifier, Extrema[]>();
        }

        public MinMaxGatherer(Extent extent) : this(extent.PixelSize, extent.PixelType)
        {
        }
        #endregion

        #region Methods

        public void Clear()
        {
            m_channelMinMaxMap.Clear();
        }

        public void Gather(ProcessingBlock block, ChannelIdentifier channel, SubProgressMonitor monitor)
        {
            // Only Extrema entries of the evaluator output are kept, so the array lines up with
            // the stored one element by element.
            var results = m_processor.ProcessBlock(block, block.Bounds, monitor)?.OfType<Extrema>()?.ToArray();

            lock (m_lock)
            {
                // The first block for a channel stores its own result array, and later blocks are
                // merged into that same array in place.
                if (m_channelMinMaxMap.TryGetValue(channel, out var old))
                {
                    for (int i = 0; i < old.Length; ++i)
                    {
                        // Merging widens each stored range: stored [2, 10] and a new block's [0,
                        // 8] give [0, 10].
                        old[i].Minimum = Math.Min(old[i].Minimum, results[i].Minimum);
                        old[i].Maximum = Math.Max(old[i].Maximum, results[i].Maximum);
                    }
                }
                else
                {
                    m_channelMinMaxMap[channel] = results;
                }
            }
            // The monitor is marked done after the merge, outside the lock.
            monitor.Done();
        }

        public Extrema[] GetMinMaxForChannel(ChannelIdentifier channel)
        {
            if (m_channelMinMaxMap.TryGetValue(channel, out var mma))
            {
                return mma;
            }
            // An unseen channel yields a one-element array holding a default Extrema instead of
            // null.
            return new Extrema[] { new Extrema() };
        }
        #endregion

        internal void Release()
        {
            m_processor.Finish();
        }
    }
}
