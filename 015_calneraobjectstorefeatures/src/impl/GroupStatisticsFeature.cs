/*
 * Holds one computed set of group statistics and exposes it through the index-based IFeature
 * accessors.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace calnera.objectstore.features.impl
{
    public class GroupStatisticsFeature : IFeature
    {
        /// <summary>
        /// These indexes are shared with the descriptor's member list, so each constant must match
        /// the switch arm of the same number below.
        /// </summary>
        internal const int MinIndex = 0;
        internal const int MaxIndex = 1;
        internal const int SumIndex = 2;
        internal const int MeanIndex = 3;
        internal const int CountIndex = 4;
        internal const int SdIndex = 5;

        public double Min { get; init; }
        public double Max { get; init; }
        public double Sum { get; init; }
        public double Mean { get; init; }
        public int Count { get; init; }
        public double SD { get; init; }

        /// <summary>
        /// Shows only the count, e.g. "12".
        /// </summary>
        public override string ToString()
        {
            return Count.ToString();
        }

        public double GetDoubleValue(int index)
        {
            // Count is widened to double; any index outside 0 to 5 throws.
            return index switch
            {
                0 => Min,
                1 => Max,
                2 => Sum,
                3 => Mean,
                4 => Count,
                5 => SD,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }

        /// <summary>
        /// Only Count, at index 4, has an integer form; every other index throws, including those
        /// of the double members.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            var value = index switch
            {
                4 => Count,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };

            return value;
        }

        public string GetStringValue(int index)
        {
            // Invariant culture keeps the decimal point independent of the current locale, so 2.5
            // is written "2.5", not "2,5".
            return index switch
            {
                0 => Min.ToString(CultureInfo.InvariantCulture),
                1 => Max.ToString(CultureInfo.InvariantCulture),
                2 => Sum.ToString(CultureInfo.InvariantCulture),
                3 => Mean.ToString(CultureInfo.InvariantCulture),
                4 => Count.ToString(CultureInfo.InvariantCulture),
                5 => SD.ToString(CultureInfo.InvariantCulture),
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }
    }
}
