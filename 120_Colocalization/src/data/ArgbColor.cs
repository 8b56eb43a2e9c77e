/*
 * Packs and unpacks colors as 32-bit integers laid out alpha, red, green, blue from the high byte
 * to the low byte. It also turns arrays of such integers into a GDI+ bitmap or a WPF bitmap. Both
 * converters copy the array row by row, so the array must hold width times height values.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Colocalization.data;

internal static class ArgbColor
{
	/// <summary>
	/// The arguments run blue, green, red, alpha, the reverse of the bit layout, so ToInt32(255, 0,
	/// 0, 255) is opaque blue.
	/// </summary>
	public static int ToInt32(int blue, int green, int red, int alpha)
	{
		return (alpha << 24) | (red << 16) | (green << 8) | blue;
	}

	public static System.Windows.Media.Color ToWpf(int value)
	{
		byte a = (byte)(value >> 24);
		byte r = (byte)(value >> 16);
		byte g = (byte)(value >> 8);
		byte b = (byte)value;
		return System.Windows.Media.Color.FromArgb(a, r, g, b);
	}

	public static System.Drawing.Bitmap ToBitmap(int[] data, int width, int height)
	{
		var bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		var bmpData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);
		System.Runtime.InteropServices.Marshal.Copy(data, 0, bmpData.Scan0, data.Length);
		bitmap.UnlockBits(bmpData);
		return bitmap;
	}

	public static ImageSource ToImageSource(int[] data, int width, int height)
	{
		var wbm = new WriteableBitmap(width, height, 96.0, 96.0, PixelFormats.Bgra32, null);
		wbm.Lock();
		wbm.WritePixels(new Int32Rect(0, 0, width, height), data, width * 4, 0);
		wbm.Unlock();
		return wbm;
	}
}
