/*
 * Base for grid cell renderers that show a color setting; subclasses implement RenderContent and
 * pass RenderColor a string. The string is read as a StyleColorKind name, or failing that as an
 * HTML color through ColorTranslator. Literal colors become a filled swatch with a gray border.
 * Rule-based kinds become a text label, drawn over the ObjectColorSettings gradient image for the
 * time-based kind, with RenderString choosing the short or long label to fit.
 */
using System.Drawing;
using calnera.objectstore.styles;
using calnera.visionui;

namespace calnera.gridview
{
    public abstract class ColorCellRenderer : IGridviewCellRenderer
    {
        public abstract void RenderContent(CellRenderArgs args);

        protected void RenderColor(CellRenderArgs args, string colorString)
        {
	        // Gray is the default for kinds parsed by name. FromArgb with a single int leaves
	        // alpha at zero, which the opaque rebuild below corrects.
	        Color color = Color.FromArgb(0xAAAAAA);
            // Enum.TryParse also accepts numeric strings, so a number is read as a kind, not as a
            // color.
            if (!System.Enum.TryParse(colorString, out StyleColorKind styleColorKind))
            {
                styleColorKind = StyleColorKind.Absolute;
                color = ColorTranslator.FromHtml(colorString);
            }

            // Drops the alpha of the parsed or default color so that swatches are drawn fully
            // opaque.
            color = Color.FromArgb(color.R, color.G, color.B);
            
            switch (styleColorKind)
            {
                case StyleColorKind.SegmentBased:
                    RenderString(args, "Segment", "Segment Based");
                    break;
                case StyleColorKind.Absolute:
                    using (Brush brush = new SolidBrush(color))
                    {
                        args.Graphics.FillRectangle(brush, args.CellContentBounds);
                        args.Graphics.DrawRectangle(Pens.Gray, args.CellContentBounds);
                    }
                    break;
                case StyleColorKind.Random:
                    using (Brush brush = new SolidBrush(color))
                    {
                        args.Graphics.FillRectangle(brush, args.CellContentBounds);
                        args.Graphics.DrawRectangle(Pens.Gray, args.CellContentBounds);
                    }
                    RenderString(args, "Random");
                    break;
                case StyleColorKind.Invalid:
                    using (Brush brush = new SolidBrush(color))
                    {
                        args.Graphics.FillRectangle(brush, args.CellContentBounds);
                        args.Graphics.DrawRectangle(Pens.Gray, args.CellContentBounds);
                    }
                    // This label skips the white background fill, so the swatch stays visible
                    // behind it.
                    RenderString(args, "Invalid", null, false);
                    break;
                case StyleColorKind.TraceComponentBased:
                    RenderString(args, "Component", "Trace Component");
                    break;
                case StyleColorKind.TraceDepthBased:
                    RenderString(args, "Depth", "Trace Depth");
                    break;
                case StyleColorKind.TraceLevelBased:
                    RenderString(args, "Level", "Trace Level");
                    break;
                case StyleColorKind.TraceStructureBased:
                    RenderString(args, "Structure", "Trace Structure");
                    break;
                case StyleColorKind.TimeBased:
                    // Stretches the sourceBounds slice of the shared gradient image over the cell
                    // in place of a white background.
                    RenderString(args, "Time", "Time Based",
                        ObjectColorSettings.TrackGradientImage, 
                        ObjectColorSettings.TrackGradientImageSourceBounds);
                    break;
                default:
                    using (Brush brush = new SolidBrush(color))
                    {
                        args.Graphics.FillRectangle(brush, args.CellContentBounds);
                        args.Graphics.DrawRectangle(Pens.Gray, args.CellContentBounds);
                    }
                    break;

            }
        }

        private void RenderString(CellRenderArgs args, string shortText, string longText = null,
            bool clearBackground = true)
        {
            // Without a long form, the short text serves as both labels.
            RenderString(args, shortText, longText ?? shortText, null, Rectangle.Empty, clearBackground);
        }

        private void RenderString(CellRenderArgs args, string shortText, string longText, 
            Image image, Rectangle sourceBounds, bool clearBackground = true)
        {
            if (image == null)
            {
                if (clearBackground)
                    args.Graphics.FillRectangle(Brushes.White, args.CellContentBounds);
            }
            else
            {
                // The image replaces the background fill, so clearBackground has no effect on this
                // branch.
                args.Graphics.DrawImage(image, args.CellContentBounds, sourceBounds, GraphicsUnit.Pixel);
            }

            SizeF shortTextSize = args.Graphics.MeasureString(shortText, args.Font);
            SizeF longTextSize = args.Graphics.MeasureString(longText, args.Font);

            string text = shortText;
            float textPositionX;
            // Picks the label by width. With a 60 pixel cell, a 30 pixel short text and a 70 pixel
            // long text, the middle branch centers the short text at Left+15. A cell narrower than
            // the short text gets it left-aligned at Left+1.
            if (args.CellContentBounds.Width < shortTextSize.Width)
            {
                textPositionX = args.CellContentBounds.Left + 1;
            }
            else if (args.CellContentBounds.Width < longTextSize.Width)
            {
                textPositionX = args.CellContentBounds.Left + (args.CellContentBounds.Width - shortTextSize.Width) / 2;
            }
            else
            {
                textPositionX = args.CellContentBounds.Left + (args.CellContentBounds.Width - longTextSize.Width) / 2;
                text = longText;
            }

            // Vertical centering uses the short text's height even when the long text is drawn.
            float textPositionY = args.CellContentBounds.Top + (args.CellContentBounds.Height - shortTextSize.Height) / 2;
            // A white copy offset one pixel down and right, with black drawn on top, keeps the
            // label readable over colored or image backgrounds.
            args.Graphics.DrawString(text, args.Font, Brushes.White, textPositionX + 1, textPositionY + 1);
            args.Graphics.DrawString(text, args.Font, Brushes.Black, textPositionX, textPositionY);
        }
    }
}
