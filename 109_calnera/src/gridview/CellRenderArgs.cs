/*
 * Bundles what a cell renderer needs to draw one grid cell: the surface, row and column, bounds,
 * colors and font, plus the focus, selection and summary flags.
 */
using System.Drawing;

namespace calnera.gridview
{
    public class CellRenderArgs 
    {
	    public Graphics Graphics;
	    public GridViewRenderer Renderer;
	    public GridViewRow Row;
	    public GridViewColumn Column;
	    public Rectangle CellBounds;
	    public Rectangle CellContentBounds;
	    public Color TextColor;
	    public Color BackgroundColor;
	    public Font Font;
	    public int RowIndex;
	    public bool Focus;
	    public bool RowIsSelected;
	    public bool IsSummaryRow;
    }
}
