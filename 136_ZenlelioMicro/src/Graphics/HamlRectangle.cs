/*
 * Axis-aligned rectangle given by its top-left corner, width and height. It is stored as SVG-style
 * x, y, width and height attributes and drawn with the collection's pen and optional fill brush.
 */
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Graphics;

public class HamlRectangle : HamlBase, IRectangleShape
{
    /// <summary>
    /// "rect" is the SVG element name that the collection maps back to this class on load.
    /// </summary>
    public HamlRectangle()
        : base("rect")
    {
    }

    public HamlRectangle(Point leftTop, double width, double height)
        : this()
    {
        LeftTop                 = leftTop;
        Width                   = width;
        Height                  = height;
    }

    public HamlRectangle(double left, double top, double width, double height)
        : this()
    {
        LeftTop                 = new Point(left, top);
        Width                   = width;
        Height                  = height;
    }

    #region IRectangleShape Members

    public int ShapeID => 0;

    public Point LeftTop { get; set; }

    public double Width { get; set; }

    public double Height { get; set; }

    public bool GetBoundingBox(ref Rect boundingBox)
    {
        // The bounding box is the rectangle itself: (10,20) with width 30 and height 40 gives
        // Rect(10,20,30,40).
        boundingBox             = new Rect(LeftTop.X, LeftTop.Y, Width, Height);
        return true;
    }

    #endregion

    #region IXPersistable Members

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // Each missing attribute defaults to 100, so an element with none of them loads as a 100
        // by 100 square at (100,100).
        double left             = st.GetAttributeValue("x", 100.0);
        double top              = st.GetAttributeValue("y", 100.0);
        LeftTop                 = new Point(left, top);
        Width                   = st.GetAttributeValue("width", 100.0);
        Height                  = st.GetAttributeValue("height", 100.0);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        st.SetAttributeValue("x", LeftTop.X);
        st.SetAttributeValue("y", LeftTop.Y);
        st.SetAttributeValue("width", Width);
        st.SetAttributeValue("height", Height);
    }

    #endregion

    internal override void Render(RegionVisualWBM wbm, IPolylinePainter polylinePainter, RegionVisualWBM.RenderScaleInfo renderScaleInfo, Point offset, HamlDrawContext drawContext)
    {
        // The brush is null unless the collection fills, so the same call draws either a filled or
        // an outline rectangle.
        RegionVisualWBM.GDIRenderRectangle(polylinePainter, drawContext.Pen, drawContext.Brush, renderScaleInfo, this, offset);
    }
}
