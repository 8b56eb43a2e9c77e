/*
 * Shows wrapped text in a padded box whose fill and border follow a style: Message draws text
 * only, Info a light grey box, and Warning and Error use colours from InfoPanel. Setters for text,
 * style, width, font and padding recompute the figure's size, so for a fixed width the height
 * grows with the text.
 */
using System.Drawing;
using System.Windows.Forms;


using calnera.browser.drawing;
using BrowserControls;

namespace calnera.browser.filter
{
	public class InfoFigure : Figure
	{
		public enum TextStyle
		{
			Info,
			Message,
			Warning,
			Error
		}

		private int m_width;
		private Font m_font;
		private Padding m_padding;
		private TextFormatFlags m_formatflags;

		private string m_text = "";
		private InfoFigure.TextStyle m_style = InfoFigure.TextStyle.Message;

		public InfoFigure()
		{
			this.ForegroundColor = Color.Black;
			this.Font = SystemFonts.DefaultFont;
			this.Padding = new Padding(5);
			// Word wrap with ellipsis; the same flags serve both measuring in updateSize and
			// drawing, so measured and drawn layouts agree.
			this.m_formatflags = (((TextFormatFlags.WordBreak | TextFormatFlags.WordEllipsis) | TextFormatFlags.GlyphOverhangPadding));
		}

		public string Text
		{
			get
			{
				return this.m_text;
			}
			set
			{
				// A null value is stored as an empty string, so the getter never returns null.
				this.m_text = ((value == null ? "" : value));
				this.updateSize();
			}
		}

		public InfoFigure.TextStyle Style
		{
			get
			{
				return this.m_style;
			}
			set
			{
				if (this.m_style != value)
				{
					this.m_style = value;
					this.updateSize();
				}
			}
		}

		public int Width
		{
			get
			{
				return this.m_width;
			}
			set
			{
				if (this.m_width != value)
				{
					this.m_width = value;
					this.updateSize();
				}
			}
		}

		public Font Font
		{
			get
			{
				return this.m_font;
			}
			set
			{
				this.m_font = value;
				this.updateSize();
			}
		}

		public Padding Padding
		{
			get
			{
				return this.m_padding;
			}
			set
			{
				if (this.m_padding != value)
				{
					this.m_padding = value;
					this.updateSize();
				}
			}
		}

		protected override void paintFigure(System.Drawing.Graphics graphics, Rectangle clipRectangle)
		{
			// Text goes inside the bounds less padding, while fill and border use the full bounds.
			Rectangle textBounds = this.Bounds;
			textBounds.X += this.Padding.Left;
			textBounds.Y += this.Padding.Top;
			textBounds.Width -= this.Padding.Horizontal;
			textBounds.Height -= this.Padding.Vertical;

			Rectangle bounds = this.Bounds;

			if (this.m_style == InfoFigure.TextStyle.Info) {
				using (SolidBrush brush = new SolidBrush(Color.WhiteSmoke)) {
					// The fill is inset by one pixel so the border drawn at Width - 1 and Height -
					// 1 frames it.
					graphics.FillRectangle (brush, bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
				}

				graphics.DrawRectangle (Pens.LightGray, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
			}

			if (this.m_style == InfoFigure.TextStyle.Warning) {
				using (SolidBrush brush = new SolidBrush(InfoPanel.WarningColor)) {
					graphics.FillRectangle (brush, bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
				}

				using (Pen pen = new Pen(InfoPanel.WarningBorderColor)) {
					graphics.DrawRectangle (pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
				}
			}

			if (this.m_style == InfoFigure.TextStyle.Error) {
				using (SolidBrush brush = new SolidBrush(InfoPanel.ErrorColor)) {
					graphics.FillRectangle (brush, bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
				}

				using (Pen pen = new Pen(InfoPanel.ErrorBorderColor)) {
					graphics.DrawRectangle (pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
				}
			}
			TextRenderer.DrawText(graphics, this.m_text, this.m_font, textBounds, this.ForegroundColor, this.m_formatflags);
		}

		private void updateSize()
		{
			// Measures against the width less horizontal padding with zero height, so text wraps
			// to that width; Width 200 with padding 5 leaves 190, and a measured 180 by 30 text
			// gives a 190 by 40 figure.
			Size size = new Size(this.m_width - this.Padding.Horizontal, 0);
			size = TextRenderer.MeasureText(this.m_text, this.m_font, size, this.m_formatflags);
			int height = this.Padding.Vertical + size.Height;
			this.setSize(this.Padding.Horizontal + size.Width, height);
		}
	}
}
