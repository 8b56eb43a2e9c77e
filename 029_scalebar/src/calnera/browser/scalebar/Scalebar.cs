/*
 * Renders a scalebar into a bitmap for overlay on an image view and works out where that bitmap
 * goes. Settings come from ScalebarPreferences through UpdateScalebar, which runs at construction,
 * after SwitchToZoomBehaviour, and whenever the preference page raises its static settings event;
 * it then raises ScalebarUpdated. Callers set ScalebarHUDExtent, call Draw with the current pixel
 * size to rebuild the bitmap, then read ScalebarFigure and GetHUDPosition. Draw takes the bar
 * length in pixels from a fixed caption value or a rounded dynamic length, then hands off to one
 * of two layout methods that draw the bar, optional end ticks and an outlined caption.
 */
using System.Drawing.Text;


using calnera.units;


using Microsoft.Extensions.Logging;

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace calnera.browser.scalebar
{
    public class Scalebar : IDisposable
    {
        #region Fields

        // Constants
        static readonly int m_minimumWidth = 50;
        static readonly int m_endpointHeight = 5;
        /// <summary>
        /// Margin in pixels between the bitmap and the HUD edges; half of it also separates the bar
        /// from a caption placed to its right.
        /// </summary>
        static readonly int m_borderSize = 10;

        // Variables
        Font m_font;
        Color m_color;
        bool m_showBorder = true;
        bool m_showCaption = true;
        /// <summary>
        /// Value shown as the caption; in dynamic mode Draw replaces it on each call, in fixed mode
        /// UpdateScalebar resets it from the preferences.
        /// </summary>
        UnitValue m_caption;
        /// <summary>
        /// Bar thickness in pixels before scaling, derived from the design height level by
        /// UpdateScalebar.
        /// </summary>
        int m_barHeight;
        /// <summary>
        /// Bar length in pixels computed by Draw and read by the two layout methods.
        /// </summary>
        long m_scalebarLength;
        bool m_showEndpoints;
        ZoomBehaviour m_zoomBehaviour;

        public CaptionPosition CaptionPosition
        {
            get; private set;
        }
        /// <summary>
        /// Owned by this instance: Draw disposes the previous bitmap whenever it builds a new one,
        /// and Dispose releases the last one.
        /// </summary>
        Bitmap currentBitmap = null;

        #endregion

        #region Properties

        public ScalebarPosition Position { get; private set; }

        /// <summary>
        /// Size of the area the scalebar is shown in; Draw hides bars that don't fit it and
        /// GetHUDPosition aligns against it, so it has to be set before either is called.
        /// </summary>
        public Size ScalebarHUDExtent { get; set; }

        public Bitmap ScalebarFigure { get { return currentBitmap; } }

        #endregion

        #region Methods

        public Scalebar()
        {
            // Load prefs and set variables
            UpdateScalebar(null, null);

            // Subscribing to the static preference event keeps this instance reachable until
            // Dispose unsubscribes it.
            ScalebarPreferencesPage.ScalebarSettingsUpdated += UpdateScalebar;
        }

        public void Dispose()
        {
            ScalebarPreferencesPage.ScalebarSettingsUpdated -= UpdateScalebar;
            currentBitmap?.Dispose();
        }

        /// <summary>
        /// Computes the top-left corner for ScalebarFigure inside ScalebarHUDExtent, so Draw must
        /// have produced a bitmap first. X follows the horizontal part of Position with a margin of
        /// m_borderSize, and Y puts the bitmap m_borderSize from the top or bottom edge.
        /// </summary>
        public Point GetHUDPosition()
        {
            Point hudPosition = new();
            int hudWidth = ScalebarHUDExtent.Width;
            int hudHeight = ScalebarHUDExtent.Height;

            switch (Position)
            {
                case ScalebarPosition.BOTTOM_LEFT:
                case ScalebarPosition.TOP_LEFT:
                    hudPosition.X = m_borderSize;
                    // right now it is not clearly seen if scalebar exceeds the width of the view port!
                    if (hudPosition.X + currentBitmap.Width > ScalebarHUDExtent.Width && CaptionPosition ==
                        CaptionPosition.RIGHT)
                    { hudPosition.X = -5; }
                    break;

                case ScalebarPosition.BOTTOM_CENTER:
                case ScalebarPosition.TOP_CENTER:
                    // Example: a 400-pixel-wide HUD and a 120-pixel bitmap give X = 140.
                    hudPosition.X = (hudWidth - currentBitmap.Width) / 2;
                    // With the caption on the left, a centered bitmap at least as wide as the HUD
                    // is pinned to X = 1 so its left edge, where the caption starts, stays inside
                    // the view.
                    if (CaptionPosition == CaptionPosition.LEFT && hudPosition.X <= 0)
                    { hudPosition.X = 1; }
                    else if (CaptionPosition == CaptionPosition.RIGHT)
                    {
                        if (hudPosition.X + currentBitmap.Width >= ScalebarHUDExtent.Width)
                        { hudPosition.X = -5; }
                    }
                    break;

                case ScalebarPosition.BOTTOM_RIGHT:
                case ScalebarPosition.TOP_RIGHT:
                    // Right-aligned: with a 400-pixel HUD and a 120-pixel bitmap X is 400 - 10 -
                    // 120 = 270.
                    hudPosition.X = hudWidth - m_borderSize - currentBitmap.Width;
                    if (hudPosition.X < 0 && CaptionPosition == CaptionPosition.LEFT)
                    { hudPosition.X = 1; }
                    break;
            }

            // Bottom positions measure up from the lower edge; a HUD height of 300 and a bitmap
            // height of 30 give Y = 260.
            if (Position is ScalebarPosition.BOTTOM_LEFT or ScalebarPosition.BOTTOM_CENTER or
                ScalebarPosition.BOTTOM_RIGHT)
            { hudPosition.Y = hudHeight - m_borderSize - currentBitmap.Height; }
            else { hudPosition.Y = m_borderSize; }

            return hudPosition;
        }

        /// <summary>
        /// Switches between fixed and dynamic length by writing the mode into the scalebar
        /// preferences and reloading the settings; returns false without changing anything when the
        /// mode is already active. Switching to fixed also stores the length the dynamic mode
        /// computes for zoomedPixelSize, as a number and unit symbol, as the fixed value.
        /// </summary>
        public bool SwitchToZoomBehaviour(ZoomBehaviour behaviour, double zoomedPixelSize)
        {
            if (behaviour == m_zoomBehaviour) { return false; }

            if (behaviour == ZoomBehaviour.FIXED)
            {
                // Retrieve preferences and store the current dynamic length as fixed value
                var prefs = calnera.Browser.PreferencesService.getPreferences("com.calnera.browser.plugin.scalebar");
                var node = prefs.getRootNode();
                var uv = Length.Micrometers(CalculateDynamicScalebarLength(zoomedPixelSize)).AsUnitValue();
                node.setInt32("ZoomBehaviour", (int)ZoomBehaviour.FIXED);
                node.setDouble("FixedValue", uv.NumericValue);
                node.setString("FixedSymbol", uv.Symbol);
            }
            else if (behaviour == ZoomBehaviour.DYNAMIC)
            {
                // Dynamic scalebar mode was activated.
                // Dynamic mode prefs are already set but we need to switch modes.
                var prefs = calnera.Browser.PreferencesService.getPreferences("com.calnera.browser.plugin.scalebar");
                var node = prefs.getRootNode();
                node.setInt32("ZoomBehaviour", (int)ZoomBehaviour.DYNAMIC);
            }

            // Update scalebar
            UpdateScalebar(null, null);
            return true;
        }

        /// <summary>
        /// Copies the current design from ScalebarPreferences into the fields and raises
        /// ScalebarUpdated, passing on the event arguments it received (null when called
        /// internally).
        /// </summary>
        private void UpdateScalebar(object sender, EventArgs e)
        {
            ScalebarDesign design = ScalebarPreferences.GetPreferences();

            m_color = design.Color;

            // current preferences are not given, but only the caption
            if (design.ZoomBehaviour == ZoomBehaviour.FIXED || m_caption == null)
            {
                m_caption = design.FixedUnitValue;
            }

            m_font = design.Font;
            // Height level to pixels: level 0 gives 5, level 2 gives 15.
            m_barHeight = (design.Height + 1) * 5;
            m_showBorder = design.ShowBorder;
            m_showCaption = design.ShowCaption;
            m_showEndpoints = design.ShowEndpoints;
            m_zoomBehaviour = design.ZoomBehaviour;
            Position = design.Position;
            CaptionPosition = design.CaptionPosition;

            ScalebarUpdated?.Invoke(this, e);
        }

        public event EventHandler ScalebarUpdated;

        /// <summary>
        /// Rounds the length covered by m_minimumWidth pixels up to the next value of the form 2, 5
        /// or 10 times a power of ten; callers treat the result as micrometers. Example: pixel size
        /// 0.37 gives l = 18.5, p = 10, v = 1.85, so 20; pixel size 0.8 gives l = 40, v = 4, so 50.
        /// </summary>
        private double CalculateDynamicScalebarLength(double zoomedPixelSize)
        {
            double l = m_minimumWidth * zoomedPixelSize;
            double p = Math.Pow(10, Math.Floor(Math.Log10(l)));
            double v = l / p;

            if (v < 2) { return 2 * p; }
            else if (v < 5) { return 5 * p; }
            else { return 10 * p; }
        }

        /// <summary>
        /// Rebuilds ScalebarFigure for the given pixel size; viewerWidth limits a bar with its
        /// caption on the right, aspectRatio stretches the dynamic bar, and scaling enlarges bar,
        /// caption and font. On success the try block returns; an exception is logged and execution
        /// falls through to an empty 1x1 bitmap. The finally block disposes the previous bitmap on
        /// every path, including the early return for an oversized bar.
        /// </summary>
        public void Draw(double zoomedPixelSize, int viewerWidth, double aspectRatio = 1.0, double scaling = 1.0)
        {
            var oldBitmap = currentBitmap;

            //Check scaling is valid
            try
            {
                // Zero would be a divisor in the length and caption calculations below, so zero or
                // infinite inputs are rejected and end up logged as warnings.
                if (double.IsInfinity(zoomedPixelSize) || zoomedPixelSize == 0)
                    throw new ArgumentException("Invalid argument value.", nameof(zoomedPixelSize));

                if (double.IsInfinity(scaling) || scaling == 0)
                    throw new ArgumentException("Invalid argument value.", nameof(scaling));


                //Calculate dynamic length scalebar
                if (m_zoomBehaviour == ZoomBehaviour.FIXED)
                {
                    // Fixed mode: the caption's base value times 1e6, divided by the pixel size
                    // and rounded up, gives the bar length in pixels; a base value of 1e-4 at
                    // pixel size 0.37 gives 100 / 0.37 = 270.3, so 271 pixels.
                    m_scalebarLength = (long)Math.Ceiling(m_caption.NumericBaseValue * 1e6 / zoomedPixelSize);
                }
                else if (m_zoomBehaviour == ZoomBehaviour.DYNAMIC)
                {
                    // Example: 20 micrometers at 0.37 per pixel with aspect ratio 1 gives
                    // ceil(54.05) = 55 pixels.
                    double l = CalculateDynamicScalebarLength(zoomedPixelSize);
                    m_caption = Length.Micrometers(l).AsUnitValue();
                    // Calculate length of dynamic scalebar with aspect ratio correction
                    m_scalebarLength = (long)Math.Ceiling(l / zoomedPixelSize * aspectRatio);
                    // A bar longer than the HUD minus both margins is hidden; with a 400-pixel HUD
                    // the limit is 380 pixels.
                    if (m_scalebarLength > ScalebarHUDExtent.Width - m_borderSize * 2)
                    {
                        currentBitmap = new Bitmap(1, 1);   // 1x1 bitmap so the scalebar disappears
                        return;
                    }
                    // The caption value is scaled only while the layout methods measure and draw
                    // it; the division after the switch restores it for the next call.
                    m_caption.NumericValue *= scaling;
                }

                // Check caption position to decide further iteration
                //Creating a bitmap with two sides dynamic caption
                switch (CaptionPosition)
                {
                    case CaptionPosition.TOP:
                    case CaptionPosition.BOTTOM:
                        currentBitmap = DrawWithCaptionTopOrBottom(scaling, viewerWidth);
                        break;
                    case CaptionPosition.LEFT:
                    case CaptionPosition.RIGHT:
                        currentBitmap = DrawWithCaptionLeftOrRight(scaling, viewerWidth);
                        break;
                }

                if (m_zoomBehaviour == ZoomBehaviour.DYNAMIC)
                {
                    m_caption.NumericValue /= scaling;
                }

                return;
            }
            catch (ArgumentException ae)
            {
                Microsoft.Extensions.Logging.Log4NetCompatibility.Warn(LogManager.GetLogger(typeof(Scalebar)), "Error trying to draw the scalebar.", ae);
            }
            catch (Exception e)
            {
                Microsoft.Extensions.Logging.Log4NetCompatibility.Error(LogManager.GetLogger(typeof(Scalebar)), "Error trying to draw the scalebar.", e);
            }

            finally
            {
                oldBitmap?.Dispose();
            }

            // Reached only after an exception, since the successful and oversized paths return
            // inside the try block.
            currentBitmap = new Bitmap(1, 1); // default to a bitmap with nothing in it
        }

        /// <summary>
        /// Fills the bar rectangle and, when borders are on, outlines it one pixel outside. The
        /// fill covers columns X to X+Width-1; the expanded rectangle drawn with a 1-pixel pen runs
        /// from X-1 to X+Width, just around the fill.
        /// </summary>
        void DrawBar(Graphics graphics, Rectangle bar)
        {
            // Fill bar
            using (Brush brush = new SolidBrush(m_color))
            { graphics.FillRectangle(brush, bar); }

            // If border show crate a new pen
            if (m_showBorder)
            {
                Pen pen = new(GenerateBorderColor());

                // expand rectangle "outwards"
                bar.X -= 1;
                bar.Y -= 1;
                bar.Width += 1;
                bar.Height += 1;

                // Draw scalebar
                graphics.DrawRectangle(pen, bar);
            }
        }

        /// <summary>
        /// Fills the bar as one U-shaped polygon whose two ends rise above bar.Y as tick marks,
        /// then outlines it one pixel outside like DrawBar. Ticks are shortHeight wide and rise
        /// twice that; a 13-pixel bar gives shortHeight 3, so ticks 3 wide and 6 pixels above the
        /// bar. The layout methods reserve that rise as extraHeight.
        /// </summary>
        void DrawBarWithEndpoints(Graphics graphics, Rectangle bar)
        {
            int shortHeight = (bar.Height) / 5 + 1;

            int barRight = bar.X + bar.Width;
            int top = bar.Y - shortHeight * 2;
            int barBottom = bar.Y + bar.Height;

            int innerLeft = bar.X + shortHeight;
            int innerRight = barRight - shortHeight;

            Point[] points = [
				new Point(bar.X, barBottom),
				new Point(bar.X, top),
				new Point(innerLeft, top),
				new Point(innerLeft, bar.Y),
				new Point(innerRight, bar.Y),
				new Point(innerRight, top),
				new Point(barRight, top),
				new Point(barRight, barBottom)
			];

            // Fill bar
            using (Brush brush = new SolidBrush(m_color))
            { graphics.FillPolygon(brush, points); }

            // If border show crate a new pen
            if (m_showBorder)
            {
                Pen pen = new(GenerateBorderColor());

                // expand polygon "outwards"
                points = [
					new Point(bar.X - 1, barBottom),
					new Point(bar.X - 1, top - 1),
					new Point(innerLeft, top - 1),
					new Point(innerLeft, bar.Y - 1),
					new Point(innerRight - 1, bar.Y - 1),
					new Point(innerRight - 1, top - 1),
					new Point(barRight, top - 1),
					new Point(barRight, barBottom),
				];

                // Draw scalebar
                graphics.DrawPolygon(pen, points);
            }
        }

        /// <summary>
        /// Converts the caption text to a path at the font size times scaling, strokes it with a
        /// 2-pixel border-color pen when borders are on, then fills it in the bar color on top, so
        /// the fill covers the inner half of the stroke.
        /// </summary>
        void DrawCaption(Graphics graphics, Point origin, StringFormat format, double scaling)
        {
            graphics.InterpolationMode = InterpolationMode.High;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            graphics.CompositingQuality = CompositingQuality.HighQuality;

            using GraphicsPath path = new();
            // Add caption
            path.AddString(m_caption.GetFormatedStringValue("#.##"), m_font.FontFamily, (int)m_font.Style,
                           m_font.Size * (float)scaling, origin, format);

            if (m_showBorder)
            {
                Pen pen = new(GenerateBorderColor(), 2);
                graphics.DrawPath(pen, path);
            }

            // Fill caption
            using Brush brush = new SolidBrush(m_color);
            graphics.FillPath(brush, path);
        }

        // Determines X-position of text
        // horizontal scalebar --> text can be positioned in the middle, so different options
        int GetTextXTopBottom(int bmpWidth, int actualFontWidth)
        {
            switch (Position)
            {
                case ScalebarPosition.BOTTOM_LEFT:
                case ScalebarPosition.TOP_LEFT:
                    return 0;

                case ScalebarPosition.BOTTOM_CENTER:
                case ScalebarPosition.TOP_CENTER:
                    // A 120-pixel bitmap and 60-pixel text give 30.
                    return (bmpWidth - actualFontWidth) / 2;

                default: //ScalebarPosition.BOTTOM_RIGHT or ScalebarPosition.TOP_RIGHT
                    return bmpWidth - actualFontWidth;
            }
        }

        // topOrBottom: determines X-position of bar
        int GetBarXTopBottom(int bmpWidth, int actualBarWidth)
        {
            // The 1-pixel offset puts the bar outline, drawn one pixel left of the bar rectangle,
            // at column 0 of the bitmap.
            switch (Position)
            {
                case ScalebarPosition.BOTTOM_LEFT:
                case ScalebarPosition.TOP_LEFT:
                    return 1;   // zero was creating issues with scalebar not showing at the beginning

                case ScalebarPosition.BOTTOM_CENTER:
                case ScalebarPosition.TOP_CENTER:
                    return 1 + (bmpWidth - actualBarWidth) / 2;

                default: //ScalebarPosition.BOTTOM_RIGHT or ScalebarPosition.TOP_RIGHT
                    return 1 + bmpWidth - actualBarWidth;
            }
        }

        /// <summary>
        /// Lays out the bar with the caption stacked above or below it. The bitmap is as wide as
        /// the longer of bar and caption and as high as bar, tick room and caption together. The
        /// bar rectangle is two pixels smaller than its slot, which leaves room for the outline
        /// drawn one pixel outside it.
        /// </summary>
        Bitmap DrawWithCaptionTopOrBottom(double scaling, int viewerWidth)
        {
            int actualFontWidth = m_showCaption
                                      ? (int)(TextRenderer.MeasureText(m_caption.GetFormatedStringValue("#.##"),
                                          m_font).Width * scaling / 1.25)
                                      : 0;
            int actualFontHeight = m_showCaption ? (int)(m_font.Height * scaling) : 0;

            // Calculate dynamic size of scalebar
            int actualBarWidth = (int)(m_scalebarLength * (m_zoomBehaviour == ZoomBehaviour.DYNAMIC ? scaling : 1.0));
            int actualBarHeight = (int)(m_barHeight * scaling);
            // Twice DrawBarWithEndpoints' shortHeight for a rectangle actualBarHeight - 2 high:
            // bar height 15 gives 13 / 5 + 1 = 3, so 6 extra rows.
            int extraHeight = m_showEndpoints ? ((actualBarHeight - 2) / 5 + 1) * 2 : 0;
            int bmpWidth = Math.Max(actualBarWidth, actualFontWidth);
            // The tick room comes first in both layouts; the bar also moves below the text when
            // the caption is on top, plus one pixel for its outline.
            int barY = 1 + (CaptionPosition == CaptionPosition.TOP ? actualFontHeight : 0) + extraHeight;
            int captionY = (CaptionPosition == CaptionPosition.BOTTOM ? actualBarHeight : 0) + extraHeight;

            // A caption wider than the HUD yields an empty 1x1 bitmap instead.
            if (actualFontWidth > ScalebarHUDExtent.Width)
            { return new Bitmap(1, 1); }

            Bitmap bmp = new(bmpWidth, actualBarHeight + extraHeight + actualFontHeight);
            using (var graphics = Graphics.FromImage(bmp))
            {
                Rectangle bar = new(GetBarXTopBottom(bmpWidth, actualBarWidth), barY, actualBarWidth - 2,
                                    actualBarHeight - 2);

                if (m_showEndpoints) { DrawBarWithEndpoints(graphics, bar); }
                else { DrawBar(graphics, bar); }
                // Draw caption
                if (m_showCaption)
                {
                    Point captionPosition = new(GetTextXTopBottom(bmpWidth, actualFontWidth), captionY);
                    StringFormat format = new()
                                              {
                                                  Alignment = StringAlignment.Near
                                              };
                    DrawCaption(graphics, captionPosition, format, scaling);
                }
            }

            return bmp;
        }

        /// <summary>
        /// Lays out the bar with the caption beside it. With the caption on the right the bar is
        /// clamped so bar plus caption fit viewerWidth, and a gap of m_borderSize / 2 = 5 pixels
        /// separates them; with it on the left the bar starts after the caption. Height is the
        /// taller of bar-with-ticks and caption.
        /// </summary>
        Bitmap DrawWithCaptionLeftOrRight(double scaling, int viewerWidth)
        {
            int captionWidth = m_showCaption
                                   ? (int)(TextRenderer.MeasureText(m_caption.GetFormatedStringValue("#.##"),
                                       m_font).Width * scaling / 1.25)
                                   : 0;
            int captionHeight = m_showCaption ? (int)(m_font.Height / 1.5 * scaling) : 0;

            //Calculate dynamic size of scalebar
            int actualBarWidth = (int)(m_scalebarLength * (m_zoomBehaviour == ZoomBehaviour.DYNAMIC ? scaling : 1.0));
            if (CaptionPosition == CaptionPosition.RIGHT)
            { actualBarWidth = Math.Min(viewerWidth - captionWidth, actualBarWidth); }

            int actualBarHeight = (int)(m_barHeight * scaling);
            int extraHeight = m_showEndpoints ? ((actualBarHeight - 2) / 5 + 1) * 2 : 0;
            int bmpWidth = actualBarWidth + (CaptionPosition == CaptionPosition.RIGHT ? m_borderSize / 2 : 0) +
                           captionWidth;
            int bmpHeight = Math.Max(actualBarHeight + extraHeight, captionHeight);
            int barX = 1 + (CaptionPosition == CaptionPosition.LEFT ? captionWidth : 0);
            int captionX = CaptionPosition == CaptionPosition.RIGHT ? actualBarWidth + m_borderSize / 2 : 0;

            if (captionWidth > ScalebarHUDExtent.Width)
            { return new Bitmap(1, 1); }

            Bitmap bmp = new(bmpWidth, bmpHeight);
            using (var graphics = Graphics.FromImage(bmp))
            {
                // Centering with bmpHeight - actualBarHeight + extraHeight pushes the bar down by
                // half the tick room: bitmap 21, bar 15 and extra 6 give Y = 1 + 6 = 7, so ticks
                // rising 6 pixels reach row 1.
                Rectangle bar = new(barX, 1 + ((bmpHeight - actualBarHeight + extraHeight) / 2),
                                    actualBarWidth - 2, actualBarHeight - 2);

                if (m_showEndpoints) { DrawBarWithEndpoints(graphics, bar); }
                else { DrawBar(graphics, bar); }
                // Draw caption
                if (m_showCaption)
                {
                    // The caption box is taken as 1.25 times captionHeight and centered
                    // vertically, less two pixels.
                    Point captionPosition = new(captionX, (int)((bmp.Height - (captionHeight * 1.25) - 2) / 2));
                    StringFormat format = new StringFormat();

                    DrawCaption(graphics, captionPosition, format, scaling);
                }
            }

            return bmp;
        }

        /// <summary>
        /// Picks black or white for outlines against the fill color: colors with an HSL brightness
        /// of at least 0.5 get black, darker ones white.
        /// </summary>
        Color GenerateBorderColor()
        {
            return m_color.GetBrightness() >= 0.5 ? Color.Black : Color.White;
        }

        #endregion
    }

    /// <summary>
    /// Holds one set of scalebar preferences as returned by ScalebarPreferences.GetPreferences;
    /// UpdateScalebar copies every property except Name into Scalebar's fields.
    /// </summary>
    class ScalebarDesign
    {
        #region Properties

        public string Name { get; set; }
        public ScalebarPosition Position { get; set; }
        /// <summary>
        /// A level, not pixels: UpdateScalebar turns it into (Height + 1) * 5 pixels.
        /// </summary>
        public int Height { get; set; }
        public Color Color { get; set; }
        public bool ShowBorder { get; set; }
        public bool ShowEndpoints { get; set; }
        public bool ShowCaption { get; set; }
        public CaptionPosition CaptionPosition { get; set; }
        public Font Font { get; set; }
        public ZoomBehaviour ZoomBehaviour { get; set; }
        public UnitValue FixedUnitValue { get; set; }

        #endregion
    }
}
