/*
 * Circle shape given by a center and a radius. It is saved as SVG-style cx, cy and r attributes
 * under the element name "circle" and drawn with the collection's pen and fill brush.
 */
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Graphics;

public class HamlCircle : HamlBase, ICircleShape
{
    public HamlCircle()
        : base("circle")
    {
    }

    public HamlCircle(Point center, double radius)
        : this()
    {
        Center                  = center;
        Radius                  = radius;
    }

    public HamlCircle(double cx, double cy, double radius)
        : this()
    {
        Center                  = new Point(cx, cy);
        Radius                  = radius;
    }

    #region ICircleShape Members

    public int ShapeID => 0;

    public Point Center { get; set; }

    public double Radius { get; set; }

    public bool GetBoundingBox(ref Rect boundingBox)
    {
        // The box is the square around the circle: center (10,20) with radius 5 gives
        // Rect(5,15,10,10).
        boundingBox = new Rect(Center.X - Radius, Center.Y - Radius, Radius*2, Radius*2);
        return true;
    }

    #endregion

    #region IXPersistable Members

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // Missing attributes fall back to a center of (100,100) and a radius of 100.
        double centerX          = st.GetAttributeValue("cx", 100.0);
        double centerY          = st.GetAttributeValue("cy", 100.0);
        Center                  = new Point(centerX, centerY);
        Radius                  = st.GetAttributeValue("r", 100.0);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        st.SetAttributeValue("cx", Center.X);
        st.SetAttributeValue("cy", Center.Y);
        st.SetAttributeValue("r", Radius);
    }

    #endregion

    internal override void Render(RegionVisualWBM wbm, IPolylinePainter polylinePainter, RegionVisualWBM.RenderScaleInfo renderScaleInfo, Point offset, HamlDrawContext drawContext)
    {
        // The brush is null unless the collection fills shapes, so the same call draws either
        // filled or outline circles.
        wbm.GDIRenderCircle(polylinePainter, drawContext.Pen, drawContext.Brush, renderScaleInfo, this, offset);
    }
}
