/*
 * Draws a text note as a figure. The text is measured in the default system font, a padded
 * semi-transparent box is filled behind it 5 pixels in from the figure's top-left corner, and the
 * text is drawn inside that box. Setting Text invalidates the figure so it repaints. TextHeight
 * returns the bottom edge of the same box, so callers can lay out content below it.
 */
using System.Drawing;
using System.Windows.Forms;
using calnera.browser.drawing;

namespace calnera.analysis.ui.classifier
{
  class NoteFigure : Figure
  {
    private string m_text;

    public NoteFigure(Rectangle bounds)
    {
      ForegroundColor = Color.White;
      // Alpha 196 of 255 gives a mostly opaque black backdrop, which keeps the white text readable
      // over the image.
      BackgroundColor = Color.FromArgb( 196, Color.Black );
      Text = "";
      setBounds(bounds);
    }

    public string Text
    {
      get { return m_text;  }
      set { m_text = value; Invalidate(); }
    }

    public int TextHeight()
    {
      string text = Text;
      if (!string.IsNullOrWhiteSpace(text))
      {
        Rectangle bounds = Bounds;
        var textSize = TextRenderer.MeasureText(text, SystemFonts.DefaultFont);
        // The box starts 5 pixels inside the figure and adds 10 to each measured dimension; for
        // text 40 pixels high at Y = 100 this returns 105 + 50 = 155.
        Rectangle textBounds = new Rectangle(bounds.X + 5, bounds.Y + 5, textSize.Width + 10, textSize.Height + 10);
        return textBounds.Bottom;
      }
      return 0;
    }

    protected override void paintFigure( Graphics graphics, Rectangle clipRectangle )
    {
      string text = Text;
      if (!string.IsNullOrWhiteSpace(text))
      {
        Rectangle bounds = Bounds;
        TextFormatFlags flags = TextFormatFlags.Default;
        var textSize = TextRenderer.MeasureText(graphics, text, SystemFonts.DefaultFont, Size, flags);
        Rectangle textBounds = new Rectangle(bounds.X + 5, bounds.Y + 5, textSize.Width + 10, textSize.Height + 10);
        using (Brush brush = new SolidBrush(BackgroundColor))
        {
          graphics.FillRectangle(brush, textBounds);
        }

        // Shrinking by 5 on every side removes the padding, so the text sits inside the filled box
        // with a 5-pixel margin.
        textBounds.Inflate(-5, -5);
        TextRenderer.DrawText(graphics, text, SystemFonts.DefaultFont, textBounds, ForegroundColor, flags);
      }
    }
  }
}
