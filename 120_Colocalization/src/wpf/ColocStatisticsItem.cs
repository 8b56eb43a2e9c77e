/*
 * Holds the label and two preformatted value strings for one statistics row; the constants give
 * the row labels and the number formats callers pass in.
 */
namespace Colocalization.wpf
{
    /// <summary>
    /// Combines two values of type double OR long into one "colocalization"
    /// value. This prepares the text for the panels textbox control.
    /// </summary>
    internal class ColocStatisticsItem
    {
        /// <summary>
        /// Row labels shown in the panel; callers pass one of these as the item name.
        /// </summary>
        public const string Count = "Total";
        public const string CountX = "Channel X";
        public const string CountY = "Channel Y";
        public const string CountXY = "Mixed";
        public const string Percent = "Percent";
        public const string Pearson = "Pearson";
        public const string Overlap = "Overlap";
        public const string Overlap_k1 = "Overlap k1";
        public const string Overlap_k2 = "Overlap k2";
        public const string Coloc_m1 = "Colocalization m1";
        public const string Coloc_m2 = "Colocalization m2";

        /// <summary>
        /// "f4" prints four decimals, so 0.12345 becomes "0.1235"; "p" prints a percentage with
        /// culture-dependent spacing, so 0.5 shows as fifty percent.
        /// </summary>
        public const string FormatDouble = "f4";
        public const string FormatPercent = "p";

        public ColocStatisticsItem(string name, long v1, long v2)
        {
            Name = name;
            // Counts are formatted with the current culture and no format string.
            V1 = v1.ToString();
            V2 = v2.ToString();
        }

        public ColocStatisticsItem(string name, double v1, double v2, string format = FormatDouble)
        {
            Name = name;
            // NaN, e.g. an undefined coefficient, shows as "-" instead of "NaN".
            V1 = double.IsNaN(v1) ? "-" : v1.ToString(format);
            V2 = double.IsNaN(v2) ? "-" : v2.ToString(format);
        }

        public string Name { get; }
        public string V1 { get; }
        public string V2 { get; }
    }
}
