using System.ComponentModel;
using System.Windows;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// "ArrowBezier" graphic element type
    /// </summary>
    [GraphicElement("ArrowBezierGraphics", "Overlay")]
    public class ArrowBezierGraphics : OpenBezierGraphics
    {
        #region Fields

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string CategoryString = "ArrowBezierGraphics";
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrowBezierGraphics"/> class.
        /// </summary>
        public ArrowBezierGraphics()
        {
            // Category is set after the open curve constructor, so this key replaces the open
            // curve key while its rendering and features stay the same.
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
            return "OverlayArrowBezier";
        }
    }
}
