/*
 * Sets up a circle figure for a spot: white 2-pixel outline, translucent dark gray fill and radius
 * 6. Before Center is set, the bounds are centered on (0,0), giving (-6,-6,12,12).
 */
using System.Drawing;
using calnera.browser.drawing;
using calnera.browser.util;

namespace calnera.objecttrackeditor.tools
{
    class SpotFigure : CircleFigure
    {
        public static Color DefaultColor = Color.White;
        public static Color DefaultFillColor = Color.FromArgb(60, Color.DarkGray);

        public SpotFigure()
        {
            ForegroundColor = DefaultColor;
            BackgroundColor = DefaultFillColor;
            Fill = true;
            LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;

            Radius = 6;
            LineWidth = 2;
        }
    }
}
