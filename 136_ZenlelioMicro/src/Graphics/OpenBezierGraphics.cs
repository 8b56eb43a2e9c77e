using System.Windows;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// "OpenBezier" graphic element type
    /// </summary>
    [GraphicElement("OpenBezierGraphics", "Overlay")]
    public class OpenBezierGraphics : BezierGraphics
    {
        #region Fields

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string CategoryString = "OpenBezierGraphics";

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenBezierGraphics"/> class.
        /// </summary>
        public OpenBezierGraphics()
            : base(CategoryString)
        {
            // Open curves are drawn without fill or text, so only lines and annotation are
            // offered.
            SetMetadata(new GraphicElementMetadata(
                           GraphicElementMetadata.GraphicElementFeatures.HasLines |
                           GraphicElementMetadata.GraphicElementFeatures.HasAnnotation));
            // Plain open curves start with no endings; the arrow variant uses the same rendering
            // with endings set.
            this.LineBeginStyle = LineEndingsStyle.None;
            this.LineEndStyle = LineEndingsStyle.None;
        }

        #endregion Constructors

        #region Protected Methods

        /// <summary>
        /// See <see cref="GraphicElement.GetIconNameCore"/>.
        /// </summary>
        /// <returns>See <see cref="GraphicElement.GetIconNameCore"/>.</returns>
        protected override string GetIconNameCore()
        {
            return "OverlayOpenBezier";
        }

        /// <summary>
        /// Refreshes the Selection adorners.
        /// </summary>
        protected override void RefreshSelectionAdorners()
        {
            // The visual is refreshed as a whole, so adorners follow the curve shape.
            this.OnVisualChanged();
        }
        #endregion Protected Methods
    }
}
