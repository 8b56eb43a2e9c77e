/*
 * Ellipse shape given by its center and full width and height, stored in XML as SVG-style cx, cy,
 * rx and ry attributes. Loading doubles the radii and saving halves them, so the in-memory size is
 * the diameter.
 */
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Graphics;

public class HamlEllipse : HamlBase, IEllipseShape
{
    public HamlEllipse()
        : base("ellipse")
    {
    }

    public HamlEllipse(Point center, double width, double height)
        : this()
    {
        Center                  = center;
        Width                   = width;
        Height                  = height;
    }

    #region IEllipseShape Members

    public int ShapeID => 0;

    public Point Center { get; set; }

    public double Width { get; set; }

    public double Height { get; set; }

    public bool GetBoundingBox(ref Rect boundingBox)
    {
        // Example: center (50,40), width 20 and height 10 give Rect(40,35,20,10).
        boundingBox             = new Rect(Center.X - Width/2, Center.Y - Height/2, Width, Height);
        return true;
    }

    #endregion

    #region IXPersistable Members

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        double centerX          = st.GetAttributeValue("cx", 100.0);
        double centerY          = st.GetAttributeValue("cy", 100.0);
        Center                  = new Point(centerX, centerY);
        // Missing attributes default to a center of (100,100) and radii 100 and 50, that is Width
        // 200 and Height 100. Likewise, rx 30 becomes Width 60 and is saved back as 30.
        Width                   = 2*st.GetAttributeValue("rx", 100.0);
        Height                  = 2*st.GetAttributeValue("ry", 50.0);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        st.SetAttributeValue("cx", Center.X);
        st.SetAttributeValue("cy", Center.Y);
        st.SetAttributeValue("rx", Width/2);
        st.SetAttributeValue("ry", Height/2);
    }

    #endregion

    internal override void Render(RegionVisualWBM wbm, IPolylinePainter polylinePainter, RegionVisualWBM.RenderScaleInfo renderScaleInfo, Point offset, HamlDrawContext drawContext)
    {
        // Pen and brush come from the collection's context; the brush is null unless the
        // collection fills.
        wbm.GDIRenderEllipse(polylinePainter, drawContext.Pen, drawContext.Brush, renderScaleInfo, this, offset);
    }
}
