using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace calnera.curvecontrol
{
    /// <summary>
    /// Draws its curve as a gradient-filled area, one colour per drawn point, taken from Colors by
    /// position.
    /// </summary>
    public class ColorPointModel : PointModel
    {
        #region Constructor
        public ColorPointModel()
        {
            Colors = new Color[0];
        }
        #endregion

        public Color[] Colors { get; set; }

        protected override void PaintCurve(PaintEventArgs e, PointCurve curve)
        {
            var g = e.Graphics;

            var drawingPoints = curve.GetDrawingPoints(Base.Viewport);
            if (drawingPoints == null || drawingPoints.Count == 0)
                return;
            if (drawingPoints[drawingPoints.Count - 1].X == drawingPoints[0].X)
                return;

            var sm = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // calculate margins (for smooth move-out of rect)
            var curvePoints = drawingPoints.ToArray();

            var rRight = Base.Viewport.ViewSize;
            // Two extra points on the bottom edge, below the first and last drawn points, close
            // the area under the curve so it can be filled.
            var beginOfRightPoint = new Point(drawingPoints[0].X, (int)(rRight.Height));
            var endOfRightPoint = new Point(drawingPoints[drawingPoints.Count - 1].X, (int)(rRight.Height));

            // use center x coords for gradient blending
            var cb = new ColorBlend(drawingPoints.Count);
            // A stop position is each point's X as a fraction of the span: with X values 10, 60
            // and 110, range is 100 and the positions are 0, 0.5 and 1.
            var range = (float)(endOfRightPoint.X - beginOfRightPoint.X);
            for (int i = 0; i < drawingPoints.Count; ++i)
            {
                // thats invalid. it must be done 
                // int convert to normalized value
                var pos = drawingPoints[i].X - beginOfRightPoint.X;

                cb.Positions[i] = pos / range;
                // Colors is indexed by drawn point, so it must hold at least as many entries as
                // there are drawn points; alpha is forced to 255.
                cb.Colors[i] = Color.FromArgb(255, Colors[i]);
            }

            // add points outside of view...
            drawingPoints.Insert(0, beginOfRightPoint);
            drawingPoints.Add(endOfRightPoint);

            // ... to include it in the next gradient rect
            beginOfRightPoint.X -= 1;
            endOfRightPoint.X += 1;

            var width = endOfRightPoint.X - beginOfRightPoint.X;
            var height = 20;
            
            // could be done once, needs to be redone in size changed event
            using (var img = new Bitmap(width, height, e.Graphics))
            {
                // create color map
                using (var lb = new LinearGradientBrush(Point.Empty,
                    new Point(width, 0), Color.Yellow, Color.Magenta))
                {
                    lb.InterpolationColors = cb;
                    // fill image (could be done once)
                    using (var gi = Graphics.FromImage(img))
                    {
                        gi.FillRectangle(lb, 0, 0, width, height);
                    }
                }

                // texturing is done after inner points have been moved out!
                using (var tb = new TextureBrush(img))
                {
                    // The texture is moved so its left column lines up with the left edge of the
                    // area.
                    tb.TranslateTransform(beginOfRightPoint.X, 0.0f);

                    // draw polygon under the graph (using above colors)
                    e.Graphics.FillPolygon(tb, drawingPoints.ToArray());
                }
            }

            using (var pw = new Pen(Color.White, 2.0f))
            {
                g.DrawLines(pw, curvePoints);
            }

            using (var pw = new Pen(Color.White, 2.0f))
            {
                for (int index = 0; index < curvePoints.Length; ++index)
                {
                    var p = curvePoints[index];
                    using (var br = new SolidBrush(cb.Colors[index]))
                    {
                        g.FillEllipse(br, p.X - 4, p.Y - 4, 8, 8);
                    }
                    g.DrawEllipse(pw, p.X - 4, p.Y - 4, 8, 8);
                }
            }

            g.SmoothingMode = sm;
        }
    }
}
