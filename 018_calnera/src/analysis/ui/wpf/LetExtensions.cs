using System;

namespace calnera.analysis.ui.wpf
{
    public static class LetExtensions
    {
        /// <summary>
        /// Runs <paramref name="action"/> with <paramref name="value"/>; with the null-conditional
        /// call (<c>x?.Let(…)</c>) it runs only for a value that is there.
        /// </summary>
        public static void Let<T>(this T value, Action<T> action)
        {
            action(value);
        }
    }
}
