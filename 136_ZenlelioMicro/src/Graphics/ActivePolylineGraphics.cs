#region Using Declarations
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.Micro.Reflection;
using Color = System.Windows.Media.Color;
using System.Diagnostics.CodeAnalysis;
#endregion

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represents an active polyline with an open end graphics.
    /// </summary>
    [GraphicElement(CategoryString, "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline",FeatureGroup.Line, FeatureGroup.Image)]
    [SimplyConnectedManifold(TopologicalDimension.OnedimensionalSpace)]
    public class ActivePolylineGraphics : PolygonGraphics
    {
        #region Constants

        /// <summary>
        /// The category string also serves as a localization key in the GraphicElement group.
        /// </summary>
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string CategoryString = "ActivePolylineGraphics";
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivePolylineGraphics"/> class.
        /// </summary>
        public ActivePolylineGraphics()
            : base(CategoryString)
        {
            // Ensure that OpenPolyline is always open
            this.Closed = false;
            // Closable false stops the user from closing the line later; the attribute on the
            // class likewise declares it one-dimensional.
            this.Closable = false;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets the name of the icon used for this graphics.
        /// </summary>
        protected override string GetIconNameCore()
        {
            // Overrides the closed-polyline icon named in the attribute, because this shape is
            // open.
            return "OverlayOpenPolyline";
        }
        #endregion
    }
}
