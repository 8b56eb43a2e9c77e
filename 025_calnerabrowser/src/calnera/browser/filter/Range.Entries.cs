using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace calnera.browser.filter
{
    public partial class Range
    {
        /// <summary>The indices of all entries, each from its First to its Last.</summary>
        public Range(RangeEntry[] entries)
        {
            foreach (RangeEntry entry in entries)
            {
                for (int i = entry.First; i <= entry.Last; i++)
                    m_indices.Add(i);
            }
        }

        /// <summary>The runs of consecutive indices, in order ("1,2,3,7" gives 1..3 and 7..7).</summary>
        public IEnumerable<RangeEntry> Entries
        {
            get
            {
                int count = m_indices.Count;
                int start = 0;
                for (int i = 1; i <= count; i++)
                {
                    if (i == count || m_indices[i] != m_indices[i - 1] + 1)
                    {
                        yield return new RangeEntry(m_indices[start], m_indices[i - 1]);
                        start = i;
                    }
                }
            }
        }
    }

    /// <summary>A run of indices from First to Last, both included.</summary>
    public struct RangeEntry
    {
        public RangeEntry(int first, int last)
        {
            First = first;
            Last = last;
        }

        public int First { get; }

        public int Last { get; }
    }

    /// <summary>
    /// Range text as users type it: runs "from-to" separated by commas ("1-3, 7"). The text counts
    /// from 1 unless zeroBased is set; the range itself always holds zero-based indices.
    /// </summary>
    public static partial class RangeConverter
    {
        public static string ToString(Range range)
        {
            return ToString(range, false);
        }

        public static string ToString(Range range, bool zeroBased)
        {
            if (range == null)
                return string.Empty;
            int offset = zeroBased ? 0 : 1;
            StringBuilder text = new StringBuilder();
            foreach (RangeEntry entry in range.Entries)
            {
                if (text.Length > 0)
                    text.Append(", ");
                text.Append((entry.First + offset).ToString(CultureInfo.InvariantCulture));
                if (entry.Last != entry.First)
                    text.Append('-').Append((entry.Last + offset).ToString(CultureInfo.InvariantCulture));
            }
            return text.ToString();
        }

        /// <summary>
        /// Adds the indices of the text to range; false (range unchanged) for empty text, a
        /// part that is no number or run, a run that goes downwards or an index below the first.
        /// </summary>
        public static bool TryParse(Range range, string text, bool zeroBased)
        {
            if (range == null || string.IsNullOrWhiteSpace(text))
                return false;
            int offset = zeroBased ? 0 : 1;
            List<int> indices = new List<int>();
            foreach (string part in text.Split(new[] { ',', ';' }))
            {
                string item = part.Trim();
                if (item.Length == 0)
                    return false;
                int dash = item.IndexOf('-', 1);
                int first, last;
                if (dash < 0)
                {
                    if (!int.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out first))
                        return false;
                    last = first;
                }
                else if (!int.TryParse(item.Substring(0, dash).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out first)
                    || !int.TryParse(item.Substring(dash + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out last))
                {
                    return false;
                }
                if (last < first || first < offset)
                    return false;
                for (int i = first; i <= last; i++)
                    indices.Add(i - offset);
            }
            foreach (int index in indices)
                range.Add(index);
            return true;
        }
    }
}
