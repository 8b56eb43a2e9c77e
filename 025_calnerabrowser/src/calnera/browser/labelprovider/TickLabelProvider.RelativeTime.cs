using System;
using System.Globalization;

namespace calnera.browser.labelprovider
{
    public static partial class TickLabelProvider
    {
        /// <summary>A time from the start of the image set, as h:mm:ss.fff (as <see cref="GetRelativeTimestamp"/>).</summary>
        public static string FormatRelative(TimeSpan time)
        {
            return time.ToString(@"h\:mm\:ss\.fff", CultureInfo.InvariantCulture);
        }
    }
}
