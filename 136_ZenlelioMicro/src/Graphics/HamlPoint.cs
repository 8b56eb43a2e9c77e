/*
 * Marker shape drawn at a position with a size and a style, plus the point-array access objects
 * that the polygon-like shapes hand to the renderers. PolygonPointsAccess1 exposes one point array
 * as a single IPolygonPoints element through a one-step Advance protocol, and its private adapter
 * returns that array from GetPoints. Because an access object can only be advanced from the start
 * once, each shape makes a new one in Set.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Graphics;

public class HamlPoint : HamlBase, IPointShape
{
    /// <summary>
    /// Size assumed when the Size element is absent, and never written out.
    /// </summary>
    private const double SizeDefault    = 2.0;

    /// <summary>
    /// Saved under the name "HamlPoint", which the collection's load mapping passes through
    /// unchanged to find this class.
    /// </summary>
    public HamlPoint()
        : base("HamlPoint")
    {
    }

    public HamlPoint(Point position, double size)
        : this(position, size, PointStyle.Cross)
    {
    }

    public HamlPoint(Point position, double size, PointStyle style)
        : this()
    {
        Position                = position;
        Size                    = size;
        Style                   = style;
    }

    #region IPointShape Members

    public int ShapeID => 0;

    public Point Position { get; set; }

    public double Size { get; set; }

    public PointStyle Style { get; set; }

    /// <summary>
    /// A square of side Size centred on Position: (10,10) with Size 4 gives Rect(8,8,4,4).
    /// </summary>
    public bool GetBoundingBox(ref Rect boundingBox)
    {
        boundingBox             = new Rect(Position.X - Size / 2, Position.Y - Size / 2, Size, Size);
        return true;
    }

    #endregion

    internal override void Render(RegionVisualWBM wbm, IPolylinePainter polylinePainter, RegionVisualWBM.RenderScaleInfo renderScaleInfo, Point offset, HamlDrawContext drawContext)
    {
        // Points larger than twice the bitmap pixel width scale are not drawn.
        if (Size > 2 * renderScaleInfo.BmPixelWidthScale)
        {
            return;
        }

        // Size is scaled by Size over the pixel scale for this call only and restored afterwards.
        // With Size 2 and scale 1.5, the renderer sees 4/1.5, about 2.67.
        double s = Size;
        Size    = s * s / renderScaleInfo.BmPixelWidthScale;
        RegionVisualWBM.GDIRenderPoint(polylinePainter, drawContext.Pen, renderScaleInfo, this, offset, 1);
        Size = s;
    }

    #region IXPersistable Members

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);

        double posX             = st.GetAttributeValue("x", 100.0);
        double posY             = st.GetAttributeValue("y", 100.0);
        Position                = new Point(posX, posY);

        // Size and Style are child elements rather than attributes. They are only written when
        // they differ from 2.0 and Cross, so missing elements load as those defaults.
        Size                    = st.GetElementValue("Size", SizeDefault);
        Style                   = st.GetConvertedElementValue("Style", PointStyle.Cross);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);

        st.SetAttributeValue("x", Position.X);
        st.SetAttributeValue("y", Position.Y);

        if (Size != SizeDefault)
        {
            st.SetElementValue("Size", Size);
        }

        if (Style != PointStyle.Cross)
        {
            st.SetConvertedElementValue("Style", Style);
        }
    }

    #endregion
}

public class PolygonPoints : IPolygonPoints
{
    #region IPolygonPoints Members

    public bool GetPoints(ref Point[] p, ref int count)
    {
        return true;
    }

    public bool LockData(ref nint ptr, ref int size)
    {
        return true;
    }

    public bool UnlockData(nint ptr, int size)
    {
        return true;
    }

    #endregion
}

public class PolygonPointsAccess1 : IAccessElements<IPolygonPoints>
{
    private PolygonPointsAdapter? polygonPointsAdapter;

    private int pos;

    public PolygonPointsAccess1()
        : this(Array.Empty<Point>())
    {
    }

    public PolygonPointsAccess1(Point[] points)
    {
        Points                  = points;
    }

    public Point[] Points { get; set; }

    /// <summary>
    /// Called with null, it returns the single adapter and sets pos to 1; a second null call
    /// throws. Any call with a non-null current returns false, which ends enumeration after one
    /// element, but throws if nothing was fetched yet.
    /// </summary>
    public bool Advance(IPolygonPoints? current, out IPolygonPoints? next)
    {
        if (current == null)
        {
            if (pos != 0)
            {
                throw new InvalidOperationException("GetFirst can only be called once");
            }

            polygonPointsAdapter    = new PolygonPointsAdapter(Points!);
            next                    = polygonPointsAdapter;
            pos                     = 1;

            return true;
        }

        if (pos == 0)
        {
            throw new InvalidOperationException("GetFirst must be called first");
        }

        next                        = null;
        return false;
    }

    /// <summary>
    /// Wraps the array given at creation. LockData and UnlockData throw NotSupportedException, so
    /// readers must use GetPoints.
    /// </summary>
    private sealed class PolygonPointsAdapter : IPolygonPoints
    {
        private Point[]?        p;

        public PolygonPointsAdapter(Point[] p)
        {
            this.p                  = p;
        }

        public void Set(Point[] p)
        {
                this.p              = p;
        }

        #region Implementation of IPolygonPoints

        public bool GetPoints(ref Point[] p, ref int count)
        {
            p                       = this.p!;
            // count is the array length, or 0 when the array is null.
            count                   = p?.Length ?? 0;
            return true;
        }

        public bool LockData(ref nint ptr, ref int size)
        {
            throw new NotSupportedException();
        }

        public bool UnlockData(nint ptr, int size)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
