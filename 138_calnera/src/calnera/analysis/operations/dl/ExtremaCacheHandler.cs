using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.processing.data;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace calnera.analysis.operations.dl
{
    /// <summary>
    /// Value ranges (extrema) of the input channels used to normalise the model input, one per
    /// channel and timepoint; aggregated over timepoints and/or channels one entry serves them.
    /// </summary>
    public class ExtremaCacheHandler
    {
        private readonly Dictionary<(int, ChannelIdentifierWithComponent), Extrema> m_data = new Dictionary<(int, ChannelIdentifierWithComponent), Extrema>();
        private readonly object m_sync = new object();

        public bool AggregateOverTimepoints { get; set; }

        public bool AggregateOverChannels { get; set; }

        /// <summary>Whether every channel has a range at the timepoint.</summary>
        public bool IsCached(ChannelIdentifierWithComponent[] channels, int timepoint)
        {
            return channels.All(c => GetData(timepoint, c) != null);
        }

        /// <summary>One range for all channels and timepoints.</summary>
        public void SetData(Extrema extrema) => SetData(-1, null, extrema);

        /// <summary>The range of the channel over all timepoints.</summary>
        public void SetData(ChannelIdentifierWithComponent channel, Extrema extrema) => SetData(-1, channel, extrema);

        public void SetData(int timeSpan, ChannelIdentifierWithComponent channel, Extrema extrema)
        {
            lock (m_sync)
            {
                m_data[Key(timeSpan, channel)] = extrema;
            }
        }

        /// <summary>The range of the channel at the timepoint; null when none is cached.</summary>
        public Extrema GetData(int timepoint, ChannelIdentifierWithComponent channel)
        {
            lock (m_sync)
            {
                return m_data.TryGetValue(Key(timepoint, channel), out Extrema extrema) ? extrema : null;
            }
        }

        private (int, ChannelIdentifierWithComponent) Key(int timepoint, ChannelIdentifierWithComponent channel)
        {
            return (AggregateOverTimepoints ? -1 : timepoint, AggregateOverChannels ? null : channel);
        }
    }

    /// <summary>One tile of a batch: the part written back and the larger part read for the model.</summary>
    public class ImageTileDef
    {
        public int TileIndex { get; set; }
        public int Timepoint { get; set; }
        public ImageRegion Tile { get; set; }
        public ImageRegion TileWithBorder { get; set; }
    }

    /// <summary>The input tensor of one batch and its tiles, slot by slot.</summary>
    public class BatchBlockDef : IDisposable
    {
        public ImageTileDef[] Tiles { get; set; }
        public Tensor<float> InputImage { get; set; }

        /// <summary>The model's outputs for the batch, one tensor per output.</summary>
        public Tensor<float>[] ResultImages { get; set; }

        /// <summary>Drops the batch's tensors once its tiles are written.</summary>
        public void Dispose()
        {
            InputImage = null;
            ResultImages = null;
        }
    }
}
