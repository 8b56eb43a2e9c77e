/*
 * Draws an arrow overlay as a line element. The constructor gives it a closed-arrow end, lines,
 * fill, text and annotation features, and turns rotation off. RenderCore first paints a thick band
 * in the fill brush along the segment from (X1,Y1) to (X2,Y2), then lets the base class draw the
 * line and its ending on top.
 */
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// "Arrow" graphic element type.
    /// </summary>
    [GraphicElement("ArrowGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayArrow")]
    [SimplyConnectedManifold]
    public class ArrowGraphics : LineGraphics
    {
        #region Fields

        private const double DefaultBoundsMargin = 1;

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string CategoryString = "ArrowGraphics";

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrowGraphics"/> class.
        /// </summary>
        public ArrowGraphics()
            : base(CategoryString)
        {
            LineEndStyle = LineEndingsStyle.ClosedArrow;
            SetMetadata(new GraphicElementMetadata(
                            GraphicElementMetadata.GraphicElementFeatures.HasLines |
                            GraphicElementMetadata.GraphicElementFeatures.HasFill |
                            GraphicElementMetadata.GraphicElementFeatures.HasText |
                            GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));
            IsRotationEnable = false;
        }

        #endregion Constructors

        /// <summary>
        /// See <see cref="GraphicElement.GetIconNameCore"/>.
        /// </summary>
        /// <returns>See <see cref="GraphicElement.GetIconNameCore"/>.</returns>
        protected override string GetIconNameCore()
        {
            return "OverlayArrow";
        }

        /// <summary>
        /// Render function.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderContext">RenderContext.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // The band scales with twice the stroke thickness but never drops below
            // DefaultBoundsMargin. For example, thickness 0.3 gives 0.6, which becomes 1, while
            // thickness 2 gives 4.
            double factor = StrokeThickness * 2 > DefaultBoundsMargin ? StrokeThickness * 2 : DefaultBoundsMargin;

            var xAxis = new Vector(1, 0);
            Vector myAxis = new Vector(X2 - X1, Y2 - Y1);
            // This is the signed angle in degrees from the x axis to the line. A line from (0,0)
            // to (0,5) gives 90.
            double angle = Vector.AngleBetween(xAxis, myAxis);

            // The rectangle has zero height and the line's length, lying along the x axis from
            // (X1,Y1). The rotation about (X1,Y1) lines it up with the segment, so its visible
            // width comes only from the pen.
            RectangleGeometry rectGeometry = new RectangleGeometry(new Rect(X1, Y1, myAxis.Length, 0));

            if (rectGeometry != null)
            {
                if (angle != 0)
                {
                    RotateTransform rotateTransform = new RotateTransform(angle, X1, Y1);
                    drawingContext.PushTransform(rotateTransform);
                }

                // With factor 4 the pen is 12 wide.
                Pen rectPen = new Pen(GetFillBrush(), 3 * factor);

                drawingContext.DrawGeometry(GetFillBrush(), rectPen, rectGeometry);

                // This pops only when a transform was pushed, so the base rendering is not
                // rotated.
                if (angle != 0)
                {
                    drawingContext.Pop();
                }
            }

            base.RenderCore(drawingContext, renderContext);
        }
    }
}
