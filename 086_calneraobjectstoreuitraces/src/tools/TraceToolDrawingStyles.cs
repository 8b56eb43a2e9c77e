/*
 * Provides drawing figures and styles for the trace tool: a curve through supporting points, point
 * markers, and a progress overlay. Static defaults on the style classes seed each new style
 * instance. PointMarkerStyles turns a marker type and its selection, hover and color-override
 * state into a MarkerStyle. PointMarkerFigure applies that style to colors, outline, dash pattern
 * and radius each time its state changes. Both figures draw a halo in the halo color beneath their
 * own strokes.
 */
using calnera.browser.drawing;
using calnera.browser.util;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using calnera.browser;
using calnera.objectstore.styles;

namespace calnera.objectstoreui.traces.tools
{
    #region ----- Drawing Styles -----

    public class CurveFigure : Shape
    {
        /// <summary>
        /// Passed as the tension argument to Graphics.DrawCurve for the spline through the points.
        /// </summary>
        public float CurveTension;

        public bool ShowPoints = true;
        public bool ShowHalo = true;
        public Color HaloColor = FigureStyle.DefaultHaloColor;
        /// <summary>
        /// Diameter in pixels of each supporting-point dot.
        /// </summary>
        public int PointSize = CurveStyle.SupportingPointSize;

        private List<Point> m_points;

        public CurveFigure()
        {
            m_points = new List<Point>();
        }

        public override void translate(int x, int y)
        {
            // Builds a new shifted list and assigns it through the Points setter, so the bounds
            // follow the move.
            var translatedPoints = Points.Select(p => new Point(p.X + x, p.Y + y)).ToList();
            Points = translatedPoints;
        }

        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            if (Points.Count < 1)
                return;

            // The halo is painted first so that the dots and curve drawn afterwards sit on top of
            // it.
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
                      
            var points = Points.ToArray();

            if (ShowHalo)
            {
                using (Pen haloPen = createHaloPen())
                using (var haloBrush = createHaloBrush())
                {

                if (ShowPoints)
                    Points.ForEach(point =>
                    {
                        // Halo dots are larger than the normal dots by the line width, so they
                        // show a rim around each point.
                        var size = PointSize + LineWidth;
                        graphics.FillEllipse(haloBrush, point.X - size / 2, point.Y - size / 2, size, size);
                    }
                    );

                // DrawCurve needs at least two points, so a single point draws only its dot.
                if (Points.Count > 1)
                    graphics.DrawCurve(haloPen, points, CurveTension);
                }
            }


            using (var pen = createPen())
            using (var brush = createBrush())
            {
                if (ShowPoints)
                    Points.ForEach(point => graphics.FillEllipse(brush, point.X - PointSize / 2, point.Y - PointSize / 2, PointSize, PointSize));

                if (Points.Count > 1)
                    graphics.DrawCurve(pen, points, CurveTension);
            }
        }

        protected Pen createHaloPen()
        {
            var pen = createPen();
            pen.Color = HaloColor;
            // The halo pen is the normal pen widened by the halo factor, e.g. 2 becomes 3 with the
            // factor 1.5.
            pen.Width = pen.Width * FigureStyle.DefaultHaloSizeFactor;
            return pen;
        }

        protected Brush createHaloBrush()
        {
            var brush = new SolidBrush(HaloColor);
            return brush;
        }

        public List<Point> Points
        {
            get
            {
                return m_points;
            }
            set
            {
                // A null assignment is ignored and the previous list stays in place.
                if (value == null)
                    return;

                m_points = value;

                // Bounds span the extreme coordinates; an empty list gives empty bounds.
                Rectangle bounds = new Rectangle();
                if (m_points.Count > 0)
                {
                    // Example: points (2,5) and (10,1) give bounds X 2, Y 1, width 8, height 4.
                    bounds.X = m_points.Min(p => p.X);
                    bounds.Y = m_points.Min(p => p.Y);
                    bounds.Width = m_points.Max(p => p.X) - bounds.X;
                    bounds.Height = m_points.Max(p => p.Y) - bounds.Y;
                }
                this.setBounds(bounds);
            }
        }
        

        /// <summary>
        /// Left empty, so a curve is never filled.
        /// </summary>
        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
        }
    }

    /// <summary>
    /// Instance fields take the static defaults when the object is constructed. Changing a static
    /// later affects only styles created afterwards.
    /// </summary>
    public class FigureStyle
    {
        public static Color DefaultColor = Color.Gray;
        public static int DefaultAlpha = 128;

        public static Color DefaultOutlineColor = Color.White;
        public static float DefaultOutline = 2;
        public static readonly float OutlineNone = 0;
        public static float[] DefaultOutlinePattern = null;
        public static float[] DefaultDashedLinePattern = new float[] { 2, 4 };

        public static Color DefaultColorSelected = Color.DarkOrange;
        public static int DefaultAlphaSelected = 180;
        public static float DefaultOutlineSelected = 2f;

        public static Color DefaultHaloColor = Color.Black;
        public static int DefaultHaloAlpha = 255;
        public static int DashedHaloAlpha = 180;
        public static float DefaultHaloSizeFactor = 1.5f;

        public Color ColorWithAlpha
        {
            // Replaces the alpha channel of Color with Alpha.
            get { return Color.FromArgb(Alpha, Color); }
        }

        public Color Color = DefaultColor;
        public int Alpha = DefaultAlpha;
        public Color OutlineColor = DefaultOutlineColor;
        public float Outline = DefaultOutline;
        public float[] OutlinePattern = DefaultOutlinePattern;
    }

    public class CurveStyle : FigureStyle
    {
        public static float NewTraceLineWidth = 2f;
        public static float SelectionLineWidth = 3.5f;
        public static float SelectionProposalLineWidth = 1.5f;
        public static Color SelectionProposalColor = Color.White;
        public static int SupportingPointSize = 6;
    }

    public class MarkerStyle : FigureStyle
    {
        /// <summary>
        /// Computed once at type initialization from the object-store defaults, rounded, then
        /// increased by one pixel.
        /// </summary>
        public static int DefaultRadius = (int)Math.Round(ObjectStyleDefaults.TraceSupportingPointDefaultRadius*ObjectStyleDefaults.CentroidScaling2D)+1;
        public static int DefaultNodeRadius = (int)Math.Round(ObjectStyleDefaults.TraceNodeDefaultRadius * ObjectStyleDefaults.CentroidScaling2D)+1;

        public static Color DefaultNodeColor = Color.Yellow;
        public static Color DefaultStartNodeColor = Color.Green;
        public static Color DefaultEndNodeColor = Color.Red;

        /// <summary>
        /// A sentinel radius. PointMarkerFigure replaces it with DynamicRadius when it applies the
        /// style.
        /// </summary>
        public static readonly int UseDynamicRadius = -1;
        public static int DynamicRadius = 30;
        public static float MarkerEnlargementFactor = 1.5f;

        public int Radius = DefaultRadius;

        public static MarkerStyle Default
        {
            get
            {
                // Returns a new instance on each call, so callers may change it freely.
                return new MarkerStyle();
            }
        }
    }


    public class PointMarkerStyles
    {
        /// <summary>
        /// Picks a base style for the marker type, then adjusts it for selection, then for a color
        /// override.
        /// </summary>
        public static MarkerStyle GetStyle(PointMarkerType type, bool selected = false, bool hover = false, Color? colorOverride = null)
        {
            MarkerStyle style;
            switch (type)
            {
                case PointMarkerType.Unknown:
                    style = new MarkerStyle { Outline = FigureStyle.OutlineNone };
                    break;
                case PointMarkerType.Point:
                    style = new MarkerStyle { Color = FigureStyle.DefaultColorSelected, Radius = MarkerStyle.DefaultRadius};
                    break;
                case PointMarkerType.Node:
                    style = new MarkerStyle { Color = MarkerStyle.DefaultNodeColor, Radius = MarkerStyle.DefaultNodeRadius };
                    break;
                case PointMarkerType.StartNode:
                    style = new MarkerStyle { Color = MarkerStyle.DefaultStartNodeColor, Radius = MarkerStyle.DefaultNodeRadius };
                    break;
                case PointMarkerType.EndNode:
                    style = new MarkerStyle { Color = MarkerStyle.DefaultEndNodeColor, Radius = MarkerStyle.DefaultNodeRadius };
                    break;
                case PointMarkerType.New:
                    style = new MarkerStyle { Color = System.Drawing.Color.Green, Alpha = 250, Radius = 6 };
                    break;
                case PointMarkerType.Region:
                    style = new MarkerStyle{ Color = ColorExtensions.ChangeColorBrightness(Color.White, -0.2f), Alpha = 20, Radius = MarkerStyle.UseDynamicRadius, Outline = 2f, OutlinePattern = new float[2] { 2, 4 } } ;
                    break;
                default:
                    style = MarkerStyle.Default;
                    break;
            }

            if (selected)
            {
                // Gives Color an alpha of 180. PointMarkerFigure uses Color directly as the
                // background of a selected marker, so that alpha is the one shown.
                style.Color = Color.FromArgb(FigureStyle.DefaultAlphaSelected, style.Color);
                style.Outline = FigureStyle.DefaultOutlineSelected;
            }

            if (colorOverride.HasValue)
            {
                style.Color = Color.FromArgb(style.Alpha, colorOverride.Value);
                style.OutlineColor = colorOverride.Value;

                // With an override, only hovering enlarges the marker. Rounding uses .NET's
                // default to-even rule, so a radius of 3 gives 4.5, which rounds to 4.
                if (hover && style.Radius != MarkerStyle.UseDynamicRadius)
                    style.Radius = (int)Math.Round(style.Radius * MarkerStyle.MarkerEnlargementFactor);

                if (selected)
                {
                    // override color
                    style.Color = colorOverride.Value;
                    // remove outline
                    style.Outline = 0;
                    if (hover)
                        style.Alpha = 255; 
                }
            }
            else
            {
                // Without an override, every non-dynamic radius is enlarged, hover or not.
                // Example: radius 6 becomes 9.
                if (style.Radius != MarkerStyle.UseDynamicRadius)
                    style.Radius = (int)Math.Round(style.Radius * MarkerStyle.MarkerEnlargementFactor);
            }


            return style;
        }
        
    }

    public class PointMarkerFigure : Ellipse
    {
        /// <summary>
        /// The halo is drawn around the bounds by drawHalo. Its color is given full alpha, or the
        /// dashed alpha for patterned outlines.
        /// </summary>
        public bool ShowHalo = true;
        public Color HaloColor = FigureStyle.DefaultHaloColor;

        PointMarkerType m_type;
        MarkerStyle m_customStyle;
        bool m_selected;
        Point m_center = Point.Empty;
        int m_radius = MarkerStyle.DefaultRadius;
        float m_scale = 1f;

        public PointMarkerFigure()
        {
            // Setting the type through the property applies the Point style at construction.
            Type = PointMarkerType.Point;
            this.Fill = true;
        }

        public bool Selected
        {
            get { return m_selected; }
            set {
                if (m_selected != value)
                {
                    m_selected = value;
                    UpdateVisuals();
                }
            }
        }

        public int Radius
        {
            get { return m_radius; }
            set {
                if (m_radius != value)
                {
                    m_radius = value;
                    // Bounds are a square of side 2 × radius centered on Center, recomputed
                    // whenever the radius, center or scale changes.
                    setBounds(GetBoundsCore());
                }
            }
        }

        public float Scale
        {
            get { return m_scale; }
            set {
                if (m_scale != value)
                {
                    m_scale = value;
                    setBounds(GetBoundsCore());
                    UpdateVisuals(); // reset brush and line width
                }
            }
        }

        public Point Center
        {
            get { return m_center; }
            set {
                if (m_center != value)
                {
                    m_center = value;
                    setBounds(GetBoundsCore());
                }
            }
        }

        public PointMarkerType Type
        {
            get { return m_type; }
            set {
                if (m_type != value)
                {
                    m_type = value;
                    UpdateVisuals();
                }
                else if (PointMarkerStyles.GetStyle(value).Radius == MarkerStyle.UseDynamicRadius)
                    UpdateVisuals();
            }
        }

        public MarkerStyle CustomStyle
        {
            get { return m_customStyle; }
            set {
                if (m_customStyle != value)
                {
                    m_customStyle = value;
                    UpdateVisuals();
                }
            }
        }

        protected void UpdateVisuals()
        {
            // A custom style replaces the computed one entirely. Hover and color override are not
            // passed here.
            var style = CustomStyle ?? PointMarkerStyles.GetStyle(Type, Selected);

            ForegroundColor = style.OutlineColor;
            BackgroundColor = style.ColorWithAlpha;

            Outline = style.Outline > 0;
            // The scaled width is truncated to an integer. For example, scale 1.6 with outline 2
            // gives 3, and scale 0.4 gives 0.
            LineWidth = (float)(int)(m_scale * style.Outline);
            // Assigning Radius also recomputes the bounds.
            Radius = (style.Radius == MarkerStyle.UseDynamicRadius) ? MarkerStyle.DynamicRadius : style.Radius;

            if (style.OutlinePattern != null)
            {
                this.CustomLineStylePattern = style.OutlinePattern;
                this.LineStyle = DashStyle.Custom;
            }
            else
                this.LineStyle = DashStyle.Solid;

            if (Selected)
            {
                // A selected marker uses the unscaled outline width and Color, not ColorWithAlpha.
                LineWidth = style.Outline;
                Outline = style.Outline > 0;
                BackgroundColor = style.Color;
            }
        }

        private Rectangle GetBoundsCore()
        {
            return new Rectangle(
                this.m_center.X - m_radius,
                this.m_center.Y - m_radius,
                2 *m_radius,
                2 * m_radius);
        }

        protected Pen createHaloPen()
        {
            var pen = createPen();
            pen.Color = Color.FromArgb(FigureStyle.DefaultHaloAlpha, HaloColor);
            // The halo is at least 1.5 × scale wide even when the pen is thin. For example, pen
            // width 2 gives 3 and pen width 0 gives 1.5 at scale 1.
            pen.Width = Math.Max(FigureStyle.DefaultHaloSizeFactor * this.Scale, FigureStyle.DefaultHaloSizeFactor * pen.Width);

            if (this.LineStyle == DashStyle.Custom)
            {
                // A dashed outline gets a solid halo at the lower dashed alpha.
                pen.DashStyle = DashStyle.Solid;
                pen.Color = Color.FromArgb(FigureStyle.DashedHaloAlpha, HaloColor);
            }

            return pen;
        }

        protected Brush createHaloBrush()
        {
            return new SolidBrush(Color.FromArgb(FigureStyle.DefaultHaloAlpha,HaloColor));
        }

        protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
        {
            if (ShowHalo)
            {
                drawHalo(graphics, clipRectangle);
            }
            base.outlineShape(graphics, clipRectangle);
        }

        protected override void fillShape(Graphics graphics, Rectangle clipRectangle)
        {
            // Markers without an outline get their halo on the fill path, so the halo still shows
            // around them.
            if (ShowHalo && !Outline)
            {
                drawHalo(graphics, clipRectangle);
            }
            base.fillShape(graphics, clipRectangle);
        }

        protected void drawHalo(Graphics graphics, Rectangle clipRectangle)
        {
            using (var haloPen = createHaloPen())
                graphics.DrawEllipse(haloPen, this.Bounds);
        }
    }

    /// <summary>
    /// A dark overlay that shows a text line and, optionally, a thin progress bar along its bottom
    /// edge.
    /// </summary>
    public class ProgressFigure : Figure, IProgressControl, ITextControl
    {
        private string m_progressText;
        private int m_percentageComplete = 0;

        public bool ShowProgress { get; set; } = true;

        public ProgressFigure(Rectangle bounds)
        {
            ForegroundColor = Color.White;
            BackgroundColor = Color.FromArgb(196, Color.Black);

            setBounds(bounds);
        }

        #region ITextControl

        public string Text
        {
            get { return m_progressText; }
            set { m_progressText = value; Invalidate(); }
        }

        #endregion

        #region IProgressControl

        public virtual int PercentComplete
        {
            get { return m_percentageComplete; }
            set
            {
                // Repaints only when the value actually changes.
                if (m_percentageComplete != value)
                {
                    m_percentageComplete = value;
                    Invalidate();
                    update();
                }
            }
        }

        public virtual bool IsDisposed
        {
            // Always reports false.
            get { return false; }
        }

        public virtual void Hide()
        {
            Visible = false;
            Invalidate();
            update();
        }

        public virtual void Clear()
        {
            // Resets only the percentage. The text is kept.
            m_percentageComplete = 0;
            Invalidate();
            update();
        }

        #endregion

        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            var text = Text;
            var complete = m_percentageComplete;

            using (var bgBrush = new SolidBrush(BackgroundColor))
            {
                var rect = Bounds;
                int bottom = rect.Bottom;
                if (ShowProgress)
                {
                    var barWidth = 4;
                    // The bar takes the bottom 4 pixels, and the text is placed above it.
                    bottom = rect.Bottom - barWidth;

                    // Integer arithmetic inside a 1-pixel border. Example: width 202 at 50% gives
                    // a fill 100 pixels wide.
                    var width = (rect.Width - 2) * complete / 100;
                    graphics.FillRectangle(bgBrush, rect.X, bottom, rect.Width, barWidth);

                    using (var fgBrush = new SolidBrush(ForegroundColor))
                        graphics.FillRectangle(fgBrush, rect.X + 1, bottom + 1, width, barWidth - 2);

                    // Shows the percentage after the text, e.g. "Tracing (50%)".
                    text = string.Format("{0} ({1}%)", text, complete);
                }

                // text
                if (!string.IsNullOrEmpty(text))
                {
                    var textRect = System.Windows.Forms.TextRenderer.MeasureText(graphics, text, System.Drawing.SystemFonts.DefaultFont, Size, System.Windows.Forms.TextFormatFlags.Default);

                    // The horizontal offset is half the spare width. For example, width 200 with
                    // text 80 pixels wide gives 60. The text sits 5 pixels above the bar or the
                    // bottom edge.
                    var x = (rect.Width - textRect.Width) / 2;
                    var y = bottom - textRect.Height - 5;
                    var actualTextRect = new Rectangle(x, y, textRect.Width, textRect.Height);
                    // Backs the text with a box 5 pixels larger on each side so it stays readable
                    // over the image.
                    graphics.FillRectangle(bgBrush, Rectangle.Inflate(actualTextRect, 5, 5));
                    System.Windows.Forms.TextRenderer.DrawText(graphics, text, System.Drawing.SystemFonts.DefaultFont, actualTextRect, this.ForegroundColor, System.Windows.Forms.TextFormatFlags.Default);
                }
            }
        }

    }

    #endregion
}
