/*
 * Keeps five rectangles (scope, expand, range, restrict and channel) in data coordinates, each
 * with an image-coordinate twin, and paints them as outlines. On every paint, paintFigure rebuilds
 * each image-space rectangle from its data-space value through transformFromData, so the
 * data-space values are the lasting state. Two setters also convert on assignment:
 * ExpandBoundsInDataSpace goes from data to image, and ChannelBoundsInImageSpace goes from image
 * to data, which gives live feedback while a drag is under way.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

using projection;
using calnera.data.transformation.control.interaction;

namespace calnera.data.transformation.geometry
{
    internal class ChannelShiftFigure : DataTransformationConfigurationFigure
    {
        private Rectangle m_expandBoundsInDataSpace;

        private Rectangle m_channelBoundsInImageSpace;

        public Rectangle ScopeBoundsInDataSpace { get; set; }

        public Rectangle ScopeBoundsInImageSpace { get; set; }

        /// <summary>
        /// Assigning also refreshes the image rectangle and makes it the figure's bounds, so the
        /// figure is resized before the next paint.
        /// </summary>
        public Rectangle ExpandBoundsInDataSpace { get { return m_expandBoundsInDataSpace; } set { m_expandBoundsInDataSpace = value; ExpandBoundsInImageSpace = transformFromData(m_expandBoundsInDataSpace); setBounds(ExpandBoundsInImageSpace); } }
        public Rectangle ExpandBoundsInImageSpace { get; set; }

        public Rectangle RangeBoundsInDataSpace { get; set; }

        public Rectangle RangeBoundsInImageSpace { get; set; }

        public Rectangle RestrictBoundsInDataSpace { get; set; }

        public Rectangle RestrictBoundsInImageSpace { get; set; }

        public Rectangle ChannelBoundsInDataSpace { get; set; }

        /// <summary>
        /// Used while dragging: the dragged rectangle is stored, converted back into
        /// ChannelBoundsInDataSpace, and the bounds grow to the union of scope and channel so they
        /// still cover the channel where it leaves the scope.
        /// </summary>
        public Rectangle ChannelBoundsInImageSpace { get { return m_channelBoundsInImageSpace; } set { m_channelBoundsInImageSpace = value; ChannelBoundsInDataSpace = transformToData(m_channelBoundsInImageSpace); setBounds(Rectangle.Union(ScopeBoundsInImageSpace, m_channelBoundsInImageSpace)); } }

        protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
        {
            base.paintFigure(graphics, clipRectangle);

            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            ScopeBoundsInImageSpace = transformFromData(ScopeBoundsInDataSpace);
            ExpandBoundsInImageSpace = transformFromData(ExpandBoundsInDataSpace);
            RangeBoundsInImageSpace = transformFromData(RangeBoundsInDataSpace);
            RestrictBoundsInImageSpace = transformFromData(RestrictBoundsInDataSpace);
            // Writes the field rather than the property, so painting neither converts back to data
            // space nor widens the bounds to the scope union.
            m_channelBoundsInImageSpace = transformFromData(ChannelBoundsInDataSpace);
            // Bounds return to the expand rectangle on every paint, replacing any union set during
            // a drag.
            setBounds(ExpandBoundsInImageSpace);

            // Shadow passes are drawn first so that the colored outlines drawn afterwards lie on
            // top of them.
            using (Pen pen = createBackgroundShadowPen()) drawRect(graphics, clipRectangle, ExpandBoundsInImageSpace, pen);
            // The restrict rectangle reaches zero or negative size once the channel shifts spread
            // wider than the range, so it is drawn only when it has a positive area.
            if (RestrictBoundsInDataSpace.Width > 0 && RestrictBoundsInDataSpace.Height > 0)
            {
                using (Pen pen = createBackgroundShadowPen()) drawRect(graphics, clipRectangle, RestrictBoundsInImageSpace, pen);
            }
            using (Pen pen = createBackgroundShadowPen()) drawRect(graphics, clipRectangle, RangeBoundsInImageSpace, pen);
            using (Pen pen = createBackgroundPen()) drawRect(graphics, clipRectangle, RangeBoundsInImageSpace, pen);
            drawRect(graphics, clipRectangle, ChannelBoundsInImageSpace);
            using (Pen pen = createBackgroundPen(Color.Green)) drawRect(graphics, clipRectangle, ExpandBoundsInImageSpace, pen);
            if (RestrictBoundsInDataSpace.Width > 0 && RestrictBoundsInDataSpace.Height > 0)
            {
                using (Pen pen = createBackgroundPen(Color.Red)) drawRect(graphics, clipRectangle, RestrictBoundsInImageSpace, pen);
            }
            using (Pen pen = createBackgroundPen()) drawRect(graphics, clipRectangle, RestrictBoundsInImageSpace, pen);
        }
    }
}
