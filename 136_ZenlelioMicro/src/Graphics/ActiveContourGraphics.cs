/*
 * Defines an overlay graphic element built on the polygon graphics, registered under its own
 * category, that starts as an open contour the user may later close.
 */
#region Using Declarations
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;
using Color = System.Windows.Media.Color;
using System.Diagnostics.CodeAnalysis;
#endregion
namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represents an active contour graphics.
    /// </summary>
    [GraphicElement(CategoryString, "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline")]
    public class ActiveContourGraphics : PolygonGraphics
    {
        #region Constants

        /// <summary>
        /// This one constant is both the attribute's category and the base constructor's argument,
        /// so the two always match.
        /// </summary>
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string CategoryString = "ActiveContourGraphics";
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveContourGraphics"/> class.
        /// </summary>
        public ActiveContourGraphics()
            : base(CategoryString)
        {
            // Closable is set before Closed so the shape begins open yet still allows closing.
            this.Closable = true;
            this.Closed = false;
        }
        #endregion
    }
}
