using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Graphics
{
    [GraphicElement("PointsCircleGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.Overlay3PointCircle", FeatureGroup.Region2d, FeatureGroup.Image)]
    public class PointsCircleGraphics : CircleGraphics
    {
        #region Const Fields

        /// <summary>
        /// This is the category value used by all "PointsCircleGraphics" items
        /// </summary>
        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "PointsCircleGraphics";

        #endregion Const Fields

        #region Public Constructors

        /// <summary>
        /// Empty public constructor for PointsCircleGraphics class
        /// </summary>
        public PointsCircleGraphics()
            : base("PointsCircleGraphics")
        {
            // Circle geometry comes from clicked points rather than from a drag, which is why the
            // handle size below depends on whether creation points exist.
            CreationMode = Creation.Points;
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Adjust the scale of all control handle sizes.
        /// </summary>
        /// <param name="scale">The scale.</param>
        protected override void AdjustHandleSizeCore( double scale )
        {
            // The base scaling runs first so the fixed size below replaces its result instead of
            // being overwritten by it.
            base.AdjustHandleSizeCore(scale);

            if (CreationPoints != null && CreationPoints.Count > 0)
            {
                // Once any creation point exists the handle size is pinned to 5 and no longer
                // follows the scale.
                HandleSize = 5;
            }
        }

        #endregion Protected Methods
    }
}
