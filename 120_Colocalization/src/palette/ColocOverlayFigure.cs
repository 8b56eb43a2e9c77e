/*
 * Paints the overlay bitmap unscaled at the figure's bounds. The OverlayImage setter resizes the
 * figure to the bitmap, or to empty bounds when the image is cleared, and then invalidates it. The
 * figure only references the bitmap; ColocOverlay disposes it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

using calnera.browser.drawing;

#nullable enable

namespace Colocalization.palette
{
	internal class ColocOverlayFigure : Figure
	{
		private Bitmap? m_overlayImage;

		// Bitmap has to have same size as the image (e.g. current window size)
		public Bitmap? OverlayImage
		{
			get => m_overlayImage;
			set
			{
				m_overlayImage = value;
				if (value is null)
				{
					setBounds(Rectangle.Empty);
				}
				else
				{
					setSize(value.Size);
				}
				Invalidate();
			}
		}

		protected override void paintFigure(Graphics graphics, Rectangle clipRectangle)
		{
			Bitmap? overlayImage = m_overlayImage;
			if (overlayImage is not null)
			{
				graphics.DrawImageUnscaled(overlayImage, Bounds);
			}
		}
	}
}
