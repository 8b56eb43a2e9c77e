/*
 * Converts between arrays of zero-based channel indices and semicolon-separated channel lists,
 * written one-based or as stored, and parses such text back into indices. Both From methods share
 * TryParse, which differs only in whether it subtracts 1. Both return an empty array on any
 * failure, so an empty or invalid string cannot be told apart from an empty selection.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace calnera.analysis.impl
{
    internal static class ChannelRangeConverter
    {
        /// <summary>
        /// Adds 1 to each index, so [0, 2, 3] becomes "1;3;4"; an empty sequence gives an empty
        /// string.
        /// </summary>
        public static string ToOneBasedString(System.Collections.Generic.IEnumerable<int> channelsZeroBased)
        {
            return string.Join(";", System.Linq.Enumerable.Select(channelsZeroBased, i => i + 1));
        }
        public static string ToZeroBasedString(System.Collections.Generic.IEnumerable<int> channelsZeroBased)
        {
            return string.Join(";", channelsZeroBased);
        }
        /// <summary>
        /// Reads a one-based list, so "1-3,5" yields [0, 1, 2, 4].
        /// </summary>
        public static int[] FromOneBasedString(string channelsStringOneBased)
        {
            if (TryParse(channelsStringOneBased, false, out int[] parsedChannels)) return parsedChannels;

            return Array.Empty<int>();
        }
        public static int[] FromZeroBasedString(string channelsStringZeroBased)
        {
            if (TryParse(channelsStringZeroBased, true, out int[] parsedChannels)) return parsedChannels;

            return Array.Empty<int>();
        }

        /// <summary>
        /// Accepts only one number or one a-b pair once spaces are removed, and converts it to
        /// zero-based, so "3-5" gives (2, 4) and "4" gives (3, 3). Lists, other text and numbers
        /// too large for int give null.
        /// </summary>
        public static (int First, int Last)? TryParseSimpleRange(string simpleRangeOneBased)
        {
            if (string.IsNullOrEmpty(simpleRangeOneBased)) return null;

            string value = simpleRangeOneBased.Replace(" ", string.Empty);
            Regex singleChannelOrSimpleRange = new Regex(@"^(\d+)(-(\d+))?$");
            Match singleMatch = singleChannelOrSimpleRange.Match(value);
            if (!singleMatch.Success) return null;
            if (!int.TryParse(singleMatch.Groups[1].Value, out int simpleRangeStart)) return null;
            int simpleRangeEnd;

            if(singleMatch.Groups[3].Success)
            {
                if (!int.TryParse(singleMatch.Groups[3].Value, out simpleRangeEnd)) return null;
            }
            else
            {
                simpleRangeEnd = simpleRangeStart;
            }

            return (simpleRangeStart - 1, simpleRangeEnd - 1);
        }

        private static bool TryParse(string value, bool zeroBasedIndex, out int[] channels)
        {
            channels = Array.Empty<int>();

            if (string.IsNullOrEmpty(value)) return false;

            string v = value.Replace(" ", string.Empty);
            // Commas and semicolons are both accepted as separators, and one trailing separator is
            // dropped so "1;2;" parses. An empty item, as in "1;;2", fails int.TryParse below and
            // rejects the whole string.
            v = v.Replace(',', ';');

            if (v.Length > 0 && v[v.Length - 1] == ';')
            {
                v = v.Remove(v.Length - 1);
            }

            Regex channelsString = new Regex(@"(\d+(-\d+)?)(;\d+(-\d+)?)*");
            if (!channelsString.IsMatch(v)) return false;

            // The offset subtracted from every parsed number: 0 for zero-based input, 1 for
            // one-based input.
            int index = zeroBasedIndex ? 0 : 1;
            var ranges = v.Split(';');
            var intRanges = new (int start, int end)[ranges.Length];
            for (int i = 0; i < ranges.Length; i++)
            {
                // A piece with more than one dash, such as "1-2-3", splits into three parts and is
                // rejected.
                string[] bounds = ranges[i].Split('-');
                // single channel
                if (bounds.Length == 1)
                {
                    if (!int.TryParse(bounds[0], out int channelNumber)) return false;
                    intRanges[i] = (channelNumber - index, channelNumber - index);
                }
                else if (bounds.Length == 2)
                {
                    if (!int.TryParse(bounds[0], out int left)) return false;
                    if (!int.TryParse(bounds[1], out int right)) return false;
                    if (left > right) return false;
                    intRanges[i] = (left - index, right - index);
                }
                else 
                    return false;
            }

            // Ranges are expanded in input order and duplicates are kept; a reversed range such as
            // "5-3" was rejected above, so every count here is positive.
            channels = intRanges.SelectMany(x => System.Linq.Enumerable.Range(x.start, x.end - x.start + 1)).ToArray();
            return true;
        }

    }
}
