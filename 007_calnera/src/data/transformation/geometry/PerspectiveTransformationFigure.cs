/*
 * Draws the overlay for the perspective tool: the data scope, the front and back planes joined
 * corner to corner, and, for a Z-axis view, the first and last previewed planes. The tool sets
 * rectangles in data space, and each paint converts them to image space. The image-space fields
 * that the tool uses for hit testing therefore match the last paint. Setting the front or back
 * rectangle in image space converts it back to data space, which keeps both copies in step. Until
 * a preview range exists, only the base figure is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using calnera.data.transformation.control.interaction;
using calnera.objectstore.math;

namespace calnera.data.transformation.geometry
{
    internal class PerspectiveTransformationFigure : DataTransformationConfigurationFigure
    {
        private const string FRONTPLANE = "front plane";
        private const string BACKPLANE = "back plane";

        /// <summary>
        /// Each rectangle is held in data and image space; paintFigure overwrites the image-space
        /// copies from the data-space ones.
        /// </summary>
        private Rectangle m_scopeBoundsInDataSpace;
        private Rectangle m_scopeBoundsInImageSpace;
        private Rectangle m_frontBoundsInDataSpace;
        private Rectangle m_frontBoundsInImageSpace;
        private Rectangle m_backBoundsInDataSpace;
        private Rectangle m_backBoundsInImageSpace;

        public Rectangle ScopeBoundsInDataSpace 
        { 
            get { return m_scopeBoundsInDataSpace; } 
            set { m_scopeBoundsInDataSpace = value; }
        }

        /// <summary>
        /// Unlike the front and back setters, this setter stores the value without deriving a
        /// data-space rectangle.
        /// </summary>
        public Rectangle ScopeBoundsInImageSpace 
        { 
            get { return m_scopeBoundsInImageSpace; } 
            set { m_scopeBoundsInImageSpace = value; }
        }

        public Rectangle FrontBoundsInDataSpace 
        { 
            get { return m_frontBoundsInDataSpace; } 
            set { m_frontBoundsInDataSpace = value; }
        }

        /// <summary>
        /// The setter also recomputes the data-space rectangle through transformToData, so callers
        /// may write in either space.
        /// </summary>
        public Rectangle FrontBoundsInImageSpace 
        { 
            get { return m_frontBoundsInImageSpace; }
            set
            {
                m_frontBoundsInImageSpace = value;
                m_frontBoundsInDataSpace = transformToData(m_frontBoundsInImageSpace);
            }
        }

        public Rectangle BackBoundsInDataSpace 
        { 
            get { return m_backBoundsInDataSpace; } 
            set { m_backBoundsInDataSpace = value; }
        }

        public Rectangle BackBoundsInImageSpace 
        { 
            get { return m_backBoundsInImageSpace; }
            set
            {
                m_backBoundsInImageSpace = value;
                m_backBoundsInDataSpace = transformToData(m_backBoundsInImageSpace);
            }
        }

        /// <summary>
        /// Rectangles of the first and last previewed plane, supplied by the tool and drawn only
        /// for a Z-axis view.
        /// </summary>
        public Rectangle FrontPreviewBoundsInDataSpace { get; set; }

        public Rectangle BackPreviewBoundsInDataSpace { get; set; }

        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            base.paintFigure(graphics, clipRectangle);

            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // Without a preview range there is no mapping between the spaces, so only the base
            // figure is painted.
            if (m_previewRange == null)
                return;

            // Refreshing the image-space copies here keeps the tool's hit tests aligned with what
            // is drawn.
            m_scopeBoundsInImageSpace = transformFromData(m_scopeBoundsInDataSpace);
            m_frontBoundsInImageSpace = transformFromData(m_frontBoundsInDataSpace);
            m_backBoundsInImageSpace = transformFromData(m_backBoundsInDataSpace);

            Rectangle frontPreviewRect = transformFromData(FrontPreviewBoundsInDataSpace);
            Rectangle backPreviewRect = transformFromData(BackPreviewBoundsInDataSpace);

            // The figure's bounds follow the scope rectangle on every paint.
            setBounds(m_scopeBoundsInImageSpace);


            // Each outline is drawn twice: first with the shadow pen, then with the normal pen on
            // top.
            using (Pen pen = createBackgroundShadowPen()) drawRect(graphics, clipRectangle, m_scopeBoundsInImageSpace, pen);
            using (Pen pen = createBackgroundPen()) drawRect(graphics, clipRectangle, m_scopeBoundsInImageSpace, pen);

            // In side views the tool builds plane rectangles of zero height, so the preview
            // outlines are drawn only for the Z axis.
            if (m_previewRange.ProjectionAxis == projection.ProjectionAxis.PROJ_AXIS_Z)
            {
                using (Pen pen = createBackgroundShadowPen()) drawRect(graphics, clipRectangle, frontPreviewRect, pen);
                using (Pen pen = createBackgroundPen()) drawRect(graphics, clipRectangle, frontPreviewRect, pen);
                // The two preview rectangles are equal when Upper.Z is Lower.Z + 1, because both
                // then come from the same plane and zoom; in that case the outline is drawn once.
                if (!FrontPreviewBoundsInDataSpace.Equals(BackPreviewBoundsInDataSpace))
                {
                    using (Pen pen = createBackgroundShadowPen()) drawRect(graphics, clipRectangle, backPreviewRect, pen);
                    using (Pen pen = createBackgroundPen()) drawRect(graphics, clipRectangle, backPreviewRect, pen);
                }
            }

            // Connections are drawn before the plane rectangles so that handles and labels appear
            // over them.
            drawConnections(graphics, clipRectangle, m_frontBoundsInImageSpace, m_backBoundsInImageSpace);

            drawRectWithHandles(graphics, clipRectangle, m_frontBoundsInImageSpace);
            drawRectWithHandles(graphics, clipRectangle, m_backBoundsInImageSpace);

            drawPlaneName(graphics, clipRectangle, m_frontBoundsInImageSpace, true);
            drawPlaneName(graphics, clipRectangle, m_backBoundsInImageSpace, false);
        }

        /// <summary>
        /// Joins matching corners of the two rectangles (top-left to top-left, and so on) to
        /// outline the frustum, with the same shadow-then-normal pen passes.
        /// </summary>
        private void drawConnections(Graphics graphics, Rectangle clipRectangle, Rectangle rect1, Rectangle rect2)
        {
            Pen pen = createBackgroundShadowPen();
            graphics.DrawLine(pen, rect1.Left, rect1.Top, rect2.Left, rect2.Top);
            graphics.DrawLine(pen, rect1.Left, rect1.Bottom, rect2.Left, rect2.Bottom);
            graphics.DrawLine(pen, rect1.Right, rect1.Top, rect2.Right, rect2.Top);
            graphics.DrawLine(pen, rect1.Right, rect1.Bottom, rect2.Right, rect2.Bottom);
            pen.Dispose();
            pen = createBackgroundPen();
            graphics.DrawLine(pen, rect1.Left, rect1.Top, rect2.Left, rect2.Top);
            graphics.DrawLine(pen, rect1.Left, rect1.Bottom, rect2.Left, rect2.Bottom);
            graphics.DrawLine(pen, rect1.Right, rect1.Top, rect2.Right, rect2.Top);
            graphics.DrawLine(pen, rect1.Right, rect1.Bottom, rect2.Right, rect2.Bottom);
            pen.Dispose();
        }

        /// <summary>
        /// The front label goes inside the top-left corner and the back label inside the
        /// bottom-right corner, each with a 2-pixel margin. Example: Right 200 and a text width of
        /// 60 give x = 200 - 60 - 2 = 138.
        /// </summary>
        private void drawPlaneName(Graphics graphics, Rectangle clipRectangle, Rectangle rect, bool frontPlane)
        {
            string text = frontPlane ? FRONTPLANE : BACKPLANE;
            SizeF size = System.Windows.Forms.TextRenderer.MeasureText(text, SystemFonts.DefaultFont);

            Point location;
            if (frontPlane)
                location = new Point(rect.Left + 2, rect.Top + 2);
            else
                location = new Point((int)Math.Round(rect.Right - size.Width - 2.0F), (int)Math.Round(rect.Bottom - size.Height - 2.0F));

            drawText(graphics, clipRectangle, location, text);
        }
    }
}
