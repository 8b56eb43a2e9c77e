using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;
using Color = System.Windows.Media.Color;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    ///  Represents an active polygon  graphics which extends PolygonGraphics.
    /// </summary>
    [GraphicElement(CategoryString, "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayClosedPolyline",FeatureGroup.Region2d, FeatureGroup.Image)]
    public class ActivePolygonGraphics : PolygonGraphics
    {
        #region Constants

        /// <summary>
        /// The category string also serves as a localization key in the GraphicElement group.
        /// </summary>
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string CategoryString = "ActivePolygonGraphics";
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivePolygonGraphics"/> class.
        /// </summary>
        public ActivePolygonGraphics()
            : base(CategoryString)
        {
        }
        #endregion
    }
}
