using System.Windows.Media;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// The Rect roi graph type registration.
    /// </summary>
    [GraphicElement(RectRoiGraphicsName, OverlayCategory)]
    public class RectRoiGraphics : RectangleGraphics
    {
        /// <summary>
        /// THE CATEGORY
        /// </summary>
        [LocalizationKeyConstant(GroupKey = GraphicElement.GraphicElementGroup)]
        private const string TheCategory = RectRoiGraphicsName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RectRoiGraphics" /> class.
        /// </summary>
        public RectRoiGraphics()
            : base(RectRoiGraphicsName)
        {
            // This is a non-rotatable dashed region of interest with no line or measure features
            // and no analysis or animation.
            LineDrawStyle =  LineDrawStyle.Dash;
            StrokeThickness = 2d;
            // Changes to this element do not affect document saving.
            DoesModificationAffectDocumentSaving = false;
            IsRotationEnable = false;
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
                // The transparent fill still makes the interior hit-testable, unlike a null brush.
                drawingContext.DrawGeometry(Brushes.Transparent, GetAnimatedPen(renderContext), RectGeometry);
            }
        }

        protected override string GetIconNameCore()
        {
            return "OverlayRectRoiGraphics";
        }

    }
}
