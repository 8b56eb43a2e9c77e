namespace calnera.browser.util
{
    /// <summary>
    /// Conversion of GDI+ colours to the WPF colours the WPF controls draw with.
    /// </summary>
    public static class ColorConversions
    {
        /// <summary>The same colour, alpha included, as a WPF colour.</summary>
        public static System.Windows.Media.Color ConvertToWPFColor(this System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
