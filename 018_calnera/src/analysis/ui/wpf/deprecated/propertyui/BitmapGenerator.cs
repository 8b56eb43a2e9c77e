/*
 * Renders colour gradients as 16x16 icons and caches one bitmap per ColorGradient key. Each icon
 * comes from a vertical ramp buffer passed through the gradient, and the cached bitmaps are
 * disposed together with the generator.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using calnera.ImageAbstraction;

using calnera.analysisui.Resources;

using imagecore.interop;

namespace calnera.analysis.ui.wpf.deprecated.propertyui
{
    public class BitmapGenerator : IDisposable
    {
		private Dictionary<ColorGradient, Bitmap> m_gradientBitmaps = new Dictionary<ColorGradient, Bitmap>();

		private bool m_isDisposed = false;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool disposing)
		{
			if (!m_isDisposed)
			{
				if (disposing)
				{
					foreach (var b in m_gradientBitmaps.Values)
						b.Dispose();
					m_gradientBitmaps.Clear();
				}
				m_isDisposed = true;
			}
		}

		public Image GetBitmap(IGradientOptionItem gradient)
		{
			// A missing item or gradient yields the shared error resource, which is never stored
			// in the cache.
			if (gradient?.Gradient == null)
				return OperationPartResources.error_16;

			if (!m_gradientBitmaps.TryGetValue(gradient.Gradient, out var bitmap))
			{
				bitmap = m_gradientBitmaps[gradient.Gradient] = ToBitmap(gradient.Gradient);
			}

			return bitmap;
		}

		static private Bitmap ToBitmap(ColorGradient gradient)
		{
			Size iconSize = new Size(16, 16);
			return gradient.ToBitmap(InitIconBuffer(iconSize), iconSize);
		}

		static private float[] InitIconBuffer(Size iconSize)
		{
			int width = iconSize.Width;
			int height = iconSize.Height;

			float[] values = new float[width * height];
			for (int y = 0; y < height; y++)
			{
				// Rows fall from 1 at the top to 0 at the bottom. For height 16, y = 0 gives 15/15
				// = 1 and y = 15 gives 0/15 = 0, the same across each row.
				float value = (float)(height - 1 - y) / (height - 1);
				for (int x = 0; x < width; x++)
				{
					values[y * width + x] = value;
				}
			}
			return values;
		}
	}
}
