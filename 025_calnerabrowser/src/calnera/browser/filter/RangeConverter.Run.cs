namespace calnera.browser.filter
{
    public static partial class RangeConverter
    {
        /// <summary>The text of the run from first to last ("2-5", or "3" for one index).</summary>
        public static string ToString(int first, int last, bool zeroBased)
        {
            return ToString(new Range(first, last), zeroBased);
        }
    }
}
