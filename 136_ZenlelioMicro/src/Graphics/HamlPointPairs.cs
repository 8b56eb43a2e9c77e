/*
 * Shape holding a flat point array that is drawn as separate line segments, one per consecutive
 * pair, and saved in a "points" attribute. Its name "HamlPointPairs" is not remapped on load, so
 * the element name resolves straight to this class. Rendering loads each pair into Start and End
 * and calls the shared line renderer.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics;

public class HamlPointPairs : HamlBase, IPolygonShape, ILineShape
{
    private PolygonPointsAccess1 polygonAccess = new();

    public HamlPointPairs()
        : base("HamlPointPairs")
    {
    }

    public HamlPointPairs(Point[] points)
        : this()
    {
            Set(points);
    }

    #region IPolygonShape Members

    public Point[] Points => polygonAccess.Points;

    public bool HasHoles => false;

    public IAccessElements<IPolygonPoints> PolygonPoints => polygonAccess;

    public int ShapeID => 0;

    /// <summary>
    /// Replaces the access object, so each change also gives a fresh one-shot enumerator.
    /// </summary>
    public void Set(Point[] points)
    {
        polygonAccess           = new PolygonPointsAccess1(points);
    }

    public bool GetBoundingBox(ref Rect boundingBox)
    {
        // An empty array returns false and leaves boundingBox as it was passed in.
        if (Points.Length == 0)
        {
            return false;
        }

        double right            = double.MinValue;
        double bottom           = double.MinValue;
        double left             = double.MaxValue;
        double top              = double.MaxValue;

        foreach (var p in Points)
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

        boundingBox             = new Rect(left, top, right - left, bottom - top);

        return true;
    }

    #endregion

    #region Implementation of ILineShape

    public Point Start { get; set; }

    public Point End { get; set; }

    #endregion

    internal override void Render(RegionVisualWBM wbm, IPolylinePainter polylinePainter, RegionVisualWBM.RenderScaleInfo renderScaleInfo, Point offset, HamlDrawContext drawContext)
    {
        Point[] pa              = polygonAccess.Points;
        // Rounds down to an even count, so a trailing unpaired point is dropped: 5 points give
        // count 4 and the segments (0,1) and (2,3).
        int count               = 2*(pa.Length/2);

        for (int i = 0; i < count; i += 2)
        {
            Start               = pa[i];
            End                 = pa[i + 1];
            RegionVisualWBM.GDIRenderLine(polylinePainter, drawContext.Pen, renderScaleInfo, this, offset);
        }
    }

    #region IXPersistable Members

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);

        // The converter receives the attribute text together with the current Points array, and
        // its result replaces the points through Set.
        var points      = PropertyConverter.GetPointCollectionFromInvariantString(st.GetAttributeValue("points", string.Empty), Points);
        Set(points.ToArray());
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // Written through a PointCollection to the same "points" attribute that LoadFromXmlCore
        // reads.
        var pointCollection = new PointCollection(Points);
        st.SetAttributeValue("points", PropertyConverter.GetInvariantStringFromPointCollection(pointCollection));
    }

    #endregion
}
