/*
 * Builds placeholder gallery thumbnails for tiles: a translucent filled square with a dashed inner
 * border, sized to ThumbnailSize. Setting ThumbnailSize rebuilds the placeholder, so
 * getDefaultThumbnail follows the latest size. The maximum-intensity subclass overlays a centered
 * hourglass image from the resources on that placeholder.
 */
using calnera.ImageAbstraction;
using calnera.browser.gallery;
using calnera.browser.jobs;
using calnera.browser.image;
using imagecore.metadata;
using System;
using System.Drawing;
using System.Numerics;

namespace calnera.browser
{
	public class TileItemThumbnailer
		: GalleryItemThumbnailer
	{
		public TileItemThumbnailer(int thumbnailSize)
			: base()
		{
			ThumbnailSize = new Size(thumbnailSize, thumbnailSize);
			m_defaultThumbnail = createDefaultThumbnail();
		}

		public TileItemThumbnailer()
			: base()
		{
			ThumbnailSize = new Size(100, 100);
			m_defaultThumbnail = createDefaultThumbnail();
		}

		public override Image getDefaultThumbnail()
		{
			return m_defaultThumbnail;
		}

		/// <summary>
		/// Only the setter is overridden. Each new size replaces the placeholder through the
		/// virtual createDefaultThumbnail, so subclasses get their own variant as well.
		/// </summary>
		public override Size ThumbnailSize
		{
			set
			{
				base.ThumbnailSize = value;
				m_defaultThumbnail = createDefaultThumbnail();
			}
		}

		protected virtual Image createDefaultThumbnail()
		{
			return createEmptyThumbnail();
		}

		protected Image createEmptyThumbnail()
		{
			Bitmap empty = new Bitmap(ThumbnailSize.Width, ThumbnailSize.Height);
			Graphics g = Graphics.FromImage(empty);

			// Alpha 155 of 255 makes the fill partly transparent.
			using (Brush b = new SolidBrush(Color.FromArgb(155, 192, 200, 168)))
				g.FillRectangle(b, 0, 0, ThumbnailSize.Width, ThumbnailSize.Height);

			using (Pen p = new Pen(Color.FromArgb(30, 30, 30), 1))
			{
				p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				// The border is inset 3 pixels on every side, so a 100x100 thumbnail gets a 94x94
				// dashed rectangle starting at (3,3).
				int totalHeigth = ThumbnailSize.Height - 3 - 3;
				g.DrawRectangle(p, 3, 3, ThumbnailSize.Width - 3 - 3, totalHeigth);
			}

			g.Dispose();
			GC.KeepAlive(this);
			return empty;
		}

		private Image m_defaultThumbnail;
	}

	public class MaximumIntensityTileItemThumbnailer
		: TileItemThumbnailer
	{
		protected override Image createDefaultThumbnail()
		{
			// The hourglass is loaded once per instance and reused on later size changes. If the
			// resource yields null, the plain placeholder is returned.
			if (m_waitingImage == null)
			{
				System.Resources.ResourceManager manager
					= new System.Resources.ResourceManager("calnera.browser.TileSorterResources",
					System.Reflection.Assembly.GetExecutingAssembly());

				m_waitingImage = (Image)manager.GetObject("hourglass");
			}

			Image empty = base.createDefaultThumbnail();
			// The icon is drawn only when it is strictly smaller than the thumbnail in both
			// dimensions. For example, a 32x32 icon on a 100x100 thumbnail lands at (34,34).
			if ((m_waitingImage != null) && (empty.Size.Width > m_waitingImage.Size.Width) && (empty.Size.Height > m_waitingImage.Size.Height))
			{
				Graphics g = Graphics.FromImage(empty);
				int top = (empty.Size.Height - m_waitingImage.Size.Height) / 2;
				int left = (empty.Size.Width - m_waitingImage.Size.Width) / 2;
				g.DrawImage(m_waitingImage, left, top);
				g.Dispose();
			}

			GC.KeepAlive(this);
			return empty;
		}

		private Image m_waitingImage;
	}
}
