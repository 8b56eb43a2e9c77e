using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using calnera.objectstore.styles;

namespace calnera.objectstore.figures
{
    /// <summary>
    /// One spot of a track figure: its image position, its time point normalized to 0..1, the
    /// object it stands for and its alpha (fading with the distance from the current time point).
    /// </summary>
    class TrackSpot
    {
        /// <summary>Radius of a drawn spot on screen, in pixels.</summary>
        public const int RadiusOnScreen = 3;

        public double X;
        public double Y;
        public float NormalizedFrame;
        public long ObjectId;
        public float Alpha;

        public int XOnScreen;
        public int YOnScreen;

        public TrackSpot(double x, double y, float normalizedFrame, long objectId, float alpha)
        {
            X = x;
            Y = y;
            NormalizedFrame = normalizedFrame;
            ObjectId = objectId;
            Alpha = alpha;
            Transform(new Transform());
        }

        /// <summary>The spot sits in the centre of its pixel on screen.</summary>
        public void Transform(Transform transform)
        {
            PointD[] points = new PointD[] { new PointD(X, Y), new PointD(X + 1.0, Y + 1.0) };
            transform.TransformPoints(points);
            XOnScreen = (int)((points[0].X + points[1].X) / 2.0);
            YOnScreen = (int)((points[0].Y + points[1].Y) / 2.0);
        }

        public Point ToPoint()
        {
            return new Point(XOnScreen, YOnScreen);
        }

        public Rectangle ToRect()
        {
            return new Rectangle(XOnScreen - RadiusOnScreen, YOnScreen - RadiusOnScreen, 2 * RadiusOnScreen, 2 * RadiusOnScreen);
        }

        public GraphicsPath ToPath()
        {
            var path = new GraphicsPath();
            path.AddEllipse(ToRect());
            return path;
        }

        public void OutlineCircularShape(Graphics graphics, Pen pen)
        {
            graphics.DrawEllipse(pen, ToRect());
        }

        public void FillCircularShape(Graphics graphics, Brush brush)
        {
            graphics.FillEllipse(brush, ToRect());
        }

        public void OutlineRectangularShape(Graphics graphics, Pen pen)
        {
            graphics.DrawRectangle(pen, ToRect());
        }
    }

    /// <summary>
    /// A run of track spots drawn as one line, past or future of the current time point.
    /// </summary>
    class TrackObjectSection
    {
        public TrackObjectSection(TrackSpot[] spots)
        {
            Spots = spots ?? new TrackSpot[0];
        }

        public TrackSpot[] Spots { get; }

        /// <summary>Screen bounds of the spots after the last Transform.</summary>
        public Rectangle Bounds { get; private set; }

        public void Transform(Transform transform)
        {
            Rectangle bounds = Rectangle.Empty;
            foreach (TrackSpot spot in Spots)
            {
                spot.Transform(transform);
                bounds = bounds.IsEmpty ? spot.ToRect() : Rectangle.Union(bounds, spot.ToRect());
            }
            Bounds = bounds;
        }

        public GraphicsPath ToPath()
        {
            var path = new GraphicsPath();
            if (Spots.Length >= 2)
                path.AddLines(Spots.Select(spot => spot.ToPoint()).ToArray());
            return path;
        }

        /// <summary>
        /// Draws the line spot to spot: a dark border of the line width under the spot colours
        /// (a gradient between neighbouring spots) of the border thickness; a selected section
        /// gets the selection colour beneath.
        /// </summary>
        public void OutlineShape(Graphics graphics, TrackSpotColorSelector colorSelector, float borderThickness, float lineWidth, bool dim, bool selected)
        {
            for (int i = 0; i + 1 < Spots.Length; i++)
            {
                TrackSpot from = Spots[i], to = Spots[i + 1];
                Point p1 = from.ToPoint(), p2 = to.ToPoint();
                Color c1 = colorSelector.GetColor(from, dim), c2 = colorSelector.GetColor(to, dim);

                if (selected)
                    using (var selectionPen = new Pen(DrawingObjectFigure.ObjectSelectionColor, lineWidth + 2) { LineJoin = LineJoin.Round })
                        graphics.DrawLine(selectionPen, p1, p2);

                using (var borderPen = new Pen(ControlPaint.Dark(c1), lineWidth) { LineJoin = LineJoin.Round })
                    graphics.DrawLine(borderPen, p1, p2);

                using (Brush brush = BrushUtils.CreateBrush(p1, p2, c1, c2))
                using (var pen = new Pen(brush, borderThickness) { LineJoin = LineJoin.Round })
                    graphics.DrawLine(pen, p1, p2);
            }
        }
    }

    /// <summary>The colour of a track spot; dimmed spots (the future of a track) are drawn darker.</summary>
    abstract class TrackSpotColorSelector
    {
        public Color GetColor(TrackSpot spot, bool dim)
        {
            Color color = GetSpotColor(spot);
            if (dim)
                color = ColorUtils.ChangeColorBrightness(color, -0.5f);
            return Color.FromArgb(Math.Max(0, Math.Min(255, (int)(color.A * spot.Alpha))), color);
        }

        protected abstract Color GetSpotColor(TrackSpot spot);
    }

    /// <summary>Every spot in the track's colour.</summary>
    class TrackBasedTrackSpotColorSelector : TrackSpotColorSelector
    {
        readonly Color m_trackColor;

        public TrackBasedTrackSpotColorSelector(Color trackColor)
        {
            m_trackColor = trackColor;
        }

        protected override Color GetSpotColor(TrackSpot spot)
        {
            return m_trackColor;
        }
    }

    /// <summary>Each spot in the colour of its segment (object); spots of unknown objects in white.</summary>
    class SegmentBasedTrackSpotColorSelector : TrackSpotColorSelector
    {
        readonly IDictionary<long, StyleColor> m_spotColors;

        public SegmentBasedTrackSpotColorSelector(IDictionary<long, StyleColor> spotColors)
        {
            m_spotColors = spotColors;
        }

        protected override Color GetSpotColor(TrackSpot spot)
        {
            return m_spotColors.TryGetValue(spot.ObjectId, out StyleColor color) && color.Kind == StyleColorKind.Simple
                ? Color.FromArgb(color.ARGB)
                : Color.White;
        }
    }

    /// <summary>Spots coloured by time: blue at the first time point through green to red at the last.</summary>
    class TimeBasedTrackSpotColorSelector : TrackSpotColorSelector
    {
        protected override Color GetSpotColor(TrackSpot spot)
        {
            float t = Math.Max(0f, Math.Min(1f, spot.NormalizedFrame));
            // hue 240 (blue) at t = 0 down to 0 (red) at t = 1, full saturation and value
            float hue = (1f - t) * 240f / 60f;
            int sector = (int)Math.Floor(hue);
            int rising = (int)Math.Round(255 * (hue - sector));
            int falling = 255 - rising;
            switch (sector)
            {
                case 0: return Color.FromArgb(255, rising, 0);
                case 1: return Color.FromArgb(falling, 255, 0);
                case 2: return Color.FromArgb(0, 255, rising);
                case 3: return Color.FromArgb(0, falling, 255);
                default: return Color.FromArgb(0, 0, 255);
            }
        }
    }
}
