/*
 * Converts rows of 48-bit BGR, 96-bit float BGR and 32-bit BGRA pixels into other pixel layouts,
 * and fills buffers with a single BGR color. Every converter takes arrays of per-row source and
 * destination pointers, and both arrays are indexed by the same row number. Each destination
 * column j in [xd0, xd1) is mapped to the source column ((px == null) ? j - leftd : px[j - leftd])
 * + lefts. A pixel is written only when that source column falls inside [xs0, xs1). Rows whose
 * source or destination pointer is null are skipped. When a DataMapping is given and is not
 * linear, channel values pass through a lookup table taken from it.
 */
using System;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging;

public partial class PixelConverter
{
	/// <summary>
	/// Keeps the top 8 bits of each 16-bit channel and sets alpha to 255. Destination pixels whose
	/// source column falls outside [xs0, xs1) keep their previous contents.
	/// </summary>
	private static unsafe void Bgr48ToBgra32(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
	{
		if (dataMapping == null || dataMapping.IsLinear)
		{
			for (int i = yd0; i < yd1; i++)
			{
				if (pss[i] == null || pds[i] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr = (Bgr48Pixel*)pss[i];
				Bgra32Pixel* ptr2 = (Bgra32Pixel*)pds[i];
				for (int j = xd0; j < xd1; j++)
				{
					// With px null, the source column is a plain shift: for leftd 0 and lefts 5,
					// destination column 10 reads source column 15. With px set, px supplies a
					// per-column lookup, for example when resampling.
					int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						// Shifting right by 8 keeps the high byte, so 65535 becomes 255, 0x1234
						// becomes 0x12, and any value below 256 becomes 0.
						ptr2[j].Red = (byte)(ptr[num].Red >> 8);
						ptr2[j].Green = (byte)(ptr[num].Green >> 8);
						ptr2[j].Blue = (byte)(ptr[num].Blue >> 8);
						// In the linear path alpha is written as 255, as in the mapped path below.
						ptr2[j].Alpha = byte.MaxValue;
					}
				}
			}
			return;
		}
		// The table is indexed by the raw 16-bit channel and returns a 16-bit value. That value is
		// then shifted down to 8 bits just like the linear path does.
		ushort[] u16ToU16TransformationTable = dataMapping.GetU16ToU16TransformationTable();
		// Pinning lets the table be indexed through a raw pointer inside the loops, with no bounds
		// checks.
		fixed (ushort* map = u16ToU16TransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pss[k] == null || pds[k] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr3 = (Bgr48Pixel*)pss[k];
				Bgra32Pixel* ptr4 = (Bgra32Pixel*)pds[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num2 = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num2 >= xs0 && num2 < xs1)
					{
						ptr4[l].Red = (byte)(map[ptr3[num2].Red] >> 8);
						ptr4[l].Green = (byte)(map[ptr3[num2].Green] >> 8);
						ptr4[l].Blue = (byte)(map[ptr3[num2].Blue] >> 8);
						ptr4[l].Alpha = byte.MaxValue;
					}
				}
			}
		}
	}

	/// <summary>
	/// Copies 16-bit BGR pixels. The linear path without px copies one contiguous block per row;
	/// every other path copies or maps pixel by pixel.
	/// </summary>
	private static unsafe void Bgr48ToBgr48(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
	{
		if (dataMapping == null || dataMapping.IsLinear)
		{
			// The run length and start offsets depend only on columns, not on rows, so they are
			// computed once for all rows. Example: xd0 10, xd1 20, leftd 0, lefts 5, xs0 20, xs1
			// 100. Then numPixels starts at 10, the source start is 15, and the skip is 5, giving
			// source 20 and destination 15. Clamping to xd1 leaves 5 pixels.
			int numPixels = Math.Min(xd1 - xd0, xs1 - xs0);
			int num = xd0 - leftd + lefts;
			int num2 = xd0;
			// Advances both starts past any part of the source run that lies left of xs0, so the
			// copy never reads before the valid source range.
			int num3 = Math.Max(0, xs0 - num);
			num += num3;
			num2 += num3;
			// These two clamps keep the block inside both the destination end xd1 and the source
			// end xs1.
			if (num2 + numPixels > xd1)
			{
				numPixels = xd1 - num2;
			}
			if (num + numPixels > xs1)
			{
				numPixels = xs1 - num;
			}
			for (int i = yd0; i < yd1; i++)
			{
				if (pds[i] == null || pss[i] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr = (Bgr48Pixel*)pss[i];
				Bgr48Pixel* ptr2 = (Bgr48Pixel*)pds[i];
				if (px == null)
				{
					// Each Bgr48 pixel is 6 bytes, so the byte count is numPixels * 6.
					CopyPrimitives.Copy((byte*)(ptr + num), (byte*)(ptr2 + num2), numPixels * 6);
					continue;
				}
				// When px is set, the block computed above is not used. Each column is looked up
				// separately instead.
				for (int j = xd0; j < xd1; j++)
				{
					int num4 = px[j - leftd] + lefts;
					if (num4 >= xs0 && num4 < xs1)
					{
						ptr2[j] = ptr[num4];
					}
				}
			}
			return;
		}
		// In the mapped path, each of the three 16-bit channels is replaced by its table entry at
		// full 16-bit precision.
		ushort[] u16ToU16TransformationTable = dataMapping.GetU16ToU16TransformationTable();
		fixed (ushort* map = u16ToU16TransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pds[k] == null || pss[k] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr3 = (Bgr48Pixel*)pss[k];
				Bgr48Pixel* ptr4 = (Bgr48Pixel*)pds[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num5 = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num5 >= xs0 && num5 < xs1)
					{
						ptr4[l].Red = map[ptr3[num5].Red];
						ptr4[l].Green = map[ptr3[num5].Green];
						ptr4[l].Blue = map[ptr3[num5].Blue];
					}
				}
			}
		}
	}

	/// <summary>
	/// Produces one float per pixel, the unweighted mean of the three 16-bit channels, with no
	/// scaling to a 0–1 range.
	/// </summary>
	private static unsafe void Bgr48ToGray32Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
	{
		if (dataMapping == null || dataMapping.IsLinear)
		{
			for (int i = yd0; i < yd1; i++)
			{
				if (pds[i] == null || pss[i] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr = (Bgr48Pixel*)pss[i];
				float* ptr2 = (float*)pds[i];
				for (int j = xd0; j < xd1; j++)
				{
					int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						// The sum is taken in int, so it cannot overflow: at most 3 * 65535 =
						// 196605. Example: R 300, G 600, B 900 gives 1800 * 0.33333334, about 600.
						ptr2[j] = (float)(ptr[num].Red + ptr[num].Green + ptr[num].Blue) * 0.33333334f;
					}
				}
			}
			return;
		}
		ushort[] u16ToU16TransformationTable = dataMapping.GetU16ToU16TransformationTable();
		fixed (ushort* map = u16ToU16TransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pds[k] == null || pss[k] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr3 = (Bgr48Pixel*)pss[k];
				float* ptr4 = (float*)pds[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num2 = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num2 >= xs0 && num2 < xs1)
					{
						// Here the pixel's own ToUInt16 result indexes the table. The 16-bit table
						// value is stored as a float without rescaling.
						ptr4[l] = map[ptr3[num2].ToUInt16()];
					}
				}
			}
		}
	}

	/// <summary>
	/// Each 16-bit channel is stored as a float with the same numeric value, so 65535 becomes
	/// 65535.0f rather than 1.0.
	/// </summary>
	private static unsafe void Bgr48ToBgr96Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
	{
		if (dataMapping == null || dataMapping.IsLinear)
		{
			for (int i = yd0; i < yd1; i++)
			{
				if (pds[i] == null || pss[i] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr = (Bgr48Pixel*)pss[i];
				Bgr96FloatPixel* ptr2 = (Bgr96FloatPixel*)pds[i];
				for (int j = xd0; j < xd1; j++)
				{
					int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						ptr2[j].Blue = ptr[num].Blue;
						ptr2[j].Green = ptr[num].Green;
						ptr2[j].Red = ptr[num].Red;
					}
				}
			}
			return;
		}
		ushort[] u16ToU16TransformationTable = dataMapping.GetU16ToU16TransformationTable();
		fixed (ushort* map = u16ToU16TransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pds[k] == null || pss[k] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr3 = (Bgr48Pixel*)pss[k];
				Bgr96FloatPixel* ptr4 = (Bgr96FloatPixel*)pds[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num2 = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num2 >= xs0 && num2 < xs1)
					{
						ptr4[l].Blue = map[ptr3[num2].Blue];
						ptr4[l].Green = map[ptr3[num2].Green];
						ptr4[l].Red = map[ptr3[num2].Red];
					}
				}
			}
		}
	}

	/// <summary>
	/// The real part gets the same channel mean as the Gray32Float converter, and the imaginary
	/// part is set to zero.
	/// </summary>
	private static unsafe void Bgr48ToGray64ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
	{
		if (dataMapping == null || dataMapping.IsLinear)
		{
			for (int i = yd0; i < yd1; i++)
			{
				if (pds[i] == null || pss[i] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr = (Bgr48Pixel*)pss[i];
				Gray64ComplexFloatPixel* ptr2 = (Gray64ComplexFloatPixel*)pds[i];
				for (int j = xd0; j < xd1; j++)
				{
					int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						ptr2[j].Real = (float)(ptr[num].Red + ptr[num].Green + ptr[num].Blue) * 0.33333334f;
						ptr2[j].Imaginary = 0f;
					}
				}
			}
			return;
		}
		ushort[] u16ToU16TransformationTable = dataMapping.GetU16ToU16TransformationTable();
		fixed (ushort* map = u16ToU16TransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pds[k] == null || pss[k] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr3 = (Bgr48Pixel*)pss[k];
				Gray64ComplexFloatPixel* ptr4 = (Gray64ComplexFloatPixel*)pds[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num2 = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num2 >= xs0 && num2 < xs1)
					{
						// The mapped path mirrors the mapped Gray32Float conversion: table lookup
						// of ToUInt16, stored as the real part.
						ptr4[l].Real = map[ptr3[num2].ToUInt16()];
						ptr4[l].Imaginary = 0f;
					}
				}
			}
		}
	}

	/// <summary>
	/// Each channel becomes the real part of its complex component. All three imaginary parts are
	/// written as zero so no stale data remains.
	/// </summary>
	private static unsafe void Bgr48ToBgr192ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
	{
		if (dataMapping == null || dataMapping.IsLinear)
		{
			for (int i = yd0; i < yd1; i++)
			{
				if (pds[i] == null || pss[i] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr = (Bgr48Pixel*)pss[i];
				Bgr192ComplexFloatPixel* ptr2 = (Bgr192ComplexFloatPixel*)pds[i];
				for (int j = xd0; j < xd1; j++)
				{
					int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						ptr2[j].RealBlue = ptr[num].Blue;
						ptr2[j].RealGreen = ptr[num].Green;
						ptr2[j].RealRed = ptr[num].Red;
						ptr2[j].ImaginaryRed = (ptr2[j].ImaginaryGreen = (ptr2[j].ImaginaryBlue = 0f));
					}
				}
			}
			return;
		}
		ushort[] u16ToU16TransformationTable = dataMapping.GetU16ToU16TransformationTable();
		fixed (ushort* map = u16ToU16TransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pds[k] == null || pss[k] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr3 = (Bgr48Pixel*)pss[k];
				Bgr192ComplexFloatPixel* ptr4 = (Bgr192ComplexFloatPixel*)pds[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num2 = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num2 >= xs0 && num2 < xs1)
					{
						ptr4[l].RealBlue = map[ptr3[num2].Blue];
						ptr4[l].RealGreen = map[ptr3[num2].Green];
						ptr4[l].RealRed = map[ptr3[num2].Red];
						ptr4[l].ImaginaryRed = (ptr4[l].ImaginaryGreen = (ptr4[l].ImaginaryBlue = 0f));
					}
				}
			}
		}
	}

	/// <summary>
	/// The byte size is divided by the 12-byte pixel size, so size 100 fills 8 pixels and leaves
	/// the last 4 bytes untouched. The constructor takes the channels in b, g, r order.
	/// </summary>
	private static unsafe void FillBgr96Float(nint buffer, int size, float r, float g, float b)
	{
		Bgr96FloatPixel* ptr = (Bgr96FloatPixel*)buffer;
		Bgr96FloatPixel bgr96FloatPixel = new Bgr96FloatPixel(b, g, r);
		int num = size / 12;
		for (int i = 0; i < num; i++)
		{
			ptr[i] = bgr96FloatPixel;
		}
	}

	/// <summary>
	/// Reduces each float BGR pixel to one byte with the pixel's ToByte. In the mapped path that
	/// byte indexes a 256-entry byte table.
	/// </summary>
	private static unsafe void Bgr96FloatToGray8(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
	{
		if (dataMapping == null || dataMapping.IsLinear)
		{
			for (int i = yd0; i < yd1; i++)
			{
				if (pss[i] == null || pds[i] == null)
				{
					continue;
				}
				Bgr96FloatPixel* ptr = (Bgr96FloatPixel*)pss[i];
				byte* ptr2 = pds[i];
				for (int j = xd0; j < xd1; j++)
				{
					int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						ptr2[j] = ptr[num].ToByte();
					}
				}
			}
			return;
		}
		byte[] byteToByteTransformationTable = dataMapping.GetByteToByteTransformationTable();
		fixed (byte* map = byteToByteTransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pss[k] == null || pds[k] == null)
				{
					continue;
				}
				Bgr96FloatPixel* ptr3 = (Bgr96FloatPixel*)pss[k];
				byte* ptr4 = pds[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num2 = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num2 >= xs0 && num2 < xs1)
					{
						ptr4[l] = map[ptr3[num2].ToByte()];
					}
				}
			}
		}
	}

	/// <summary>
	/// Unlike its siblings, this converter checks only for a null mapping. A linear DataMapping
	/// therefore still goes through the scaled, table-driven path below.
	/// </summary>
	private static unsafe void Bgr96FloatToBgr24(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
	{
		if (dataMapping == null)
		{
			for (int i = yd0; i < yd1; i++)
			{
				if (pss[i] == null || pds[i] == null)
				{
					continue;
				}
				Bgr96FloatPixel* ptr = (Bgr96FloatPixel*)pss[i];
				Bgr24Pixel* ptr2 = (Bgr24Pixel*)pds[i];
				for (int j = xd0; j < xd1; j++)
				{
					int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						ptr2[j] = ptr[num].ToBgr24Pixel();
					}
				}
			}
			return;
		}
		byte[] floatToByteTransformationTable = dataMapping.GetFloatToByteTransformationTable();
		// The mapping supplies an offset and a factor. Each float channel becomes (value + ofs) *
		// factor, passes through Clipper.ClipByte, and the result indexes the byte table. Example:
		// ofs -10, factor 2 and Blue 50 give 80 before clipping.
		dataMapping.GetFloatScaledOffsetAndFactor(out var ofs, out var factor);
		fixed (byte* map = floatToByteTransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pss[k] == null || pds[k] == null)
				{
					continue;
				}
				// In this path the destination pointer is taken first, but the same null check on
				// both rows has already run.
				Bgr24Pixel* ptr3 = (Bgr24Pixel*)pds[k];
				Bgr96FloatPixel* ptr4 = (Bgr96FloatPixel*)pss[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num2 = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num2 >= xs0 && num2 < xs1)
					{
						byte b = Clipper.ClipByte((ptr4[num2].Blue + ofs) * factor);
						ptr3[l].Blue = map[b];
						b = Clipper.ClipByte((ptr4[num2].Green + ofs) * factor);
						ptr3[l].Green = map[b];
						b = Clipper.ClipByte((ptr4[num2].Red + ofs) * factor);
						ptr3[l].Red = map[b];
					}
				}
			}
		}
	}

	/// <summary>
	/// Reduces each float pixel to a 16-bit value with its ToUInt16. In the mapped path that value
	/// indexes a 16-bit table.
	/// </summary>
	private static unsafe void Bgr96FloatToGray16(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
	{
		if (dataMapping == null || dataMapping.IsLinear)
		{
			for (int i = yd0; i < yd1; i++)
			{
				if (pds[i] == null || pss[i] == null)
				{
					continue;
				}
				Bgr96FloatPixel* ptr = (Bgr96FloatPixel*)pss[i];
				ushort* ptr2 = (ushort*)pds[i];
				for (int j = xd0; j < xd1; j++)
				{
					int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						ptr2[j] = ptr[num].ToUInt16();
					}
				}
			}
			return;
		}
		ushort[] u16ToU16TransformationTable = dataMapping.GetU16ToU16TransformationTable();
		fixed (ushort* map = u16ToU16TransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pds[k] == null || pss[k] == null)
				{
					continue;
				}
				Bgr96FloatPixel* ptr3 = (Bgr96FloatPixel*)pss[k];
				ushort* ptr4 = (ushort*)pds[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num2 = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num2 >= xs0 && num2 < xs1)
					{
						ptr4[l] = map[ptr3[num2].ToUInt16()];
					}
				}
			}
		}
	}

	/// <summary>
	/// Converts with the pixel's ToBgra32Pixel. The mapped path then replaces the three color bytes
	/// through the byte table.
	/// </summary>
	private static unsafe void Bgr96FloatToBgra32(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
	{
		if (dataMapping == null || dataMapping.IsLinear)
		{
			for (int i = yd0; i < yd1; i++)
			{
				if (pss[i] == null || pds[i] == null)
				{
					continue;
				}
				Bgr96FloatPixel* ptr = (Bgr96FloatPixel*)pss[i];
				Bgra32Pixel* ptr2 = (Bgra32Pixel*)pds[i];
				for (int j = xd0; j < xd1; j++)
				{
					int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						ptr2[j] = ptr[num].ToBgra32Pixel();
					}
				}
			}
			return;
		}
		byte[] byteToByteTransformationTable = dataMapping.GetByteToByteTransformationTable();
		fixed (byte* map = byteToByteTransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pss[k] == null || pds[k] == null)
				{
					continue;
				}
				Bgr96FloatPixel* ptr3 = (Bgr96FloatPixel*)pss[k];
				Bgra32Pixel* ptr4 = (Bgra32Pixel*)pds[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						// Only Blue, Green and Red are written here, so the destination alpha
						// keeps whatever the buffer already held.
						Bgra32Pixel bgra32Pixel = ptr3[num].ToBgra32Pixel();
						ptr4[l].Blue = map[bgra32Pixel.Blue];
						ptr4[l].Green = map[bgra32Pixel.Green];
						ptr4[l].Red = map[bgra32Pixel.Red];
					}
				}
			}
		}
	}

	/// <summary>
	/// Follows the same pattern as the Bgra32 converter but at 16 bits. The mapped path looks up
	/// each channel of ToBgr48Pixel in the 16-bit table; no alpha is involved.
	/// </summary>
	private static unsafe void Bgr96FloatToBgr48(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
	{
		if (dataMapping == null || dataMapping.IsLinear)
		{
			for (int i = yd0; i < yd1; i++)
			{
				if (pds[i] == null || pss[i] == null)
				{
					continue;
				}
				Bgr96FloatPixel* ptr = (Bgr96FloatPixel*)pss[i];
				Bgr48Pixel* ptr2 = (Bgr48Pixel*)pds[i];
				for (int j = xd0; j < xd1; j++)
				{
					int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						ptr2[j] = ptr[num].ToBgr48Pixel();
					}
				}
			}
			return;
		}
		ushort[] u16ToU16TransformationTable = dataMapping.GetU16ToU16TransformationTable();
		fixed (ushort* map = u16ToU16TransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pds[k] == null || pss[k] == null)
				{
					continue;
				}
				Bgr96FloatPixel* ptr3 = (Bgr96FloatPixel*)pss[k];
				Bgr48Pixel* ptr4 = (Bgr48Pixel*)pds[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						Bgr48Pixel bgr48Pixel = ptr3[num].ToBgr48Pixel();
						ptr4[l].Blue = map[bgr48Pixel.Blue];
						ptr4[l].Green = map[bgr48Pixel.Green];
						ptr4[l].Red = map[bgr48Pixel.Red];
					}
				}
			}
		}
	}

	/// <summary>
	/// A mapping whose PixelComponent is int.MaxValue selects a planar output. In that case pds[0]
	/// is read as an array of three plane base pointers instead of a row pointer.
	/// </summary>
	private static unsafe void Bgr96FloatToGray32Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, int destinationStride)
	{
		if (dataMapping != null && dataMapping.PixelComponent == int.MaxValue)
		{
			if (px == null)
			{
				float** ptr = (float**)pds[0];
				// destinationStride arrives in bytes and is turned into floats, so 4096 bytes
				// becomes 1024 floats. Row 3 then starts 3072 floats into each plane.
				destinationStride /= 4;
				int num = leftd - lefts;
				for (int i = yd0; i < yd1; i++)
				{
					Bgr96FloatPixel* ptr2 = (Bgr96FloatPixel*)pss[i];
					if (ptr2 == null)
					{
						continue;
					}
					int num2 = i * destinationStride;
					// The three plane pointers are read from consecutive slots at pds[0]. Blue
					// goes to the first plane, Green to the second and Red to the third.
					float* ptr3 = (float*)(*(int**)ptr) + num2;
					float* ptr4 = (float*)(*(int**)(ptr + 1)) + num2;
					float* ptr5 = (float*)(*(int**)(ptr + 2)) + num2;
					for (int j = xd0; j < xd1; j++)
					{
						// num equals leftd - lefts, so this is the same j - leftd + lefts source
						// column used elsewhere.
						int num3 = j - num;
						if (num3 >= xs0 && num3 < xs1)
						{
							ptr5[j] = ptr2[num3].Red;
							ptr4[j] = ptr2[num3].Green;
							ptr3[j] = ptr2[num3].Blue;
						}
					}
				}
				return;
			}
			// When px is set, the planar output is zero-filled over the same column range, and px
			// is not consulted. Source rows are not checked for null here because they are never
			// read.
			float** ptr6 = (float**)pds[0];
			destinationStride /= 4;
			int num4 = leftd - lefts;
			for (int k = yd0; k < yd1; k++)
			{
				int num5 = k * destinationStride;
				float* ptr7 = (float*)(*(int**)ptr6) + num5;
				float* ptr8 = (float*)(*(int**)(ptr6 + 1)) + num5;
				float* ptr9 = (float*)(*(int**)(ptr6 + 2)) + num5;
				for (int l = xd0; l < xd1; l++)
				{
					int num6 = l - num4;
					if (num6 >= xs0 && num6 < xs1)
					{
						ptr9[l] = 0f;
						ptr8[l] = 0f;
						ptr7[l] = 0f;
					}
				}
			}
			return;
		}
		// Without planar mode, the mapping is ignored. Each pixel goes through ToGray32FloatPixel,
		// whatever DataMapping holds.
		for (int m = yd0; m < yd1; m++)
		{
			if (pds[m] == null || pss[m] == null)
			{
				continue;
			}
			Bgr96FloatPixel* ptr10 = (Bgr96FloatPixel*)pss[m];
			float* ptr11 = (float*)pds[m];
			for (int n = xd0; n < xd1; n++)
			{
				int num7 = ((px == null) ? (n - leftd) : px[n - leftd]) + lefts;
				if (num7 >= xs0 && num7 < xs1)
				{
					ptr11[n] = ptr10[num7].ToGray32FloatPixel().Value;
				}
			}
		}
	}

	/// <summary>
	/// Works like the linear Bgr48ToBgr48 path, but with 12-byte float pixels. One contiguous block
	/// per row is copied when px is null, and per-column copies are made otherwise.
	/// </summary>
	private static unsafe void Bgr96FloatToBgr96Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px)
	{
		// The same clamping as in Bgr48ToBgr48 keeps the block inside [xd0, xd1) and [xs0, xs1)
		// before any row is touched.
		int num = Math.Min(xd1 - xd0, xs1 - xs0);
		int num2 = xd0 - leftd + lefts;
		int num3 = xd0;
		int num4 = Math.Max(0, xs0 - num2);
		num2 += num4;
		num3 += num4;
		if (num3 + num > xd1)
		{
			num = xd1 - num3;
		}
		if (num2 + num > xs1)
		{
			num = xs1 - num2;
		}
		for (int i = yd0; i < yd1; i++)
		{
			if (pds[i] == null || pss[i] == null)
			{
				continue;
			}
			Bgr96FloatPixel* ptr = (Bgr96FloatPixel*)pss[i];
			Bgr96FloatPixel* ptr2 = (Bgr96FloatPixel*)pds[i];
			if (px == null)
			{
				CopyPrimitives.Copy((byte*)(ptr + num2), (byte*)(ptr2 + num3), num * 12);
				continue;
			}
			for (int j = xd0; j < xd1; j++)
			{
				int num5 = px[j - leftd] + lefts;
				if (num5 >= xs0 && num5 < xs1)
				{
					ptr2[j] = ptr[num5];
				}
			}
		}
	}

	/// <summary>
	/// Takes no mapping. Each pixel is converted with its own ToComplexPixel.
	/// </summary>
	private static unsafe void Bgr96FloatToGray64ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px)
	{
		for (int i = yd0; i < yd1; i++)
		{
			if (pds[i] == null || pss[i] == null)
			{
				continue;
			}
			Bgr96FloatPixel* ptr = (Bgr96FloatPixel*)pss[i];
			Gray64ComplexFloatPixel* ptr2 = (Gray64ComplexFloatPixel*)pds[i];
			for (int j = xd0; j < xd1; j++)
			{
				int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
				if (num >= xs0 && num < xs1)
				{
					ptr2[j] = ptr[num].ToComplexPixel();
				}
			}
		}
	}

	/// <summary>
	/// Copies the float channels into the real parts and zeroes the imaginary parts. No mapping is
	/// applied.
	/// </summary>
	private static unsafe void Bgr96FloatToBgr192ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px)
	{
		for (int i = yd0; i < yd1; i++)
		{
			if (pds[i] == null || pss[i] == null)
			{
				continue;
			}
			Bgr96FloatPixel* ptr = (Bgr96FloatPixel*)pss[i];
			Bgr192ComplexFloatPixel* ptr2 = (Bgr192ComplexFloatPixel*)pds[i];
			for (int j = xd0; j < xd1; j++)
			{
				int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
				if (num >= xs0 && num < xs1)
				{
					ptr2[j].RealBlue = ptr[num].Blue;
					ptr2[j].RealGreen = ptr[num].Green;
					ptr2[j].RealRed = ptr[num].Red;
					ptr2[j].ImaginaryBlue = (ptr2[j].ImaginaryGreen = (ptr2[j].ImaginaryRed = 0f));
				}
			}
		}
	}

	/// <summary>
	/// Casting each float to byte drops the fraction, so 12.9 becomes 12. Black takes a shortcut
	/// through FillByte, which zeroes every byte of the buffer, alpha included.
	/// </summary>
	private static unsafe void FillBgra32(nint buffer, int size, float r, float g, float b)
	{
		byte b2 = (byte)b;
		byte b3 = (byte)g;
		byte b4 = (byte)r;
		if (b2 == 0 && b3 == 0 && b4 == 0)
		{
			FillByte(buffer, size, 0);
			return;
		}
		// Other colors are written pixel by pixel, size / 4 of them, using the three-argument
		// Bgra32Pixel constructor.
		Bgra32Pixel bgra32Pixel = new Bgra32Pixel(b2, b3, b4);
		Bgra32Pixel* ptr = (Bgra32Pixel*)buffer;
		int num = size / 4;
		for (int i = 0; i < num; i++)
		{
			ptr[i] = bgra32Pixel;
		}
	}

	/// <summary>
	/// Has the same planar mode as Bgr96FloatToGray32Float, but with byte planes. destinationStride
	/// is used directly as a byte offset and is not divided.
	/// </summary>
	private static unsafe void Bgra32ToGray8(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, int destinationStride)
	{
		if (dataMapping != null && dataMapping.PixelComponent == int.MaxValue)
		{
			if (px == null)
			{
				byte** ptr = (byte**)pds[0];
				for (int i = yd0; i < yd1; i++)
				{
					Bgra32Pixel* ptr2 = (Bgra32Pixel*)pss[i];
					if (ptr2 == null)
					{
						continue;
					}
					int num = i * destinationStride;
					// The plane order matches the float variant: the first plane receives Blue,
					// the second Green and the third Red.
					byte* ptr3 = (byte*)(*(int**)ptr) + num;
					byte* ptr4 = (byte*)(*(int**)(ptr + 1)) + num;
					byte* ptr5 = (byte*)(*(int**)(ptr + 2)) + num;
					for (int j = xd0; j < xd1; j++)
					{
						int num2 = j - leftd + lefts;
						if (num2 >= xs0 && num2 < xs1)
						{
							ptr5[j] = ptr2[num2].Red;
							ptr4[j] = ptr2[num2].Green;
							ptr3[j] = ptr2[num2].Blue;
						}
					}
				}
				return;
			}
			// With px set, the planar output is zeroed over the valid column range instead of
			// copied, and px itself is not read.
			byte** ptr6 = (byte**)pds[0];
			for (int k = yd0; k < yd1; k++)
			{
				int num3 = k * destinationStride;
				byte* ptr7 = (byte*)(*(int**)ptr6) + num3;
				byte* ptr8 = (byte*)(*(int**)(ptr6 + 1)) + num3;
				byte* ptr9 = (byte*)(*(int**)(ptr6 + 2)) + num3;
				for (int l = xd0; l < xd1; l++)
				{
					int num4 = l - leftd + lefts;
					if (num4 >= xs0 && num4 < xs1)
					{
						ptr9[l] = 0;
						ptr8[l] = 0;
						ptr7[l] = 0;
					}
				}
			}
		}
		else
		{
			// Outside planar mode, each BGRA pixel is reduced with its ToByte. The result is
			// optionally replaced through the byte table when the mapping is not linear.
			if (dataMapping == null || dataMapping.IsLinear)
			{
				for (int m = yd0; m < yd1; m++)
				{
					if (pss[m] == null || pds[m] == null)
					{
						continue;
					}
					Bgra32Pixel* ptr10 = (Bgra32Pixel*)pss[m];
					byte* ptr11 = pds[m];
					for (int n = xd0; n < xd1; n++)
					{
						int num5 = ((px == null) ? (n - leftd) : px[n - leftd]) + lefts;
						if (num5 >= xs0 && num5 < xs1)
						{
							ptr11[n] = ptr10[num5].ToByte();
						}
					}
				}
				return;
			}
			byte[] byteToByteTransformationTable = dataMapping.GetByteToByteTransformationTable();
			fixed (byte* map = byteToByteTransformationTable)
			{
				for (int num6 = yd0; num6 < yd1; num6++)
				{
					if (pss[num6] == null || pds[num6] == null)
					{
						continue;
					}
					Bgra32Pixel* ptr12 = (Bgra32Pixel*)pss[num6];
					byte* ptr13 = pds[num6];
					for (int num7 = xd0; num7 < xd1; num7++)
					{
						int num8 = ((px == null) ? (num7 - leftd) : px[num7 - leftd]) + lefts;
						if (num8 >= xs0 && num8 < xs1)
						{
							ptr13[num7] = map[ptr12[num8].ToByte()];
						}
					}
				}
				return;
			}
		}
	}
}
