namespace Zenlelio.Micro.Utilities
{
    /// <summary>Format strings of numbers.</summary>
    public static class StringFormatHelper
    {
        /// <summary>The fixed-point format with the given number of decimals, such as "F2"; a negative count gives "F0".</summary>
        public static string DoubleStringFormat(int numberOfDigits)
        {
            return "F" + Math.Max(0, numberOfDigits).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
