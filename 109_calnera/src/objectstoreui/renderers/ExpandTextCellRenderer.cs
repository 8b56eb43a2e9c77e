/*
 * Draws a text cell with an expand glyph for rows whose item is a ParentObjectReference: a
 * down-pointing chevron when expanded and a right-pointing one when collapsed. The text of every
 * row is shifted right by GlyphSpacingX, so text lines up whether or not a glyph is drawn. The
 * unit and decimals members satisfy IFeatureColumnCellRenderer with fixed values, and their
 * setters ignore what is assigned.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using calnera.gridview;
using calnera.objectstoreui.data;
using calnera.objectstoreui.dialog;
using calnera.units;

namespace calnera.objectstoreui.renderers;

class ExpandTextCellRenderer : TextCellRenderer, IFeatureColumnCellRenderer {
    float glyphSize1 = 2f;
    float glyphSize2 = 4f;

    int GlyphOffsetX = 5;
    int GlyphSpacingX = 10;

    public UnitItem UnitItem { get => null; set { } }

    public int FixedDecimals { get => -1; set { } }

    /// <summary>
    /// The glyph is drawn before the bounds are narrowed, so it sits in the 10-pixel strip that the
    /// text then skips.
    /// </summary>
    public override void RenderContent( CellRenderArgs args ) {
        if( args.Row.RowItem is ParentObjectReference reference ) {
            RenderGlyph( args, reference.IsExpanded );
        }

        args.CellContentBounds.X += GlyphSpacingX;
        args.CellContentBounds.Width -= GlyphSpacingX;

        base.RenderContent( args );
    }

    /// <summary>
    /// Draws a three-point anti-aliased polyline at GlyphOffsetX into the cell and at its vertical
    /// middle, then restores the previous smoothing mode. Example with content X 100 and middle 20:
    /// expanded gives (96,18), (100,22), (104,18), and collapsed gives (98,16), (102,20), (98,24).
    /// </summary>
    protected void RenderGlyph( CellRenderArgs args, bool expanded ) {
        SmoothingMode smoothingMode = args.Graphics.SmoothingMode;
        args.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using( Pen pen = new(Color.LightGray, 2.0f) ) {
            float x = args.CellContentBounds.X + this.GlyphOffsetX;
            float y = args.CellContentBounds.Y + args.CellContentBounds.Height / 2;

            PointF[] pts = new PointF[3];

            if( expanded ) {
                pts[0].X = x - this.glyphSize2;
                pts[0].Y = y - this.glyphSize1;
                pts[1].X = x;
                pts[1].Y = y + this.glyphSize1;
                pts[2].X = x + this.glyphSize2;
                pts[2].Y = y - this.glyphSize1;
            } else {
                pts[0].X = x - this.glyphSize1;
                pts[0].Y = y - this.glyphSize2;
                pts[1].X = x + this.glyphSize1;
                pts[1].Y = y;
                pts[2].X = x - this.glyphSize1;
                pts[2].Y = y + this.glyphSize2;
            }

            args.Graphics.DrawLines( pen, pts );
        }
        args.Graphics.SmoothingMode = smoothingMode;
    }
}
