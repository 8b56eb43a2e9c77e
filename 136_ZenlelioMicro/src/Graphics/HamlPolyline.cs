/*
 * Open polyline that reuses HamlPolygon's points, bounds and "points" persistence. It renames
 * itself "polyline" after the base constructor set "polygon", and always draws an unfilled
 * polyline regardless of any fill brush. Set and Points act on the array kept by HamlPolygon.
 */
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Graphics;

public class HamlPolyline : HamlPolygon, IPolygonShape
{
    private PolygonPointsAccess1 polygonAccess = new();

    public HamlPolyline()
    {
        Name                    = "polyline";
    }

    public HamlPolyline(Point[] points)
        : this()
    {
            Set(points);
    }

    #region Overrides of HamlBase

    internal override void Render(RegionVisualWBM wbm, IPolylinePainter polylinePainter, RegionVisualWBM.RenderScaleInfo renderScaleInfo, Point offset, HamlDrawContext drawContext)
    {
        RegionVisualWBM.PointsBufferHelper? pbh = null;

        wbm.GDIRenderPolyline(polylinePainter, drawContext.Pen, renderScaleInfo, ref pbh, this, offset);
    }

    #endregion
}
