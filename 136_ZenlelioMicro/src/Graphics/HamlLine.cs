/*
 * Straight line segment between Start and End, saved as SVG-style x1, y1, x2 and y2 attributes and
 * drawn with the collection's pen only. HamlPath and HamlPointPairs also implement ILineShape and
 * call the same GDIRenderLine after setting Start and End.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Graphics;

public class HamlLine : HamlBase, ILineShape
{
    public HamlLine()
        : base("line")
    {
    }

    public HamlLine(Point start, Point end)
        : this()
    {
        Start                   = start;
        End                     = end;
    }

    public HamlLine(double x1, double y1, double x2, double y2)
        : this()
    {
        Start                   = new Point(x1, y1);
        End                     = new Point(x2, y2);
    }

    #region Overrides of HamlBase

    #region ILineShape Members

    public int ShapeID => 0;

    public Point Start { get; set; }

    public Point End { get; set; }

    public bool GetBoundingBox(ref Rect boundingBox)
    {
        // Min and absolute difference make the box independent of the line's direction: Start
        // (5,10) and End (1,2) give Rect(1,2,4,8).
        boundingBox             = new Rect(Math.Min(Start.X, End.X), Math.Min(Start.Y, End.Y), Math.Abs(Start.X - End.X), Math.Abs(Start.Y - End.Y));
        return true;
    }

    #endregion

    #endregion

    internal override void Render(RegionVisualWBM wbm, IPolylinePainter polylinePainter, RegionVisualWBM.RenderScaleInfo renderScaleInfo, Point offset, HamlDrawContext drawContext)
    {
        // No brush is passed, so the collection's fill setting has no effect on lines.
        RegionVisualWBM.GDIRenderLine(polylinePainter, drawContext.Pen, renderScaleInfo, this, offset);
    }

    #region IXPersistable Members

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // Missing attributes default to a line from (100,100) to (200,200).
        double startx           = st.GetAttributeValue("x1", 100.0);
        double starty           = st.GetAttributeValue("y1", 100.0);
        Start                   = new Point(startx, starty);
        double endx             = st.GetAttributeValue("x2", 200.0);
        double endy             = st.GetAttributeValue("y2", 200.0);
        End                     = new Point(endx, endy);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        st.SetAttributeValue("x1", Start.X);
        st.SetAttributeValue("y1", Start.Y);
        st.SetAttributeValue("x2", End.X);
        st.SetAttributeValue("y2", End.Y);
    }

    #endregion
}
