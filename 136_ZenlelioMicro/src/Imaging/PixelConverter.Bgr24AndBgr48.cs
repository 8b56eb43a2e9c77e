using System.Threading;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// The conversion kernels from Bgr24 and Bgr48 sources and the Bgr48 fill: one row of pointers
/// per destination line, the same layout as the other kernels of the converter.
/// </summary>
public partial class PixelConverter
{
	private static unsafe void Bgr24ToGray8(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, int destinationStride, CancellationToken cancel)
	{
		// Same planar layout as the float version, but the stride is used unchanged because each
		// plane element is one byte.
		if (dataMapping != null && dataMapping.PixelComponent == int.MaxValue)
		{
			if (px == null)
			{
				byte** ptr = (byte**)pds[0];
				for (int i = yd0; i < yd1; i++)
				{
				    if (cancel.IsCancellationRequested)
				    {
				        return;
				    }
					Bgr24Pixel* ptr2 = (Bgr24Pixel*)pss[i];
					if (ptr2 == null)
					{
						continue;
					}
					int num = i * destinationStride;
					// Plane bases are read through int* and then used as byte pointers, as in the
					// float planar path.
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
			// With a column map, the three byte planes are cleared over the clipped range and the
			// source is not read.
			byte** ptr6 = (byte**)pds[0];
			for (int k = yd0; k < yd1; k++)
			{
			    if (cancel.IsCancellationRequested)
			    {
			        return;
			    }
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
			if (dataMapping == null || dataMapping.IsLinear)
			{
				for (int m = yd0; m < yd1; m++)
				{
				    if (cancel.IsCancellationRequested)
				    {
				        return;
				    }
					if (pss[m] == null || pds[m] == null)
					{
						continue;
					}
					Bgr24Pixel* ptr10 = (Bgr24Pixel*)pss[m];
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
				    if (cancel.IsCancellationRequested)
				    {
				        return;
				    }
					if (pss[num6] == null || pds[num6] == null)
					{
						continue;
					}
					Bgr24Pixel* ptr12 = (Bgr24Pixel*)pss[num6];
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

        private unsafe static void Bgr24ToBgr24(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    // A null entry in either row array marks a row that is not to be written, so
                    // both pointers are checked before either one is dereferenced.
                    if (pss[yd] != default(byte*) && pds[yd] != default(byte*))
                    {
                        Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                        Bgr24Pixel* lineDestination = (Bgr24Pixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            // Maps a destination column to a source column. Without px the offset
                            // is copied directly: with leftd 10, lefts 100 and xd 12, xs is 102.
                            // With px, px[xd - leftd] gives the scaled offset instead. So px must
                            // hold at least xd1 - leftd entries.
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            // Source columns outside [xs0, xs1) are skipped, not clamped, so those
                            // destination pixels keep their previous contents.
                            if (xs >= xs0 && xs < xs1)
                            {
                                lineDestination[xd].Red = lineSource[xs].Red;
                                lineDestination[xd].Green = lineSource[xs].Green;
                                lineDestination[xd].Blue = lineSource[xs].Blue;
                            }
                        }
                    }
                }
            }
            else
            {
                // The table is indexed by 8-bit channel values, so it needs at least 256 entries.
                // The same table is applied to red, green and blue.
                var table = dataMapping.GetByteToByteTransformationTable();

                // The table is pinned for the whole conversion so that its raw pointer stays valid
                // inside the row loops.
                fixed (byte* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            return;
                        }
                        if (pss[yd] != default(byte*) && pds[yd] != default(byte*))
                        {
                            Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                            Bgr24Pixel* lineDestination = (Bgr24Pixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd].Red  = ta[lineSource[xs].Red];
                                    lineDestination[xd].Green = ta[lineSource[xs].Green];
                                    lineDestination[xd].Blue = ta[lineSource[xs].Blue];
                                }
                            }
                        }
                    }
                }
            }
        }

        private unsafe static void Bgr24ToGray16(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                    {
                        Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                        ushort* lineDestination = (ushort*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                lineDestination[xd] = lineSource[xs].ToUInt16();
                            }
                        }
                    }
                }
            }
            else
            {
                // Here the table maps 16-bit values to 16-bit values, and it is indexed by the
                // converted gray value, not by the individual channels.
                var table = dataMapping.GetU16ToU16TransformationTable();

                fixed (ushort* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            return;
                        }
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                            ushort* lineDestination = (ushort*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd] = ta[lineSource[xs].ToUInt16()];
                                }
                            }
                        }
                    }
                }
            }
        }

        private unsafe static void Bgr24ToBgr48(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                    {
                        Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                        Bgr48Pixel* lineDestination = (Bgr48Pixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                // The cast is needed because the shift produces an int. The result
                                // always fits, because the largest value is 255 << 8 = 65280.
                                lineDestination[xd].Red = (UInt16)(lineSource[xs].Red << 8);
                                lineDestination[xd].Green = (UInt16)(lineSource[xs].Green << 8);
                                lineDestination[xd].Blue = (UInt16)(lineSource[xs].Blue << 8);
                            }
                        }
                    }
                }
            }
            else
            {
                var table = dataMapping.GetU16ToU16TransformationTable();

                fixed (ushort* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            return;
                        }
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                            Bgr48Pixel* lineDestination = (Bgr48Pixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    // The mapped path indexes the 16-bit table with the widened
                                    // value, so the index can reach 65280. The table must
                                    // therefore cover that range.
                                    lineDestination[xd].Red = ta[lineSource[xs].Red << 8];
                                    lineDestination[xd].Green = ta[lineSource[xs].Green << 8];
                                    lineDestination[xd].Blue = ta[lineSource[xs].Blue << 8];
                                }
                            }
                        }
                    }
                }
            }
        }

        private unsafe static void Bgr24ToGray32Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                    {
                        Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                        float* lineDestination = (float*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                // Multiplying by the reciprocal computes the mean in float, so 1 +
                                // 1 + 2 gives 1.333…, not a truncated integer.
                                lineDestination[xd] = (lineSource[xs].Red + lineSource[xs].Green + lineSource[xs].Blue) * (1f / 3f);
                            }
                        }
                    }
                }
            }
            else
            {
                var table = dataMapping.GetByteToByteTransformationTable();

                fixed (byte* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            return;
                        }
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                            float* lineDestination = (float*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    // The mapped path reduces the pixel to one byte with ToByte,
                                    // looks that byte up, and stores the result as a float. It
                                    // does not store the channel mean, so the two paths can
                                    // produce different values for the same pixel.
                                    lineDestination[xd] = ta[lineSource[xs].ToByte()];
                                }
                            }
                        }
                    }
                }
            }
        }

        private unsafe static void Bgr24ToBgr96Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                    {
                        Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                        Bgr96FloatPixel* lineDestination = (Bgr96FloatPixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                lineDestination[xd].Blue = lineSource[xs].Blue;
                                lineDestination[xd].Green = lineSource[xs].Green;
                                lineDestination[xd].Red = lineSource[xs].Red;
                            }
                        }
                    }
                }
            }
            else
            {
                var table = dataMapping.GetByteToByteTransformationTable();

                fixed (byte* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            return;
                        }
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                            Bgr96FloatPixel* lineDestination = (Bgr96FloatPixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd].Blue = ta[lineSource[xs].Blue];
                                    lineDestination[xd].Green = ta[lineSource[xs].Green];
                                    lineDestination[xd].Red = ta[lineSource[xs].Red];
                                }
                            }
                        }
                    }
                }
            }
        }

        private unsafe static void Bgr24ToGray64ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                    {
                        Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                        Gray64ComplexFloatPixel* lineDestination = (Gray64ComplexFloatPixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                lineDestination[xd].Real = (lineSource[xs].Red + lineSource[xs].Green + lineSource[xs].Blue) * (1f / 3f);
                                lineDestination[xd].Imaginary = 0f;
                            }
                        }
                    }
                }
            }
            else
            {
                var table = dataMapping.GetByteToByteTransformationTable();

                fixed (byte* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            return;
                        }
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                            Gray64ComplexFloatPixel* lineDestination = (Gray64ComplexFloatPixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd].Real = ta[lineSource[xs].ToByte()];
                                    lineDestination[xd].Imaginary = 0f;
                                }
                            }
                        }
                    }
                }
            }
        }

        private unsafe static void Bgr24ToBgr192ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                    {
                        Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                        Bgr192ComplexFloatPixel* lineDestination = (Bgr192ComplexFloatPixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                lineDestination[xd].RealBlue = lineSource[xs].Blue;
                                lineDestination[xd].RealGreen = lineSource[xs].Green;
                                lineDestination[xd].RealRed = lineSource[xs].Red;
                                lineDestination[xd].ImaginaryRed = lineDestination[xd].ImaginaryGreen = lineDestination[xd].ImaginaryBlue = 0f;
                            }
                        }
                    }
                }
            }
            else
            {
                var table = dataMapping.GetByteToByteTransformationTable();

                fixed (byte* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                            Bgr192ComplexFloatPixel* lineDestination = (Bgr192ComplexFloatPixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd].RealBlue = ta[lineSource[xs].Blue];
                                    lineDestination[xd].RealGreen = ta[lineSource[xs].Green];
                                    lineDestination[xd].RealRed = ta[lineSource[xs].Red];
                                    lineDestination[xd].ImaginaryRed = lineDestination[xd].ImaginaryGreen = lineDestination[xd].ImaginaryBlue = 0f;
                                }
                            }
                        }
                    }
                }
            }
        }

        private unsafe static void Bgr24ToBgra32(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {
            // no need for clipping, as tiles are fully available
            if (dataMapping == null || dataMapping.IsLinear)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        return;
                    }
                    if (pss[yd] != default(byte*) && pds[yd] != default(byte*))
                    {
                        Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                        Bgra32Pixel* lineDestination = (Bgra32Pixel*)pds[yd];

                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                lineDestination[xd] = new Bgra32Pixel(lineSource[xs].Blue, lineSource[xs].Green, lineSource[xs].Red, byte.MaxValue);
                            }
                        }
                    }
                }
            }
            else
            {
                var table = dataMapping.GetByteToByteTransformationTable();

                fixed (byte* ta = table)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            return;
                        }
                        if (pds[yd] != default(byte*) && pss[yd] != default(byte*))
                        {
                            Bgr24Pixel* lineSource = (Bgr24Pixel*)pss[yd];
                            Bgra32Pixel* lineDestination = (Bgra32Pixel*)pds[yd];

                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = ((px == null) ? xd - leftd : px[xd - leftd]) + lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    lineDestination[xd].Red = ta[lineSource[xs].Red];
                                    lineDestination[xd].Green = ta[lineSource[xs].Green];
                                    lineDestination[xd].Blue = ta[lineSource[xs].Blue];
                                    // A Bgr24 source has no alpha, so the pixels are opaque.
                                    lineDestination[xd].Alpha = byte.MaxValue;
                                }
                            }
                        }
                    }
                }
            }
        }

	private static unsafe void Bgr48ToBgr24(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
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
				Bgr24Pixel* ptr2 = (Bgr24Pixel*)pds[i];
				for (int j = xd0; j < xd1; j++)
				{
					// The source column is px[j - leftd] when a column map is given, otherwise j -
					// leftd, and lefts is then added. Columns outside [xs0, xs1) leave the
					// destination pixel untouched.
					int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						// Keeping only the high byte turns 16 bits into 8, so 0xABCD becomes 0xAB.
						ptr2[j].Red = (byte)(ptr[num].Red >> 8);
						ptr2[j].Green = (byte)(ptr[num].Green >> 8);
						ptr2[j].Blue = (byte)(ptr[num].Blue >> 8);
					}
				}
			}
			return;
		}
		// The mapped path indexes the table directly with 16-bit channel values, so the table must
		// hold at least 65536 entries.
		ushort[] u16ToU16TransformationTable = dataMapping.GetU16ToU16TransformationTable();
		fixed (ushort* map = u16ToU16TransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pss[k] == null || pds[k] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr3 = (Bgr48Pixel*)pss[k];
				Bgr24Pixel* ptr4 = (Bgr24Pixel*)pds[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num2 = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num2 >= xs0 && num2 < xs1)
					{
						ptr4[l].Red = (byte)(map[ptr3[num2].Red] >> 8);
						ptr4[l].Green = (byte)(map[ptr3[num2].Green] >> 8);
						ptr4[l].Blue = (byte)(map[ptr3[num2].Blue] >> 8);
					}
				}
			}
		}
	}

	private static unsafe void Bgr48ToGray8(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping)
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
		// The 16-bit table is applied to the gray value before reducing it to 8 bits.
		ushort[] u16ToU16TransformationTable = dataMapping.GetU16ToU16TransformationTable();
		fixed (ushort* map = u16ToU16TransformationTable)
		{
			for (int k = yd0; k < yd1; k++)
			{
				if (pss[k] == null || pds[k] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr3 = (Bgr48Pixel*)pss[k];
				byte* ptr4 = pds[k];
				for (int l = xd0; l < xd1; l++)
				{
					int num2 = ((px == null) ? (l - leftd) : px[l - leftd]) + lefts;
					if (num2 >= xs0 && num2 < xs1)
					{
						ptr4[l] = (byte)(map[ptr3[num2].ToUInt16()] >> 8);
					}
				}
			}
		}
	}

	/// <summary>
	/// With a pixel component of int.MaxValue the destination is three planes (blue, green, red)
	/// of 16-bit values whose bases pds[0] points to, each row destinationStride bytes apart;
	/// otherwise each pixel gets its gray value.
	/// </summary>
	private static unsafe void Bgr48ToGray16(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd, int xd0, int xd1, int[] px, DataMapping dataMapping, int destinationStride)
	{
		if (dataMapping != null && dataMapping.PixelComponent == int.MaxValue)
		{
			byte** planes = (byte**)pds[0];
			for (int i = yd0; i < yd1; i++)
			{
				Bgr48Pixel* ptr = (Bgr48Pixel*)pss[i];
				if (ptr == null)
				{
					continue;
				}
				int offset = i * destinationStride;
				ushort* blue = (ushort*)(planes[0] + offset);
				ushort* green = (ushort*)(planes[1] + offset);
				ushort* red = (ushort*)(planes[2] + offset);
				for (int j = xd0; j < xd1; j++)
				{
					int num = ((px == null) ? (j - leftd) : px[j - leftd]) + lefts;
					if (num >= xs0 && num < xs1)
					{
						red[j] = ptr[num].Red;
						green[j] = ptr[num].Green;
						blue[j] = ptr[num].Blue;
					}
				}
			}
			return;
		}
		if (dataMapping == null || dataMapping.IsLinear)
		{
			for (int i = yd0; i < yd1; i++)
			{
				if (pss[i] == null || pds[i] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr = (Bgr48Pixel*)pss[i];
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
				if (pss[k] == null || pds[k] == null)
				{
					continue;
				}
				Bgr48Pixel* ptr3 = (Bgr48Pixel*)pss[k];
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

	private static unsafe void FillBgr48(nint buffer, int size, float r, float g, float b)
	{
		Bgr48Pixel* ptr = (Bgr48Pixel*)buffer;
		Bgr48Pixel pixel = new Bgr48Pixel((ushort)b, (ushort)g, (ushort)r);
		// size is in bytes; a remainder under 6 bytes at the end of the buffer is left unwritten.
		int num = size / 6;
		for (int i = 0; i < num; i++)
		{
			ptr[i] = pixel;
		}
	}
}
