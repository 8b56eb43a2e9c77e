/*
 * Draws the brush or eraser outline as a filled ellipse centred on a point, and turns that ellipse
 * into a region mask. Changing Radius or Center recomputes the bounding square and passes it to
 * setBounds. GetRegionMask reads those Bounds back, so the mask follows the last centre and radius
 * set. Brush and eraser colours come from DrawToolColors.
 */
using System.Drawing;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.browser.MachineLearningPalette.tool
{
    internal class DrawToolBrushFigure : drawing.Ellipse, IRegionMaskProvider
    {
        int m_radius = 0;
        Point m_center = Point.Empty;

        public DrawToolBrushFigure()
        {
            ForegroundColor = DrawToolColors.BrushColor;
            BackgroundColor = DrawToolColors.BrushFillColor;
            Fill = true;
        }

        /// <summary>
        /// Write-only switch: true selects the eraser colours, and false restores the brush colours
        /// the constructor sets.
        /// </summary>
        public bool EraserStyle
        {
            set
            {
                if (value)
                {
                    ForegroundColor = DrawToolColors.EraserColor;
                    BackgroundColor = DrawToolColors.EraserFillColor;
                }
                else
                {
                    ForegroundColor = DrawToolColors.BrushColor;
                    BackgroundColor = DrawToolColors.BrushFillColor;
                }
            }
        }

        public int Radius
        {
            get => m_radius;
            set
            {
                if (m_radius != value)
                {
                    m_radius = value;
                    setBounds(GetBoundsCore());
                }
            }
        }

        public Point Center
        {
            get => m_center;
            set
            {
                if (m_center != value)
                {
                    m_center = value;
                    setBounds(GetBoundsCore());
                }
            }
        }

        /// <summary>
        /// This is a square of side 2 * radius around the centre. For example, center (10,10) with
        /// radius 5 gives a rectangle at (5,5) of size 10×10.
        /// </summary>
        private Rectangle GetBoundsCore()
        {
            return new Rectangle(m_center.X - m_radius, m_center.Y - m_radius, 2 * m_radius, 2 * m_radius);
        }

        public RegionMask GetRegionMask(TransformationHelper transform = null)
        {
            // The bounds are converted to stack coordinates when a transform is given; otherwise
            // they are used as they stand.
            var bounds = new Bounds2D(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom);
            if (transform != null)
            {
                bounds = transform.TransformBoundsToStack(bounds);
            }
            return EllipseRegionMaskBuilder.GetRegionMask(bounds, 0);
        }
    }
}
