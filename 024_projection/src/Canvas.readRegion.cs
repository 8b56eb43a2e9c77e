using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace projection;

public partial class Canvas
{
	/// <summary>
	/// Renders the first plane of the storage's scope into the image buffer: at its size, or fitted
	/// into the client size less the border (keeping its aspect) when ZoomToFit is set. Without a
	/// scope or plane the buffer is emptied.
	/// </summary>
	private void readRegion(Size size)
	{
		m_updateImageBuffer = false;
		IImage5D scope = m_storage?.Scope;
		ScopeBasePtr ptr = scope == null ? ScopeBasePtr.Zero : scope.TryGetScope();
		if (ptr.IsNull || ptr.FrameCount == 0 || ptr.GetPlaneCount(0) == 0 || ptr.ChannelCount == 0)
		{
			m_imageBuffer = null;
			return;
		}
		Rectangle planeRect = ptr.GetPlaneRectangle(0, 0);
		if (planeRect.Width <= 0 || planeRect.Height <= 0)
		{
			m_imageBuffer = null;
			return;
		}
		Rectangle zoomed = new Rectangle(0, 0, planeRect.Width, planeRect.Height);
		if (m_zoomToFit)
		{
			int border = (int)m_borderWidth;
			int width = Math.Max(1, size.Width - 2 * border);
			int height = Math.Max(1, size.Height - 2 * border);
			double scale = Math.Min((double)width / planeRect.Width, (double)height / planeRect.Height);
			zoomed.Width = Math.Max(1, (int)(planeRect.Width * scale));
			zoomed.Height = Math.Max(1, (int)(planeRect.Height * scale));
		}
		int[] channels = new int[ptr.ChannelCount];
		for (int i = 0; i < channels.Length; i++)
		{
			channels[i] = i;
		}
		Bitmap bitmap = new Bitmap(zoomed.Width, zoomed.Height, PixelFormat.Format32bppArgb);
		if (!ptr.readRegion(zoomed, zoomed, bitmap, 0, 0, m_zoomToFit ? Interpolation.Bilinear : Interpolation.Nearest, channels))
		{
			bitmap.Dispose();
			m_imageBuffer = null;
			return;
		}
		m_imageBuffer = bitmap;
	}
}
