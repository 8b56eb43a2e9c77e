/*
 * Polygon shape kept as one point array and stored in an SVG-style "points" attribute. Rendering
 * fills it when the collection's context carries a fill brush and otherwise draws only its
 * outline. HamlPolyline derives from it and reuses its storage, bounds and persistence.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics;

public class HamlPolygon : HamlBase, IPolygonShape
{
    private PolygonPointsAccess1    polygonAccess       = new PolygonPointsAccess1();

    public HamlPolygon()
        : base("polygon")
    {
    }

    public HamlPolygon(Point[] points)
        : this()
    {
            Set(points);
    }

    #region IPolygonShape Members
        
    public Point[] Points => polygonAccess.Points!;

    public bool HasHoles => false;

    public IAccessElements<IPolygonPoints>? PolygonPoints => polygonAccess;

    public int ShapeID => 0;

    /// <summary>
    /// Replaces the access object rather than updating it, so renderers that advance PolygonPoints
    /// get a fresh one-shot enumerator after each change.
    /// </summary>
    public void Set(Point[] points)
    {
        polygonAccess           = new PolygonPointsAccess1(points!);
    }

    public bool GetBoundingBox(ref Rect boundingBox)
    {
        // Starts from the extreme values so that the first point sets all four sides. With no
        // points there is no box.
        double right            = double.MinValue;
        double bottom           = double.MinValue;
        double left             = double.MaxValue;
        double top              = double.MaxValue;

        foreach (var p in Points!)
        {
            if (p.X > right)
            {
                right = p.X;
            }

            if (p.X < left)
            {
                left = p.X;
            }

            if (p.Y > bottom)
            {
                bottom = p.Y;
            }

            if (p.Y < top)
            {
                top = p.Y;
            }
        }

        // The empty case is checked after the loop and leaves boundingBox unchanged. Example:
        // (0,0), (4,1) and (2,3) give Rect(0,0,4,3).
        if (Points.Length == 0)
        {
            return false;
        }

        boundingBox             = new Rect(left, top, right - left, bottom - top);

        return true;
    }

    #endregion

    internal override void Render(RegionVisualWBM wbm, IPolylinePainter polylinePainter, RegionVisualWBM.RenderScaleInfo renderScaleInfo, Point offset, HamlDrawContext drawContext)
    {
        RegionVisualWBM.PointsBufferHelper? pbh = null;

        // The brush is non-null only when the collection's MustFill is set.
        if (drawContext.Brush != null)
        {
            wbm.GDIRenderPolygonFilled(polylinePainter, drawContext.Pen, drawContext.Brush, renderScaleInfo, ref pbh, this, offset);
        }
        else
        {
            wbm.GDIRenderPolygonOutline(polylinePainter, drawContext.Pen, renderScaleInfo, ref pbh, this, offset);
        }
    }

    #region IXPersistable Members

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);

        // The attribute defaults to empty text when missing; the converted points replace the
        // current ones through Set.
        var points      = PropertyConverter.GetPointCollectionFromInvariantString(st.GetAttributeValue("points", string.Empty), Points);
        Set(points.ToArray());
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        var pointCollection     = new PointCollection(Points);
        st.SetAttributeValue("points", PropertyConverter.GetInvariantStringFromPointCollection(pointCollection));
    }

    #endregion
}
