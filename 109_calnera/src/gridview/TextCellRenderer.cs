/*
 * Draws a cell's value as text: it looks the value up in the row by the column's Id, converts it
 * with ToString and draws it into the padded content bounds with the row's colours and the
 * column's alignment.
 */
using System.Windows.Forms;

namespace calnera.gridview
{
    public class TextCellRenderer : IGridviewCellRenderer
    {
        /// <summary>
        /// One shared instance, returned by GridViewColumn.Renderer for every column that does not
        /// override it.
        /// </summary>
        public static readonly TextCellRenderer Instance = new TextCellRenderer();

        public virtual void RenderContent(CellRenderArgs args)
        {
            var content = args.Row.GetContent(args.Column.Id);
            string text = content == null ? null : content.ToString();
            RenderText(args, text);
        }

        protected void RenderText(CellRenderArgs args, string text)
        {
            // Null, empty and whitespace-only text draw nothing, leaving the row background
            // visible.
            if (!string.IsNullOrWhiteSpace(text))
            {
                var flags = args.Renderer.TextFormat | GridViewRenderer.ToTextFormatFlags(
                    args.Column.ContentAlignment);
                TextRenderer.DrawText(args.Graphics, text, args.Font, args.CellContentBounds,
                    args.TextColor, args.BackgroundColor, flags);
            }
        }
    }
}
