using System.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
  /// <summary>
  /// Overlay with connected line segments which are closed/open overlay rectangles, polyline or polygon.
  /// </summary>
  [GraphicElement("PolylineGraphics", "Overlay", 
                  @"Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayOpenPolyline",
                  FeatureGroup.Line, FeatureGroup.Image)]
  [SimplyConnectedManifold(1)]
  public class PolylineGraphics : PolygonGraphics
  {
    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = @"PolylineGraphics";

    public PolylineGraphics()
      : base("PolylineGraphics")
    {
      // Unlike the polygon, there is no fill or annotation, and both line ends can carry arrow
      // styles.
      SetMetadata(new GraphicElementMetadata(
                    GraphicElementMetadata.GraphicElementFeatures.HasLines |
                    GraphicElementMetadata.GraphicElementFeatures.HasText |
                    GraphicElementMetadata.GraphicElementFeatures.HasLineBegin |
                    GraphicElementMetadata.GraphicElementFeatures.HasLineEnd));

      // Open and not closable by default, so analysis stays disabled and RenderCore draws arrow
      // ends.
      Closed = false;
      Closable = false;
    }

    public PolylineGraphics(string category)
      : base(category)
    {
      // Same metadata and defaults as the parameterless constructor, for derived categories.
      SetMetadata(new GraphicElementMetadata(
                    GraphicElementMetadata.GraphicElementFeatures.HasLines |
                    GraphicElementMetadata.GraphicElementFeatures.HasText |
                    GraphicElementMetadata.GraphicElementFeatures.HasLineBegin |
                    GraphicElementMetadata.GraphicElementFeatures.HasLineEnd));

      Closed = false;
      Closable = false;
    }

    /// <summary>
    /// Gets the least number of points needed to define a polyline
    /// </summary>
    public override int LeastPointsCount
    {
      get
      {
        // A single segment between two points is enough to finish drawing.
        return 2;
      }
    }

    /// <summary>
    /// Gets the name of the icon.
    /// </summary>
    protected override string GetIconNameCore()
    {
      return @"OverlayOpenPolyline";
    }
  }
}
