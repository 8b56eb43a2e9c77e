/*
 * Figure that paints an optional background image, then the preview image, both unscaled at the
 * figure's origin, and last an optional text label in a translucent box at the view's top-left
 * corner. Preview supplies the image and bounds.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using calnera.browser.drawing;

namespace analysis.operations.ui.filter2d.preview;

public class PreviewFigure : Figure
{
	private Image m_previewImage;
	private string m_text;
	private Rectangle m_viewBounds;

	public PreviewFigure()
	{
		ForegroundColor = Color.White;
		// Alpha 196 makes the label box a partly transparent black.
		BackgroundColor = Color.FromArgb(196, Color.Black);
		PreviewImage = null;
	}

    /// <summary>
    /// The setter only stores the image and does not invalidate, so callers follow up with
    /// update(), as Preview.Repaint does.
    /// </summary>
    public Image PreviewImage 
    { 
        get 
        { 
            return m_previewImage; 
        } 
        set
        {
            m_previewImage = value;
        }
    }
    public Image BackgroundImage { get; set; }

	/// <summary>
	/// figureBounds size the figure; viewBounds are kept only to place the text label.
	/// </summary>
	public void SetBounds(Rectangle figureBounds, Rectangle viewBounds)
	{
		m_viewBounds = viewBounds;
		base.setBounds(figureBounds);
	}

	public String Text
	{
		get
		{
			return m_text;
		}
		set
		{
			m_text = value;
			Invalidate();
		}
	}

	protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
	{
		var backgroundImage = BackgroundImage;
		var bounds = Bounds;
		if (backgroundImage != null)
		{
			graphics.DrawImageUnscaled(backgroundImage, bounds);
		}

		var previewImage = m_previewImage;
		if (previewImage != null)
		{
			graphics.DrawImageUnscaled(previewImage, bounds);
		}

		var text = Text;
		if (!String.IsNullOrWhiteSpace(text))
		{
			var flags = TextFormatFlags.Default;
			Size size = TextRenderer.MeasureText(graphics, text, SystemFonts.DefaultFont, Size, flags);

			// The box sits 5 pixels inside the view corner and is 10 pixels larger than the text,
			// so after Inflate(-5, -5) the text keeps a 5-pixel margin.
			Rectangle textBounds = new Rectangle(m_viewBounds.X + 5, m_viewBounds.Y + 5, size.Width + 10, size.Height + 10);

			using (Brush backgroundColorBrush = new SolidBrush(BackgroundColor))
				graphics.FillRectangle(backgroundColorBrush, textBounds);

			textBounds.Inflate(-5, -5);
			TextRenderer.DrawText(graphics, text, SystemFonts.DefaultFont, textBounds, ForegroundColor, flags);
		}
	}
}
