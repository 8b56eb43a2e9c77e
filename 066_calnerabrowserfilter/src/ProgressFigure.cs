/*
 * Serves as a progress control drawn as a figure: a dark translucent bar, a lighter part for the
 * completed fraction, and the rounded percentage centred on top.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using calnera.browser.drawing;

namespace calnera.browser.filter
{
	public class ProgressFigure : Figure, IProgressControl
	{
		private int m_percentComplete = 0;

		public ProgressFigure()
		{
			this.ForegroundColor = Color.White;
			this.BackgroundColor = Color.White;
		}

		public virtual int PercentComplete
		{
			get
			{
				return this.m_percentComplete;
			}
			set
			{
				// Any assignment shows the figure, but it repaints only when the value changes.
				this.Visible = true;
				if (this.m_percentComplete != value)
				{
					this.m_percentComplete = value;
					this.Invalidate();
					this.update();
				}
			}
		}

		public virtual bool IsDisposed
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Set-only; it forwards to setBounds, and painting reads base.Bounds.
		/// </summary>
		public Rectangle Bounds
		{
			set
			{
				base.setBounds(value);
			}
		}

		public virtual void Hide()
		{
			this.Visible = false;
			this.update();
		}

		public virtual void Clear()
		{
			// Resets the value without invalidating or showing, so the change appears at the next
			// repaint.
			this.m_percentComplete = 0;
		}

		protected override void paintFigure(System.Drawing.Graphics graphics, Rectangle clipRectangle)
		{
			if (this.Visible)
			{
				// Only values 0 to 99 draw anything; 100 or more, or a negative value, paints
				// nothing while visible. For example 37 on a 200-pixel bar fills 74 pixels and
				// shows "37 %".
				if (this.m_percentComplete >= 0 && this.m_percentComplete < 100)
				{
					float fPc = (float)this.m_percentComplete / 100.0f;

					Rectangle bounds = base.Bounds;
					int localWidth = bounds.Width;
					// Min and Max keep the filled width between 0 and the bar width.
					localWidth = Math.Min((int)(((float)localWidth) * fPc), localWidth);
					localWidth = Math.Max(0, localWidth);

					using (SolidBrush brush = new SolidBrush(Color.FromArgb(192, Color.Black)))
					{
						graphics.FillRectangle(brush, bounds);
					}
					using (SolidBrush brush = new SolidBrush(Color.FromArgb(64, this.BackgroundColor)))
					{
						graphics.FillRectangle(brush, bounds.X, bounds.Y + 1, localWidth, bounds.Height - 1);
					}
					using (SolidBrush brush = new SolidBrush(Color.FromArgb(24, this.BackgroundColor)))
					{
						graphics.FillRectangle(brush, bounds.X + localWidth, bounds.Y + 1, bounds.Width - localWidth, bounds.Height - 1);
					}
					using (Pen pen = new Pen(Color.FromArgb(128, this.BackgroundColor)))
					{
						graphics.DrawLine(pen, bounds.Left, bounds.Top, bounds.Right - 1, bounds.Top);
						graphics.DrawLine(pen, bounds.Left, bounds.Bottom, bounds.Right - 1, bounds.Bottom);
					}

					string text = Convert.ToString(Math.Round((double)fPc * 100.0)) + " %";
					TextRenderer.DrawText(graphics, text, SystemFonts.DefaultFont, base.Bounds, this.ForegroundColor, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
				}
			}
		}
	}
}
