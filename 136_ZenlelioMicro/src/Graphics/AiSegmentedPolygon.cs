using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;
using Color = System.Windows.Media.Color;
namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Represents an elemet that use ai to segment and create a polygon graphics from a user created path of a magic wand button click.
    /// </summary>
    [GraphicElement(TheCategory, "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.AiSegmentedPolygonIcon", FeatureGroup.Region2d, FeatureGroup.Image)]
    public class AiSegmentedPolygon : PolygonGraphics
    {
        #region Constants

        /// <summary>
        /// The category string also serves as a localization key in the GraphicElement group.
        /// </summary>
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "AiSegmentedPolygon";
        /// <summary>
        /// Must match the icon resource named at the end of the GraphicElement attribute path.
        /// </summary>
        internal const string IconNameString = "AiSegmentedPolygonIcon";
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AiSegmentedPolygon"/> class.
        /// </summary>
        public AiSegmentedPolygon()
            : base(TheCategory)
        {
        }
        #endregion
        #region Protected methods
        /// <summary>
        /// Get the name of the icon.
        /// </summary>
        protected override string GetIconNameCore()
        {
            return IconNameString;
        }
        #endregion
    }
}
