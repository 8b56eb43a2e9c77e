using System.Globalization;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Texts of durations in the unit that fits them: µs, ms, s, or minutes and hours as
    /// h:mm:ss.fff.
    /// </summary>
    public static class TimeStringFormatter
    {
        public static string SecondsToString(double seconds)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds))
            {
                return string.Empty;
            }

            var abs = Math.Abs(seconds);
            if (abs > 0 && abs < 1e-3)
            {
                return (seconds * 1e6).ToString("0.##", CultureInfo.CurrentCulture) + " µs";
            }

            if (abs > 0 && abs < 1)
            {
                return (seconds * 1e3).ToString("0.##", CultureInfo.CurrentCulture) + " ms";
            }

            if (abs < 60)
            {
                return seconds.ToString("0.###", CultureInfo.CurrentCulture) + " s";
            }

            var span = TimeSpan.FromSeconds(abs);
            var text = string.Format(CultureInfo.CurrentCulture, "{0}:{1:00}:{2:00}.{3:000}", (int)span.TotalHours, span.Minutes, span.Seconds, span.Milliseconds);
            return seconds < 0 ? "-" + text : text;
        }

        public static string MillisecondsToString(double milliseconds)
        {
            return SecondsToString(milliseconds / 1000.0);
        }
    }
}
