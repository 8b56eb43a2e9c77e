namespace Zenlelio.Micro.Graphics
{
    using System.Windows;
    using System.Windows.Media;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// The MultipleDistanceMeasurement.
    /// </summary>
    [Zenlelio.Micro.Reflection.GraphicElement("MultiDistanceGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayMultiDistance", FeatureGroup.Lines, FeatureGroup.Image)]
    public class MultiDistanceGraphics : MultiCalipersGraphics
    {
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
#pragma warning disable IDE0044 // Add readonly modifier
        private const string TheCategory = "MultiDistanceGraphics";
#pragma warning restore IDE0044 // Add readonly modifier

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiDistanceGraphics"/> class.
        /// </summary>
        public MultiDistanceGraphics()
            : base("MultiDistanceGraphics")
        {
            // This variant always shows the parallel lines, which also puts them into hit testing
            // and the grab area.
            this.BaselinesVisible = true;
            this.IsRotationEnable = false;
        }

        /// <summary>
        /// Renders the specific part of this <see cref="MultiDistanceGraphics"/> in the overlay layer with the given <see cref="DrawingContext"/> and <see cref="RenderContext"/>.
        /// </summary>
        /// <param name="drawingContext">The drawing context to render this object in.</param>
        /// <param name="renderContext">The render context to render this object with.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // The parallel lines are drawn under the reference line and calipers, which the base
            // class renders afterwards.
            foreach (LineGraphics line in this.BaseLines)
            {
                line.CopyRenderPropertiesFrom(this, false);
                line.Rotation = 0;
                line.Render(drawingContext, renderContext);
            }

            base.RenderCore(drawingContext, renderContext);
        }

        /// <summary>
        /// Gets the name of the icon for this graphics element.
        /// </summary>
        /// <returns>The name of the icon.</returns>
        protected override string GetIconNameCore()
        {
            return "OverlayMultiDistance";
        }
    }
}
