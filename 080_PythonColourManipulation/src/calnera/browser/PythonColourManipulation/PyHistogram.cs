/*
 * Wraps a HistogramData filled by get_histogram, together with the channels array it was computed
 * for. A channel number is mapped to its data row by its position in that array, so row i belongs
 * to channels[i]. Scripts can read a channel's bin counts, its first and last non-empty bins, and
 * the total bin count.
 */
using calnera.browser.jobs;
using calnera.shareui.controls.histogram;
using TeltaTec.Scripting;
using System;

namespace calnera.browser.PythonColourManipulation
{
    [ScriptingType("calnera_color.Histogram")]
    [ScriptingDoc("This class contains the data for a calculated histogram for one or more channels. Use calnera_core.ImageSet.get_histogram to create one.")]
    class PyHistogram
    {
        private HistogramData data;
        private int[] channels;

        [ScriptingIgnore]
        public PyHistogram(HistogramData data, int[] channels)
        {
            this.data = data;
            this.channels = channels;
        }

        [ScriptingIgnore]
        public override bool Equals(object obj)
        {
            var rhs = obj as PyHistogram;
            if (rhs == null)
                return false;

            // channels is compared by reference, so two histograms over equal but separate arrays
            // are not equal.
            return rhs.channels == channels && rhs.data == data;
        }

        [ScriptingIgnore]
        public override int GetHashCode()
        {
            // Combines the array's reference-based hash with the data's hash, consistent with
            // Equals.
            return channels.GetHashCode() + 31 * data.GetHashCode();
        }

        [ScriptingName("get_data_for_channel")]
        [ScriptingDoc(@"Gets the histogram data for a channel in the histogram.

:param channel: The 0-based index of the channel. The histogram must have already been created for this channel.
:return: Histogram data for the specified channel.")]
        public ulong[] GetDataForChannel(int channel)
        {
            // For example, channels [2, 5] with channel 5 give row 1; a channel not in the array
            // gives -1, which is passed on unchanged.
            int index = Array.IndexOf(channels, channel);
            var histogramData = data.GetDataRowForIndex(index);
            return histogramData.Values;
        }

        [ScriptingName("get_range_for_channel")]
        [ScriptingDoc(@"Gets the histogram data range for a channel in the histogram.

:param channel: The 0-based index of the channel. The histogram must have already been created for this channel.
:return: Range, as a list with [0] = min and [1] = max.")]
        public int[] GetHistogramRangeForChannel(int channel)
        {
            int index = Array.IndexOf(channels, channel);
            var histogramData = data.GetDataRowForIndex(index);

            // iterate to find the first and last non-zero value
            int first = -1;
            int last = -1;
            // Returns bin indices, not intensities: counts [0, 3, 0, 7, 0] give [1, 3], and an
            // all-zero row gives [-1, -1].
            for (int i = 0; i < histogramData.Values.Length; i++)
            {
                if (histogramData.Values[i] != 0)
                {
                    last = i;
                }
                // first is set only at the first non-zero bin, while last is updated at every one.
                if (first == -1 && histogramData.Values[i] != 0)
                {
                    first = i;
                }
            }
            return new[] { first, last };
        }

        [ScriptingName("get_bin_count")]
        [ScriptingDoc(@"Gets the number of bins in the histogram.

:return: Number of data bins used to create this histogram.")]
        public int GetBinCount()
        {
            return data.BinCount;
        }
    }
}
