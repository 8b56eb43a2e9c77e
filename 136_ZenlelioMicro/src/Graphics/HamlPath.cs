/*
 * Path shape that keeps only absolute move and line commands from an SVG-style "d" attribute, as a
 * list of point runs in which each M starts a new run. Rendering walks the runs, drawing two-point
 * runs as single lines and longer ones as polylines. It does this by loading each run into the
 * Start/End or Points state that the shared renderers read. That state is overwritten on every
 * Render, so PointsList is the lasting geometry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Graphics;

public class HamlPath : HamlBase, IPolygonShape, ILineShape
{
    /// <summary>
    /// Replaced by Set on every polyline draw; until then it holds an empty array.
    /// </summary>
    private PolygonPointsAccess1 polygonAccess = new();

    public HamlPath()
        : base("path")
    {
    }

    #region IPolygonShape Members

    public Point[] Points => polygonAccess.Points;

    public List<Point[]> PointsList { get; } = new();

    public bool HasHoles => false;

    public IAccessElements<IPolygonPoints> PolygonPoints => polygonAccess;

    public int ShapeID => 0;

    #region Implementation of ILineShape

    public Point Start { get; set; }

    public Point End { get; set; }

    #endregion


    public void Set(Point[] points)
    {
        polygonAccess           = new PolygonPointsAccess1(points);
    }

    /// <summary>
    /// The bounds cover every point of every run in PointsList, not the Points array used while
    /// drawing.
    /// </summary>
    public bool GetBoundingBox(ref Rect boundingBox)
    {
        double right            = double.MinValue;
        double bottom           = double.MinValue;
        double left             = double.MaxValue;
        double top              = double.MaxValue;

        foreach (Point[] pa in PointsList)
        {
            foreach (Point p in pa)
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
        }

        // left only stays above right when no point was seen, so an empty path reports Rect.Empty
        // and false.
        if (left > right)
        {
            boundingBox         = Rect.Empty;
            return false;
        }

        boundingBox             = new Rect(left, top, right - left, bottom - top);

        return true;
    }

    #endregion

    internal override void Render(RegionVisualWBM wbm, IPolylinePainter polylinePainter, RegionVisualWBM.RenderScaleInfo renderScaleInfo, Point offset, HamlDrawContext drawContext)
    {
        foreach (Point[] pa in PointsList)
        {
            // Example: the runs [(0,0),(10,0)] and [(0,0),(5,5),(9,0)] draw one line and one
            // two-segment polyline. A one-point run also goes to the polyline branch.
            if (pa.Length == 2)
            {
                Start           = pa[0];
                End             = pa[1];
                RegionVisualWBM.GDIRenderLine(polylinePainter, drawContext.Pen, renderScaleInfo, this, offset);
            }
            else
            {
                Set(pa);
                RegionVisualWBM.PointsBufferHelper? pbh = null;
                wbm.GDIRenderPolyline(polylinePainter, drawContext.Pen, renderScaleInfo, ref pbh, this, offset);
            }
        }
    }

    #region IXPersistable Members

    /// <summary>
    /// Reads tokens made of a command letter followed by two whitespace-separated numbers. Example:
    /// "M 0 0 L 10 0 M 5 5 L 5 9" yields the runs [(0,0),(10,0)] and [(5,5),(5,9)].
    /// </summary>
    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);

        string       d          = st.GetAttributeValue("d", string.Empty);

        PointsList.Clear();
        List<Point> list        = new List<Point>();
        int j = 0;
        for (; j < d.Length; j++)
        {
            while (j < d.Length && char.IsWhiteSpace(d[j]))
            {
                j++;
            }

            if (j >= d.Length)
            {
                break;
            }

            char c              = d[j];
            bool firstOrLast    = false;

            switch (c)
            {
                case 'M':
                    firstOrLast = true;

                    if (list.Count > 0)
                    {
                        PointsList.Add(list.ToArray());
                    }

                    list.Clear();
                    break;

                case 'L':
                    firstOrLast = true;
                    break;
            }

            // Any character other than M or L ends parsing and keeps the points read so far, so
            // lowercase commands and curves are not loaded.
            if (!firstOrLast)
            {
                break;
            }

            // Steps past the letter. ParseValue skips whitespace itself, so "M10 20" parses like
            // "M 10 20".
            j++;

            double x        = ParseValue(ref d, ref j);
            double y        = ParseValue(ref d, ref j);

            list.Add(new Point(x, y));
        }

        // The last run has no following M to flush it, so it is added here.
        if (list.Count > 0)
        {
            PointsList.Add(list.ToArray());
        }
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);

        StringBuilder sb        = new StringBuilder();

        for (int iv = PointsList.Count, v = 0; v < iv; v++)
        {
            Point[] points      = PointsList[v];

            for (int iw = points.Length, w = 0; w < iw; w++)
            {
                // The first point of each run is written with M and the rest with L, matching what
                // LoadFromXmlCore reads. The output ends with a space, for example "M 0 0 L 10 0
                // ".
                char ch         = 'L';
                if (w == 0)
                {
                    ch  = 'M';
                }

                Point point     = points[w];
                sb.AppendFormat("{0} {1} {2} ", ch, point.X, point.Y);
            }
        }

        string te               = sb.ToString();

        st.SetAttributeValue("d", te);
    }

    /// <summary>
    /// Skips leading whitespace, then takes everything up to the next whitespace or the end as one
    /// number and leaves i on that whitespace. double.Parse throws when the token is not a number,
    /// for example when a letter touches a number as in "0L". Both this parse and the AppendFormat
    /// in SaveToXmlCore use the current culture.
    /// </summary>
    private double ParseValue(ref string text, ref int i)
    {
        while (i < text.Length && char.IsWhiteSpace(text[i]))
        {
            i++;
        }

        int end                 = i;
        while (i < text.Length && !char.IsWhiteSpace(text[i]))
        {
            i++;
        }

        string s                = text.Substring(end, i - end);
        var val                 = double.Parse(s);
        return val;
    }

    #endregion
}
