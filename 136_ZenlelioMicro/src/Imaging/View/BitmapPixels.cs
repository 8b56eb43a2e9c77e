using System;
using System.Windows;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging.View
{
	/// <summary>
	/// Class that holds bitmap pixels and provide methods for them.
	/// </summary>
	public sealed class BitmapPixels : IDisposable
	{
		#region ctor

		/// <summary>
		/// Initializes a new instance of the BitmapPixels class.
		/// </summary>
		/// <param name="rect"><see cref="Int32Rect"/> object to initialize the BitmapPixels object with.</param>
		/// <param name="pixelType"><see cref="PixelType"/> to initialize the <b>BitmapPixels</b> object with.</param>
		/// <param name="buffer">Pixels of the <b>ImageAccessor</b> with <b>ISupportsUnsafeAccess</b>.</param>
		/// <param name="ownsBuffer">if <b>true</b> then the <b>buffer</b> will be disposed while disposing this
		/// <b>BitmapPixels</b>.</param>
		public BitmapPixels(Int32Rect rect, PixelType pixelType, ISupportsUnsafeAccess? buffer, bool ownsBuffer)
		{
			PixelType = pixelType;
			Buffer = buffer;
			Rect = rect;
			OwnsBuffer = ownsBuffer;
		}
		#endregion ctor

		/// <summary>
		/// Gets the <see cref="PixelType"/> of the bitmap pixels.
		/// </summary>
		public PixelType PixelType { get; private set; }

		/// <summary>
		/// Gets pixels of the <b>ImageAccessor</b> with <b>ISupportsUnsafeAccess</b>.
		/// </summary>
		public ISupportsUnsafeAccess? Buffer { get; private set; }

		/// <summary>
		/// Gets the <see cref="Int32Rect"/> of the bitmap pixels.
		/// </summary>
		public Int32Rect Rect { get; private set; }

		/// <summary>
		/// Gets if the Buffer can be disposed by the <see cref="BitmapPixels"/> instance when <see cref="Dispose"/> gets called.
		/// </summary>
		public bool OwnsBuffer { get; private set; }

		#region IDisposable Members

		/// <summary>
		/// Disposes the Buffer if OwnsBuffer is set.
		/// </summary>
		public void Dispose()
		{
			// A buffer is disposed only when it is owned; a borrowed buffer is left to its owner.
			// Buffer is cleared either way, so repeated Dispose calls do nothing.
			if (OwnsBuffer && Buffer is IDisposable unmanagedMemory)
			{
				unmanagedMemory.Dispose();
			}
			Buffer = null;
		}
		#endregion IDisposable Members
	}
}
