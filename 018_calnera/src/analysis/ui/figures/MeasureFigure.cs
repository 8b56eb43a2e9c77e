using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using calnera.analysis.ui.drawing;
using calnera.browser.drawing;

namespace calnera.analysis.ui.figures
{
    /// <summary>What a measure figure measures: a length (a line), an area or a volume.</summary>
    public enum MeasureFigureType
    {
        Diameter,
        Area,
        Volume,
    }

    /// <summary>
    /// The outline a measure tool draws over the viewer: a line through its points, or for an area
    /// the closed polygon (filled with the background colour when Fill is set), with the measured
    /// value as text next to the mouse. While points are being placed one by one (not DragMode),
    /// each point is marked by a square handle.
    /// </summary>
    public class MeasureFigure : Figure
    {
        private Point[] m_points;
        private string m_text = string.Empty;
        private Point m_textPosition;
        private Rectangle m_viewBounds;

        public MeasureFigureType FigureType { get; set; }

        public bool Fill { get; set; }

        public bool DragMode { get; set; }

        public float LineWidth { get; set; } = 1f;

        public HandleSize HandleSize { get; set; } = new HandleSize(5);

        /// <summary>The points in viewer coordinates; null for none.</summary>
        public Point[] Points
        {
            get { return m_points ?? new Point[0]; }
            set
            {
                Invalidate();
                m_points = value;
                UpdateBounds();
            }
        }

        public int PointCount => Points.Length;

        public Point FirstPoint => Points.FirstOrDefault();

        public Point LastPoint => Points.LastOrDefault();

        public string Text
        {
            get { return m_text; }
            set
            {
                Invalidate();
                m_text = value ?? string.Empty;
                UpdateBounds();
            }
        }

        /// <summary>Where the text goes (the mouse position); it is kept inside ViewBounds.</summary>
        public Point TextPosition
        {
            get { return m_textPosition; }
            set
            {
                Invalidate();
                m_textPosition = value;
                UpdateBounds();
            }
        }

        public Rectangle ViewBounds
        {
            get { return m_viewBounds; }
            set
            {
                m_viewBounds = value;
                UpdateBounds();
            }
        }

        private bool IsClosed => FigureType == MeasureFigureType.Area && PointCount > 2;

        private void UpdateBounds()
        {
            Rectangle bounds = Rectangle.Empty;
            Point[] points = Points;
            if (points.Length > 0)
            {
                int left = points.Min(p => p.X), top = points.Min(p => p.Y);
                bounds = Rectangle.FromLTRB(left, top, points.Max(p => p.X) + 1, points.Max(p => p.Y) + 1);
                int margin = (int)Math.Ceiling(LineWidth) + HandleSize.Size;
                bounds.Inflate(margin, margin);
            }
            if (m_text.Length > 0)
                bounds = bounds.IsEmpty ? TextBounds() : Rectangle.Union(bounds, TextBounds());
            setBounds(bounds);
        }

        private Rectangle TextBounds()
        {
            Size size = System.Windows.Forms.TextRenderer.MeasureText(m_text, System.Drawing.SystemFonts.DefaultFont);
            return MouseToolTipFigure.PlaceText(size, m_textPosition, m_viewBounds);
        }

        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            Point[] points = Points;
            SmoothingMode smoothing = graphics.SmoothingMode;
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            try
            {
                if (points.Length > 1)
                {
                    if (IsClosed && Fill)
                    {
                        using (var brush = new SolidBrush(BackgroundColor))
                            graphics.FillPolygon(brush, points);
                    }
                    using (var pen = new Pen(ForegroundColor, LineWidth))
                    {
                        if (IsClosed)
                            graphics.DrawPolygon(pen, points);
                        else
                            graphics.DrawLines(pen, points);
                    }
                }
                if (!DragMode)
                {
                    int size = HandleSize.Size;
                    using (var brush = new SolidBrush(ForegroundColor))
                    {
                        foreach (Point point in points)
                            graphics.FillRectangle(brush, point.X - size / 2, point.Y - size / 2, size, size);
                    }
                }
            }
            finally
            {
                graphics.SmoothingMode = smoothing;
            }
            if (m_text.Length > 0)
                MouseToolTipFigure.PaintText(graphics, m_text, TextBounds());
        }
    }
}
