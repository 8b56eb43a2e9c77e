/*
 * Defines an open Bézier curve overlay. The constructor declares lines, text and both line endings
 * as its features and leaves the curve open with closing disallowed. Its icon name matches the
 * icon resource named in the attribute.
 */
namespace Zenlelio.Micro.Graphics
{
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    using System.Windows;

    [GraphicElement("OpenBezierGraphics", "Overlay", @"Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayOpenBezier", FeatureGroup.Line, FeatureGroup.Image)]
    [SimplyConnectedManifold(ManifoldTopology.OpenLine)]
    public class OpenBezierGraphics : BezierGraphics
    {
        #region Constants

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string CategoryString = "OpenBezierGraphics";

        #endregion

        #region Constructors and Destructors

        public OpenBezierGraphics()
            : base("OpenBezierGraphics")
        {
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasText | GraphicElementMetadata.GraphicElementFeatures.HasLineBegin | GraphicElementMetadata.GraphicElementFeatures.HasLineEnd));

            // Both flags are set, so the curve starts open and is also marked as not closable.
            Closed = false;
            Closable = false;
        }

        #endregion

        #region Methods

        protected override string GetIconNameCore()
        {
            return "OverlayOpenBezier";
        }

        #endregion
    }
}
