namespace calnera.browser.util
{
    public static partial class ColorExtensions
    {
        /// <summary>
        /// The colour as one ARGB integer (alpha in the high byte), the form object classes and
        /// styles store, e.g. opaque red gives 0xFFFF0000.
        /// </summary>
        public static int ConvertToInteger(this System.Windows.Media.Color color)
        {
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }

        /// <summary>
        /// The colour of one ARGB integer (alpha in the high byte), the inverse of ConvertToInteger.
        /// </summary>
        public static System.Windows.Media.Color ConvertIntToColor(this int argb)
        {
            return System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
