using System;
using System.Linq;

namespace Zenlelio.Micro.Imaging
{
	/// <summary>
	/// Packed one-bit-per-pixel mask stored row by row in a single byte array. Each row starts at y
	/// * stride.
	/// </summary>
	internal class BitonalMaskImp : BitonalMask
	{
		#region Fields
		private int width;
		private int height;
		private int stride;
		/// <summary>
		/// Buffer of at least height * stride bytes. It is handed out directly by
		/// GetAsBitmapRepresentation and ModifyAsBitmapRepresentation, so callers write into this
		/// same array.
		/// </summary>
		private byte[] data;
		#endregion

		#region BitonalMask overrides
		/// <summary>
		/// Width of the mask.
		/// </summary> 
		public override int Width
		{
			// Width is in pixels. The row length in bytes is stride, which can be larger than
			// Width / 8.
			get { return width; }
		}

		/// <summary>
		/// Height of the mask.
		/// </summary>
		public override int Height
		{
			get { return height;}
		}
		/// <summary>
		/// Gets the mask as a 8 bits-per-pixel packed bitmap representation.
		/// </summary>
		/// <param name="mask">Returns an 8 bits per pixel packed bitmap buffer (uppermost and leftmost bit corresponds
		/// to the uppermost and leftmost pixel). Stride is at lest <c>(<see cref="Width"/> + 7) / 8</c>. Bits from position
		/// <see cref="Width"/>..(8 - 1) are undefined and may contain arbitrary values.</param>
		/// <param name="strideMask">Returns the stride of the buffer in bytes.</param>
		/// <remarks>The returned buffer is a "live" representation - any changes to it will modify mask. Use
		/// <see cref="ModifyAsBitmapRepresentation"/> for read-write access.</remarks>
		public override void GetAsBitmapRepresentation(out byte[] mask, out int strideMask)
		{
			mask = data;
			strideMask = stride;
		}
		
		/// <summary>
		/// Use this method to obtain a bitmap view of the mask. 
		/// </summary>
		/// <param name="action">An action to execute with mask access. The first argument is mask buffer,
		/// the second argument is mask stride. It must be an 8 bits-per-pixel packed bitmap buffer (uppermost and leftmost bit corresponds
		/// to the uppermost and leftmost pixel). Stride is at lest <c>(<see cref="BitonalMask.Width"/> + 7) / 8</c>. Bits from position
		/// <see cref="BitonalMask.Width"/>..(8 - 1) are undefined and may contain arbitrary values.</param>
		public override void ModifyAsBitmapRepresentation(Action<byte[], int> action)
		{
			action(data, stride);
		}

		/// <summary>
		/// Gets the pixel value.
		/// </summary>
		/// <param name="x">Horizontal position of the pixel.</param>
		/// <param name="y">Vertical position of the pixel.</param>
		/// <returns>Pixel value</returns>
		/// <remarks>Returns <c>true</c> if the pixel at the position (<paramref name="x"/>, <paramref name="y"/>) is masked -
		/// i.e. its value is 1. Otherwise returns <c>false</c>. If the coordinates are out of bounds an exception
		/// is thrown.</remarks>
		public override bool GetPixel(int x, int y)
		{
			if ((x < 0) || (x >= width) || (y < 0) || (y >= height))
				throw new ArgumentException("Argument x or y is out of range.");

			// For example, with stride 3, pixel (10, 2) is in byte 2*3 + 1 = 7.
			int byteOffset = y * stride + x / 8;
			byte b = data[byteOffset];
			// The most significant bit is the leftmost pixel. For example, x = 10 reads byte 1
			// with mask 1 << 5 = 0x20.
			byte mask = (byte)(1 << (7 - (x % 8)));
			return ((b & mask) != 0);
		}
        public override BitonalMask Clone()
        {
            // The buffer is copied, so the clone does not share pixel data. The stride is kept as
            // is, so the clone keeps any row padding.
            return new BitonalMaskImp(width, height, stride, (byte[])data.Clone());
        }
		#endregion

		#region BitonalMaskImp interface
		public BitonalMaskImp(int width, int height)
		{
			this.width = width;
			this.height = height;
			// Rounds up to whole bytes. For example, width 10 gives stride 2, and the 6 spare bits
			// in each row are unused.
			stride = (width + 7) / 8;
			// The new array is zeroed, so the mask starts with no pixels masked out.
			data = new byte[stride * height];
		}

		public BitonalMaskImp(int width, int height, int stride, byte[] data)
		{
			// Only the length is checked. The caller must ensure stride is at least (width + 7) /
			// 8, and the buffer is kept without copying.
			if(data.Length < height * stride)
				throw new ArgumentException("Buffer is too small.");

			this.width = width;
			this.height = height;
			this.stride = stride;
			this.data = data;
		}
		#endregion
	}
}
