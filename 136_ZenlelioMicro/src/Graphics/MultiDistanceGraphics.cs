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
        /// Gets the name of the icon for this graphics element.
        /// </summary>
        /// <returns>The name of the icon.</returns>
        protected override string GetIconNameCore()
        {
            return "OverlayMultiDistance";
        }
    }
}
