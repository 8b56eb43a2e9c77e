/*
 * Holds the header colors for analysis controls as public static fields, which the static
 * constructor fills once before the class is first used.
 */
using System.Drawing;

namespace calnera.analysisui.controls
{
    internal static class AnalysisColorTable
    {
        public static Color HeaderBackground;
        public static Color HeaderBackgroundSelected;
        public static Color HeaderText;
        public static Color HeaderTextSelected;
        public static Color HeaderShadow;
        public static Color HeaderShadowSelected;

        static AnalysisColorTable()
        {
            HeaderBackground = Color.FromArgb(161, 161, 163);
            // This is the same value as HeaderBackground, so the selected set of header colors
            // differs from the normal set only in text and shadow color.
            HeaderBackgroundSelected = Color.FromArgb(161, 161, 163);
            HeaderText = Color.FromArgb(245, 245, 245);
            HeaderTextSelected = Color.FromArgb(255, 255, 255);
            HeaderShadow = Color.FromArgb(197, 197, 197);
            HeaderShadowSelected = Color.FromArgb(242, 149, 54);
        }
    }
}
