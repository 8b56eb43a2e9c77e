/*
 * Sets up the circle used as the spot preview in 2D: a dashed white 2-pixel outline and an almost
 * transparent fill with alpha 20. CreateSpotTool sets its Radius and Center.
 */
using System.Drawing;
using calnera.browser.drawing;
using calnera.browser.util;

namespace calnera.objecttrackeditor.tools
{
    class SpotPreviewFigure : CircleFigure
    {
        public static Color DefaultColor = Color.White;
        public static Color DefaultFillColor = Color.FromArgb(20, DefaultColor.ChangeColorBrightness(-0.2f));

        public SpotPreviewFigure()
        {
            ForegroundColor = DefaultColor;
            BackgroundColor = DefaultFillColor;
            Fill = true;
            LineStyle = System.Drawing.Drawing2D.DashStyle.Custom;
            // The custom pattern alternates dashes of length 2 with gaps of length 4.
            CustomLineStylePattern = new float[] { 2.0f, 4.0f };
            LineWidth = 2;
        }
    }
}
