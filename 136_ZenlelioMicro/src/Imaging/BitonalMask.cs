using System;
using System.Linq;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Imaging
{
	/// <summary>
	/// Represents bitonal image mask (where bit value 1 masks out the pixel).
	/// </summary>
	public abstract class BitonalMask
	{
		/// <summary>
		/// Width of the mask.
		/// </summary>
		public abstract int Width { get; }

		/// <summary>
		/// Height of the mask.
		/// </summary>
		public abstract int Height { get; }

		/// <summary>
		/// Gets the mask as a 8 bits-per-pixel packed bitmap representation.
		/// </summary>
		/// <param name="mask">Returns an 8 bits per pixel packed bitmap buffer (uppermost and leftmost bit corresponds
		/// to the uppermost and leftmost pixel). Stride is at lest <c>(<see cref="Width"/> + 7) / 8</c>. Bits from position
		/// <see cref="Width"/>..(8 - 1) are undefined and may contain arbitrary values.</param>
		/// <param name="strideMask">Returns the stride of the buffer in bytes.</param>
		/// <remarks>The returned buffer is a "live" representation - any changes to it will modify mask. Use
		/// <see cref="ModifyAsBitmapRepresentation"/> for read-write access.</remarks>
		public abstract void GetAsBitmapRepresentation(out byte[] mask, out int strideMask);

		/// <summary>
		/// Use this method to obtain a bitmap view of the mask. 
		/// </summary>
		/// <param name="action">An action to execute with mask access. The first argument is mask buffer,
		/// the second argument is mask stride. It must be an 8 bits-per-pixel packed bitmap buffer (uppermost and leftmost bit corresponds
		/// to the uppermost and leftmost pixel). Stride is at lest <c>(<see cref="Width"/> + 7) / 8</c>. Bits from position
		/// <see cref="Width"/>..(8 - 1) are undefined and may contain arbitrary values.</param>
		public abstract void ModifyAsBitmapRepresentation(Action<byte[], int> action);

		/// <summary>
		/// Gets the pixel value.
		/// </summary>
		/// <param name="x">Horizontal position of the pixel.</param>
		/// <param name="y">Vertical position of the pixel.</param>
		/// <returns>Pixel value</returns>
		/// <remarks>Returns <c>true</c> if the pixel at the position (<paramref name="x"/>, <paramref name="y"/>) is masked -
		/// i.e. its value is 1. Otherwise returns <c>false</c>. If the coordinates are out of bounds an exception
		/// is thrown.</remarks>
		public abstract bool GetPixel(int x, int y);

        /// <summary>
        /// Implementations return an independent mask, so changes to the copy's buffer do not
        /// affect the source.
        /// </summary>
        public abstract BitonalMask Clone();
	}
}
