using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// "ArrowPolyline" graphic element type
    /// </summary>
    [GraphicElement("ArrowPolylineGraphics", "Overlay")]
    public class ArrowPolylineGraphics : PolylineGraphics
    {
        #region Fields

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string CategoryString = "ArrowPolylineGraphics";
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrowPolylineGraphics"/> class.
        /// </summary>
        public ArrowPolylineGraphics()
        {
            // Category is set after the base constructor, replacing the one it chose, so this type
            // is stored and localized under its own key.
            Category = CategoryString;
        }

        #endregion Constructors

        /// <summary>
        /// See <see cref="GraphicElement.GetIconNameCore"/>.
        /// </summary>
        /// <returns>See <see cref="GraphicElement.GetIconNameCore"/>.</returns>
        protected override string GetIconNameCore()
        {
            // The icon name must match the resource under which this icon is looked up.
            return "OverlayArrowPolyline";
        }
    }
}
