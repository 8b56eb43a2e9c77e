using System;

namespace calnera.eveviewer.storyboard
{
    /// <summary>
    /// extension methods for formatting the time span.
    /// </summary>
    internal static class TimeSpanExtension
    {
        /// <summary>
        /// method to format the time span in hour,minute and miliseconds format.
        /// </summary>.
        /// <param name="value">value of the time span</param>
        /// <param name="forceMilliseconds">bool flag indicate whether to include miliseconds.</param>
        /// <returns>formated string in hour : minute : milisecond format.</returns>
        public static string ToFormattedString(this TimeSpan value, bool forceMilliseconds = false)
        {
            // Shows hundredths when requested or when there is a millisecond part; hours appear
            // only from one hour up, e.g. 75.5 s gives "1:15.50".
            if (forceMilliseconds || value.Milliseconds > 0)
                return value >= TimeSpan.FromHours(1) ? value.ToString("h\\:mm\\:ss\\.ff") : value.ToString("m\\:ss\\.ff");
            return value >= TimeSpan.FromHours(1) ? value.ToString("h\\:mm\\:ss") : value.ToString("m\\:ss");
        }

        /// <summary>
        /// method to return the formatted string of longer format.
        /// </summary>
        /// <param name="value">current value</param>
        /// <param name="forceSeconds">if to include seconds value in formatted string.</param>
        /// <param name="forceMilliseconds">if to include miliseconds value in formatted string.</param>
        /// <returns>a formatted string uptill the miliseconds with letters for hour, min and seconds. Trimmed for leading zeros.</returns>
        public static string ToLongFormattedString(this TimeSpan value, bool forceSeconds = false, bool forceMilliseconds = false)
        {
            // Each part appears only above its threshold and trailing space is trimmed, e.g. 1 min
            // 5.25 s gives "01m 05s 25ms"; TrimStart removes the leading zeros from the
            // millisecond part, leaving 250 as "250ms".
            return (
                (value >= TimeSpan.FromHours(1) ? value.ToString("h\\h\\ ") : "") +
                (value >= TimeSpan.FromMinutes(1) ? value.ToString("mm\\m\\ ") : "") +
                (forceSeconds || value >= TimeSpan.FromSeconds(1) ? value.ToString("ss\\s\\ ") : "") +
                (forceMilliseconds || value.Milliseconds > 0 ? value.ToString("fff\\m\\s").TrimStart('0') : "")
                ).TrimEnd();
        }
    }
}
