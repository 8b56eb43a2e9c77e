using System.Windows.Media;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// The Rotatable Rect roi graph type registration.
    /// </summary>
    [GraphicElement(RotatableRectRoiGraphicsName, OverlayCategory)]
    public class RotatableRectRoiGraphics : RectangleGraphics
    {
        /// <summary>
        /// THE CATEGORY
        /// </summary>
        [LocalizationKeyConstant(GroupKey = GraphicElement.GraphicElementGroup)]
        private const string TheCategory = RotatableRectRoiGraphicsName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RotatableRectRoiGraphics" /> class.
        /// </summary>
        public RotatableRectRoiGraphics()
            : base(RotatableRectRoiGraphicsName)
        {
            // This is a rotatable, dotted, yellow region of interest that does not affect document
            // saving and offers no analysis or animation.
            LineDrawStyle = LineDrawStyle.Dot;
            Stroke = Brushes.Yellow;
            StrokeThickness = 2d;
            DoesModificationAffectDocumentSaving = false;
            IsRotationEnable = true;
            StrokeZoomWithImage = false;
            this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.None));
        }

        /// <summary>
        /// Gets a value indicating whether we can enable analysis.
        /// </summary>
        public override bool CanEnableAnalysis
        {
            get { return false; }
        }

        /// <summary>
        /// Determines whether this instance supports animation.
        /// </summary>
        /// <returns></returns>
        public override bool SupportsAnimation()
        {
            return false;
        }

        /// <summary>
        /// Renders the element with the given context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderContext">The context for the rendering settings.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            var RectGeometry = GetGeometry();
            if (RectGeometry != null)
            {
                // The stroke is reset to yellow on every render, so any other stroke colour set on
                // this element is overwritten when it draws.
                Stroke = Brushes.Yellow;
                drawingContext.DrawGeometry(Brushes.Transparent, GetAnimatedPen(renderContext), RectGeometry);
            }

        }

        protected override string GetIconNameCore()
        {
            return "OverlayRotatableRectRoiGraphics";
        }
    }
}
