/*
 * Describes what to draw and where: a pixel rectangle, a z plane and a time point, optional object
 * ids, primary and secondary filters with a view mode, and the style engine.
 */
using System.Drawing;
using calnera.objectstore.styles;
using calnera.visionui;

namespace calnera.objectstore.figures;

public class ObjectFigureRequest
{
    public int X1;
    public int X2;
    public int Y1;
    public int Y2;
    public int Z;
    public int T;

    public long[] ObjectIds;

    public ObjectFilterSettings Primary;

    public ObjectFilterSettings Secondary;

    public ObjectFilterMode ViewMode;

    public IObjectStyleEngine ObjectStyles;

    #region XYBounds

    /// <summary>
    /// Maps to and from the four edge fields, with X2 and Y2 exclusive as in Rectangle: X1 0 and X2
    /// 100 give a width of 100.
    /// </summary>
    public Rectangle XYBounds
    {
        get => Rectangle.FromLTRB(X1, Y1, X2, Y2);

        set
        {
            X1 = value.Left; X2 = value.Right; Y1 = value.Top; Y2 = value.Bottom;
        }
    }

    #endregion

}
