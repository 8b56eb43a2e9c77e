/*
 * Per-row pixel conversion routines that walk destination rows yd0..yd1 through parallel
 * row-pointer arrays (pss for the source, pds for the destination, both indexed by destination
 * row). Each destination column is mapped to a source column either by a fixed shift or through
 * the px array, and is written only when that column lies inside xs0..xs1. The mask variants also
 * test one bit per source pixel in a packed buffer, and the transparency variant skips pixels by
 * value. Mapping tables are fetched once per call. The Bgr192ComplexFloat group converts 24-byte
 * complex RGB pixels, and two fill helpers paint one colour over a raw buffer.
 */
using System;
using System.Threading;

namespace Zenlelio.Micro.Imaging
{
    public partial class PixelConverter
    {        // concrete validpixelmask implementations
        /// <summary>
        /// Copies 8-bit gray pixels only where the packed validity mask marks the source pixel
        /// valid, optionally remapping each value through a byte table. The mask holds maskStride
        /// bytes per source row and one bit per pixel, with the leftmost pixel in the most
        /// significant bit. A destination pixel keeps its previous contents when its mask bit is
        /// clear, its source column lies outside xs0..xs1, or its row pointer is null. Four loops
        /// cover table or no table, each with shift or px column mapping.
        /// </summary>
        private static unsafe void Gray8ToGray8WithValidPixelMask2(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px, DataMapping dataMapping, IntPtr ptrSource, int sourceStride, int maskStride, byte[] maskBuffer, CancellationToken cancel)
        {
            // If no lut we will have no transformation table
            bool useTable = dataMapping != null && !dataMapping.IsLinear;
            // A null mapping and a linear mapping both pass values through unchanged, so only a
            // non-linear mapping pays for a table lookup.
            if (!useTable)
            {
                // Without px the column mapping is a plain shift, xs = xd - leftd + lefts; for
                // example leftd=100, lefts=20 and xd=105 give xs=25.
                if (px == null)
                {
                    // pss[yd] is the source row that feeds destination row yd, so vertical mapping
                    // is already settled by the pointer arrays and only columns are mapped here.
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        // Cancellation is polled once per row. Breaking out leaves the remaining
                        // rows untouched, and the method returns normally without throwing.
                        if (cancel.IsCancellationRequested) break;
                        // A null pointer in either array marks a row that is not written, so the
                        // row is skipped whole.
                        if (pss[yd] != null)
                        {
                            if (pds[yd] != null)
                            {
                                byte* ps = pss[yd];
                                byte* pd = pds[yd];
                                int line = (int)((((IntPtr)ps).ToInt64() - ptrSource.ToInt64())/sourceStride);
                                // mline is the byte offset in maskBuffer where this source row's
                                // mask bits begin.
                                int mline = line*maskStride;
                                for (int xd = xd0; xd < xd1; xd++)
                                {
                                    int xs = xd-leftd+lefts;
                                    // xs0..xs1 is half-open, so xs1 itself is excluded, and
                                    // out-of-range columns leave the destination pixel as it was.
                                    if (xs >= xs0 && xs < xs1)
                                    {
                                        // Eight pixels share one mask byte, so xs=10 reads byte
                                        // mline+1.
                                        int m = mline+xs/8;
                                        byte valid = maskBuffer[m];
                                        // Bits run most significant first, so xs=10 tests 1 <<
                                        // (7-2) = 0x20. A clear bit marks the source pixel invalid
                                        // and nothing is written.
                                        if ((valid & (1 << (7-(xs%8)))) != 0)
                                        {
                                            pd[xd] = ps[xs];
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Each variant returns after its loop so that exactly one of the four loops
                    // runs per call.
                    return;
                }
                // px maps a destination column, taken relative to leftd, to a source column
                // relative to lefts. For example, px[5]=12 with lefts=20 reads xs=32. Indexing
                // reaches px[xd1-1-leftd], so px needs at least xd1-leftd entries.
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested) break;
                    if (pss[yd] != null)
                    {
                        if (pds[yd] != null)
                        {
                            byte* ps = pss[yd];
                            byte* pd = pds[yd];
                            // The mask row comes from the actual source row address even when px
                            // rearranges columns, so mask bits stay tied to source pixels rather
                            // than destination positions.
                            int line = (int)((((IntPtr)ps).ToInt64() - ptrSource.ToInt64())/sourceStride);
                            int mline = line*maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = px[xd-leftd]+lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int m = mline+xs/8;
                                    byte valid = maskBuffer[m];
                                    if ((valid & (1 << (7-(xs%8)))) != 0)
                                    {
                                        pd[xd] = ps[xs];
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }
            // Query mapping table
            byte[] bBytes = dataMapping.GetByteToByteTransformationTable();
            // The byte table is fetched once and indexed by the raw 8-bit source value, covering
            // indices 0 to 255.
            if (px == null)
            {
                // Table without px: same shift mapping and mask test as the first loop, with a
                // lookup in place of the plain copy.
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested) break;
                    if (pss[yd] != null)
                    {
                        if (pds[yd] != null)
                        {
                            byte* ps = pss[yd];
                            byte* pd = pds[yd];
                            int line = (int)((((IntPtr)ps).ToInt64() - ptrSource.ToInt64())/sourceStride);
                            int mline = line*maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = xd-leftd+lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int m = mline+xs/8;
                                    byte valid = maskBuffer[m];
                                    if ((valid & (1 << (7-(xs%8)))) != 0)
                                    {
                                        byte v = ps[xs];
                                        // Only the copied value changes; invalid or out-of-range
                                        // pixels still keep the destination's old contents.
                                        pd[xd] = bBytes[v];
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }
            // Table with px: the most general of the four combinations, reached when neither
            // earlier branch returned.
            for (int yd = yd0; yd < yd1; yd++)
            {
                if (cancel.IsCancellationRequested) break;
                if (pss[yd] != null)
                {
                    if (pds[yd] != null)
                    {
                        byte* ps = pss[yd];
                        byte* pd = pds[yd];
                        int line = (int)((((IntPtr)ps).ToInt64() - ptrSource.ToInt64())/sourceStride);
                        int mline = line*maskStride;
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = px[xd-leftd]+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                int m = mline+xs/8;
                                byte valid = maskBuffer[m];
                                if ((valid & (1 << (7-(xs%8)))) != 0)
                                {
                                    byte v = ps[xs];
                                    pd[xd] = bBytes[v];
                                }
                            }
                        }
                    }
                }
            }        }
         // concrete validpixelmask implementations
        private static unsafe void Bgr48ToBgr24WithValidPixelMask2(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px, DataMapping dataMapping, IntPtr ptrSource, int sourceStride, int maskStride, byte[] maskBuffer, CancellationToken cancel)
        {
            // If no lut we will have no transformation table
            bool useTable = dataMapping != null && !dataMapping.IsLinear;
            // Bgr48 to Bgr24 under the same mask rules as the gray variant. Each 16-bit channel
            // keeps only its high byte, so 0xABCD becomes 0xAB. A null or linear mapping skips the
            // table; otherwise each channel goes through a 16-bit table before the shift.
            if (!useTable)
            {
                // Shift-mapped columns with direct depth reduction.
                if (px == null)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested) break;
                        if (pss[yd] != null)
                        {
                            if (pds[yd] != null)
                            {
                                // The byte row pointers are reinterpreted as pixel structs so that
                                // ps[xs] and pd[xd] step by whole pixels, while line is still
                                // derived from the raw byte address.
                                Bgr48Pixel* ps = (Bgr48Pixel*)pss[yd];
                                Bgr24Pixel* pd = (Bgr24Pixel*)pds[yd];
                                int line = (int)((((IntPtr)ps).ToInt64() - ptrSource.ToInt64())/sourceStride);
                                int mline = line*maskStride;
                                for (int xd = xd0; xd < xd1; xd++)
                                {
                                    int xs = xd-leftd+lefts;
                                    if (xs >= xs0 && xs < xs1)
                                    {
                                        int m = mline+xs/8;
                                        byte valid = maskBuffer[m];
                                        if ((valid & (1 << (7-(xs%8)))) != 0)
                                        {
                                            // Channels are set one by one because source and
                                            // destination channels differ in width, so a
                                            // whole-struct copy is not possible.
                                            pd[xd].Red = (byte)((ps[xs].Red)>>8);
                                            pd[xd].Green = (byte)((ps[xs].Green)>>8);
                                            pd[xd].Blue = (byte)((ps[xs].Blue)>>8);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return;
                }
                // px-mapped columns with direct depth reduction; otherwise identical to the loop
                // above.
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested) break;
                    if (pss[yd] != null)
                    {
                        if (pds[yd] != null)
                        {
                            Bgr48Pixel* ps = (Bgr48Pixel*)pss[yd];
                            Bgr24Pixel* pd = (Bgr24Pixel*)pds[yd];
                            int line = (int)((((IntPtr)ps).ToInt64() - ptrSource.ToInt64())/sourceStride);
                            int mline = line*maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = px[xd-leftd]+lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int m = mline+xs/8;
                                    byte valid = maskBuffer[m];
                                    if ((valid & (1 << (7-(xs%8)))) != 0)
                                    {
                                        // Discarding the low byte truncates rather than rounds, so
                                        // 0x01FF becomes 0x01.
                                        pd[xd].Red = (byte)((ps[xs].Red)>>8);
                                        pd[xd].Green = (byte)((ps[xs].Green)>>8);
                                        pd[xd].Blue = (byte)((ps[xs].Blue)>>8);
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }
            // Query mapping table
            ushort[] transTable = dataMapping.GetU16ToU16TransformationTable();
            // The U16 table is indexed by the full 16-bit channel and applied before the reduction
            // to 8 bits. For example, a table entry of 0x80FF yields 0x80.
            if (px == null)
            {
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested) break;
                    if (pss[yd] != null)
                    {
                        if (pds[yd] != null)
                        {
                            Bgr48Pixel* ps = (Bgr48Pixel*)pss[yd];
                            Bgr24Pixel* pd = (Bgr24Pixel*)pds[yd];
                            int line = (int)((((IntPtr)ps).ToInt64() - ptrSource.ToInt64())/sourceStride);
                            int mline = line*maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = xd-leftd+lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int m = mline+xs/8;
                                    byte valid = maskBuffer[m];
                                    if ((valid & (1 << (7-(xs%8)))) != 0)
                                    {
                                        // The source pixel is read once into s, and all three
                                        // channel lookups come from that copy.
                                        Bgr48Pixel s = ps[xs];
                                        pd[xd].Red = (byte)((transTable[s.Red])>>8);
                                        pd[xd].Green = (byte)((transTable[s.Green])>>8);
                                        pd[xd].Blue = (byte)((transTable[s.Blue])>>8);
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }
            // px mapping with table lookup, then high-byte reduction.
            for (int yd = yd0; yd < yd1; yd++)
            {
                if (cancel.IsCancellationRequested) break;
                if (pss[yd] != null)
                {
                    if (pds[yd] != null)
                    {
                        Bgr48Pixel* ps = (Bgr48Pixel*)pss[yd];
                        Bgr24Pixel* pd = (Bgr24Pixel*)pds[yd];
                        int line = (int)((((IntPtr)ps).ToInt64() - ptrSource.ToInt64())/sourceStride);
                        int mline = line*maskStride;
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = px[xd-leftd]+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                int m = mline+xs/8;
                                byte valid = maskBuffer[m];
                                if ((valid & (1 << (7-(xs%8)))) != 0)
                                {
                                    Bgr48Pixel s = ps[xs];
                                    pd[xd].Red = (byte)((transTable[s.Red])>>8);
                                    pd[xd].Green = (byte)((transTable[s.Green])>>8);
                                    pd[xd].Blue = (byte)((transTable[s.Blue])>>8);
                                }
                            }
                        }
                    }
                }
            }        }
         // concrete validpixelmask implementations
        private static unsafe void Bgr48ToBgr48WithValidPixelMask2(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px, DataMapping dataMapping, IntPtr ptrSource, int sourceStride, int maskStride, byte[] maskBuffer, CancellationToken cancel)
        {
            // If no lut we will have no transformation table
            bool useTable = dataMapping != null && !dataMapping.IsLinear;
            // Bgr48 to Bgr48 under the valid-pixel mask. With no non-linear mapping it copies
            // whole pixels; otherwise each 16-bit channel is replaced by its table entry at the
            // same depth.
            if (!useTable)
            {
                if (px == null)
                {
                    // Shift-mapped plain copy of masked pixels.
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        if (cancel.IsCancellationRequested) break;
                        if (pss[yd] != null)
                        {
                            if (pds[yd] != null)
                            {
                                Bgr48Pixel* ps = (Bgr48Pixel*)pss[yd];
                                Bgr48Pixel* pd = (Bgr48Pixel*)pds[yd];
                                int line = (int)((((IntPtr)ps).ToInt64() - ptrSource.ToInt64())/sourceStride);
                                int mline = line*maskStride;
                                for (int xd = xd0; xd < xd1; xd++)
                                {
                                    int xs = xd-leftd+lefts;
                                    if (xs >= xs0 && xs < xs1)
                                    {
                                        int m = mline+xs/8;
                                        byte valid = maskBuffer[m];
                                        if ((valid & (1 << (7-(xs%8)))) != 0)
                                        {
                                            // A whole 6-byte pixel is copied in one assignment,
                                            // and invalid pixels keep the destination's previous
                                            // value.
                                            pd[xd] = ps[xs];
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return;
                }
                // px-mapped plain copy; the mask and range rules are as above.
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested) break;
                    if (pss[yd] != null)
                    {
                        if (pds[yd] != null)
                        {
                            Bgr48Pixel* ps = (Bgr48Pixel*)pss[yd];
                            Bgr48Pixel* pd = (Bgr48Pixel*)pds[yd];
                            int line = (int)((((IntPtr)ps).ToInt64() - ptrSource.ToInt64())/sourceStride);
                            int mline = line*maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = px[xd-leftd]+lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int m = mline+xs/8;
                                    byte valid = maskBuffer[m];
                                    if ((valid & (1 << (7-(xs%8)))) != 0)
                                    {
                                        pd[xd] = ps[xs];
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }
            // Query mapping table
            ushort[] transTable = dataMapping.GetU16ToU16TransformationTable();
            // The U16 table is fetched once and indexed by channel values up to 65535.
            if (px == null)
            {
                // Shift-mapped columns with the table applied per channel.
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (cancel.IsCancellationRequested) break;
                    if (pss[yd] != null)
                    {
                        if (pds[yd] != null)
                        {
                            Bgr48Pixel* ps = (Bgr48Pixel*)pss[yd];
                            Bgr48Pixel* pd = (Bgr48Pixel*)pds[yd];
                            int line = (int)((((IntPtr)ps).ToInt64() - ptrSource.ToInt64())/sourceStride);
                            int mline = line*maskStride;
                            for (int xd = xd0; xd < xd1; xd++)
                            {
                                int xs = xd-leftd+lefts;
                                if (xs >= xs0 && xs < xs1)
                                {
                                    int m = mline+xs/8;
                                    byte valid = maskBuffer[m];
                                    if ((valid & (1 << (7-(xs%8)))) != 0)
                                    {
                                        Bgr48Pixel s = ps[xs];
                                        // The full 16-bit table result is stored with no
                                        // reduction, unlike the Bgr24 variant.
                                        pd[xd].Red = transTable[s.Red];
                                        pd[xd].Green = transTable[s.Green];
                                        pd[xd].Blue = transTable[s.Blue];
                                    }
                                }
                            }
                        }
                    }
                }
                return;
            }
            // px-mapped columns with the table applied per channel.
            for (int yd = yd0; yd < yd1; yd++)
            {
                if (cancel.IsCancellationRequested) break;
                if (pss[yd] != null)
                {
                    if (pds[yd] != null)
                    {
                        Bgr48Pixel* ps = (Bgr48Pixel*)pss[yd];
                        Bgr48Pixel* pd = (Bgr48Pixel*)pds[yd];
                        int line = (int)((((IntPtr)ps).ToInt64() - ptrSource.ToInt64())/sourceStride);
                        int mline = line*maskStride;
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = px[xd-leftd]+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                int m = mline+xs/8;
                                byte valid = maskBuffer[m];
                                if ((valid & (1 << (7-(xs%8)))) != 0)
                                {
                                    Bgr48Pixel s = ps[xs];
                                    pd[xd].Red = transTable[s.Red];
                                    pd[xd].Green = transTable[s.Green];
                                    pd[xd].Blue = transTable[s.Blue];
                                }
                            }
                        }
                    }
                }
            }        }
        
        // concrete transparency implementations for gray16 to gray16
        private static unsafe void Gray16ToGray16_Transparency(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px, DataMapping dataMapping, CancellationToken cancel)
        {            bool isFloorTransparency = dataMapping.TransparencyInfo.IsLowerThreshold;
            // In floor mode, values below 3 count as transparent and are skipped; otherwise values
            // above 32764 are skipped. For example, in floor mode a value of 2 is skipped and 3 is
            // written. Skipped pixels leave the destination unchanged.
            int threshold = isFloorTransparency ? 3 : 32764;
            // dataMapping is dereferenced without a null check here, unlike in the masked
            // converters, so this method needs a non-null mapping.
            bool useTable = !dataMapping.IsLinear;
            // The table is fetched even when the mapping is linear, in which case it is pinned but
            // never read.
            ushort[] tTable = dataMapping.GetU16ToU16TransformationTable();
            {
                // The table is pinned once outside all loops, so each pixel can index it through a
                // raw pointer without array bounds checks.
                fixed (ushort* pTable = tTable)
                {
                    for (int yd = yd0; yd < yd1; yd++)
                    {
                        // Cancellation is polled per row, so a stop request leaves the later rows
                        // untouched.
                        if (cancel.IsCancellationRequested) break;
                        if (pss[yd] != null)
                        {
                            if (pds[yd] != null)
                            {
                                Gray16Pixel* ps = (Gray16Pixel*)pss[yd];
                                Gray16Pixel* pd = (Gray16Pixel*)pds[yd];
                                for (int xd = xd0; xd < xd1; xd++)
                                {
                                    // The choice between shift and px mapping is made per pixel
                                    // here, instead of in separate loops as in the masked
                                    // converters.
                                    int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                                    if (xs >= xs0 && xs < xs1)
                                    {
                                        Gray16Pixel g = ps[xs];
                                        // The threshold test reads the raw source value, before
                                        // any table lookup.
                                        if (isFloorTransparency)
                                        {
                                            if (g.Value < threshold)
                                                continue;
                                        }
                                        else
                                        {
                                            if (g.Value > threshold)
                                                continue;
                                        }
                                        // The table result replaces the raw value only for pixels
                                        // that pass the threshold test.
                                        if (useTable)
                                        {
                                            pd[xd].Value = pTable[g.Value];
                                        }
                                        else
                                        {
                                            pd[xd].Value = g.Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }        }
         // concrete implementations of the destination format conversions for BGR192 complex float

        // Fills a destination buffer with Bgr192ComplexFloatPixel values of specified color
        private static unsafe void FillBgr192ComplexFloat(IntPtr buffer, int size,
            float rr, float ir, float rg, float ig, float rb, float ib)
        {            Bgr192ComplexFloatPixel* pd = (Bgr192ComplexFloatPixel*)buffer;
            // The constructor takes blue first, so the colour arguments are passed in reverse
            // channel order, each real part followed by its imaginary part.
            Bgr192ComplexFloatPixel t = new Bgr192ComplexFloatPixel(rb, ib, rg, ig, rr, ir);
            // Only whole pixels are written. For example, size=100 gives count=4, which fills 96
            // bytes and leaves the last 4 untouched.
            int count = size/24; // sizeof(Bgr192ComplexFloatPixel) = 24 bytes (6 floats)
            for (int i=0;i<count;i++)
            {
                // The one prebuilt pixel value is copied into every slot.
                pd[i] = t;
            }        }
        
        // concrete source format implementations
        // act for source format Bgr192ComplexFloat
        private static unsafe void Bgr192ComplexFloatToGray8(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px, DataMapping dataMapping)
        {            if (dataMapping == null || dataMapping.IsLinear)
            {
                // With no mapping or a linear one, each complex pixel is reduced to a byte by the
                // pixel type's own ToByte. These source-format converters have no mask or
                // cancellation check; only null rows and the xs0..xs1 range limit the writes.
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pss[yd] != null && pds[yd] != null)
                    {
                        Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                        byte* pd = pds[yd];
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                    pd[xd] = ps[xs].ToByte();
                            }
                        }
                    }
                }
                return;
            }
            // For a non-linear mapping, the ToByte result indexes a byte table, so the table
            // reshapes the already reduced value rather than the float data.
            byte[] t = dataMapping.GetByteToByteTransformationTable();
            // The table is pinned for the whole loop so that the per-pixel lookup uses a raw
            // pointer.
            fixed (byte* pt = t)
            {
                // act loop with table applied                                                                                              
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pss[yd] != null && pds[yd] != null)
                    {
                        Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                        byte* pd = pds[yd];
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                    // The float-to-byte reduction happens first and the table
                                    // lookup second, so both paths apply the same ToByte
                                    // conversion.
                                    pd[xd] = pt[ps[xs].ToByte()];
                            }
                        }
                    }
                }
            }        }
        
        // act for source format BGR192ComplexFloat
        private static unsafe void Bgr192ComplexFloatToBgr24(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px, DataMapping dataMapping)
        {            if (dataMapping == null)
            {
                // Only a null mapping takes the direct ToBgr24Pixel path. Unlike the other
                // converters here, a linear mapping still goes through the scaled float path
                // below.
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pss[yd] != null && pds[yd] != null)
                    {
                        Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                        Bgr24Pixel* pd = (Bgr24Pixel*)pds[yd];
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                    pd[xd] = ps[xs].ToBgr24Pixel();
                            }
                        }
                    }
                }
                return;
            }
            // The float-to-byte table and the offset and factor pair are fetched once per call,
            // before any pixel is processed.
            byte[] byteTable = dataMapping.GetFloatToByteTransformationTable();
            float scaledOffset, factor;
            dataMapping.GetFloatScaledOffsetAndFactor(out scaledOffset, out factor);
            fixed (byte* pTable = byteTable)
            {
                // act loop with table applied                                                                                              
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pss[yd] != null && pds[yd] != null)
                    {
                        Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                        Bgr24Pixel* pd = (Bgr24Pixel*)pds[yd];
                        float* pfloat = (float*)pss[yd];
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                // For each channel, the Blue, Green or Red value of Abs() is
                                // shifted by scaledOffset, multiplied by factor, and passed
                                // through Clipper.ClipByte, whose result indexes pTable. For
                                // example, 1.5 with offset 0.5 and factor 100 gives 200. Abs() is
                                // evaluated anew for each channel.
                                byte v = Clipper.ClipByte((ps[xs].Abs().Blue+scaledOffset)*factor);
                                pd[xd].Blue = pTable[(int)v];
                                v = Clipper.ClipByte((ps[xs].Abs().Green+scaledOffset)*factor);
                                pd[xd].Green = pTable[(int)v];
                                v = Clipper.ClipByte((ps[xs].Abs().Red+scaledOffset)*factor);
                                pd[xd].Red = pTable[(int)v];
                            }
                        }
                    }
                }
            }        }
        
        // act for source format Bgr192ComplexFloat
        private static unsafe void Bgr192ComplexFloatToGray16(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px, DataMapping dataMapping)
        {            if (dataMapping == null || dataMapping.IsLinear)
            {
                // With no mapping or a linear one, ToUInt16 supplies the 16-bit gray value
                // directly. The null test on pds before pss only changes the order of the checks.
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pds[yd] != null && pss[yd] != null)
                    {
                        Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                        ushort* pd = (ushort*)pds[yd];
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                    pd[xd] = ps[xs].ToUInt16();
                            }
                        }
                    }
                }
                return;
            }
            // For a non-linear mapping, the ToUInt16 result indexes a U16 table, which is pinned
            // for the loop.
            ushort[] t = dataMapping.GetU16ToU16TransformationTable();
            fixed (ushort* pt = t)
            {
                // act loop with table applied                                                                                              
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pds[yd] != null && pss[yd] != null)
                    {
                        Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                        ushort* pd = (ushort*)pds[yd];
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                    pd[xd] = pt[ps[xs].ToUInt16()];
                            }
                        }
                    }
                }
            }        }
        
        // act for source format Bgr192ComplexFloat
        private static unsafe void Bgr192ComplexFloatToBgra32(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px, DataMapping dataMapping)
        {            if (dataMapping == null || dataMapping.IsLinear)
            {
                // The linear path converts through ToBgr24Pixel and forces alpha to 255, so every
                // pixel it writes is opaque.
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pss[yd] != null && pds[yd] != null)
                    {
                        Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                        Bgra32Pixel* pd = (Bgra32Pixel*)pds[yd];
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                var one = ps[xs].ToBgr24Pixel();
                                pd[xd].Blue = one.Blue;
                                pd[xd].Green = one.Green;
                                pd[xd].Red = one.Red;
                                pd[xd].Alpha = 255;
                            }
                        }
                    }
                }
                return;
            }
            // The table path converts through ToBgra32Pixel instead. It sends only the colour
            // channels through the byte table and keeps the alpha that conversion returns.
            byte[] t = dataMapping.GetByteToByteTransformationTable();
            fixed (byte* pt = t)
            {
                // act loop with table applied                                                                                              
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pss[yd] != null && pds[yd] != null)
                    {
                        Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                        Bgra32Pixel* pd = (Bgra32Pixel*)pds[yd];
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                    {
                                    var one = ps[xs].ToBgra32Pixel();
                                    pd[xd].Blue = pt[one.Blue];
                                    pd[xd].Green = pt[one.Green];
                                    pd[xd].Red = pt[one.Red];
                                    pd[xd].Alpha = one.Alpha;
                                }
                            }
                        }
                    }
                }
            }        }
        
        // act for source format BGR192ComplexFloat
        private static unsafe void Bgr192ComplexFloatToBgr48(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px, DataMapping dataMapping)
        {            if (dataMapping == null || dataMapping.IsLinear)
            {
                // With no mapping or a linear one, ToBgr48Pixel produces the whole
                // 16-bit-per-channel pixel in one assignment.
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pds[yd] != null && pss[yd] != null)
                    {
                        Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                        Bgr48Pixel* pd = (Bgr48Pixel*)pds[yd];
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                    pd[xd] = ps[xs].ToBgr48Pixel();
                            }
                        }
                    }
                }
                return;
            }
            // For a non-linear mapping, each 16-bit channel from ToBgr48Pixel is replaced by its
            // U16 table entry.
            ushort[] t = dataMapping.GetU16ToU16TransformationTable();
            fixed (ushort* pt = t)
            {
                // act loop with table applied                                                                                              
                for (int yd = yd0; yd < yd1; yd++)
                {
                    if (pds[yd] != null && pss[yd] != null)
                    {
                        Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                        Bgr48Pixel* pd = (Bgr48Pixel*)pds[yd];
                        for (int xd = xd0; xd < xd1; xd++)
                        {
                            int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                            if (xs >= xs0 && xs < xs1)
                            {
                                    {
                                    // Converting once and then looking up per channel avoids
                                    // repeating the float conversion three times.
                                    var one = ps[xs].ToBgr48Pixel();
                                    pd[xd].Blue = pt[one.Blue];
                                    pd[xd].Green = pt[one.Green];
                                    pd[xd].Red = pt[one.Red];
                                }
                            }
                        }
                    }
                }
            }        }
        
        // act for source format Bgr192ComplexFloat
        private static unsafe void Bgr192ComplexFloatToGray32Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px)
        {            for (int yd = yd0; yd < yd1; yd++)
            {
                // This converter takes no DataMapping, so the float destination always receives
                // the pixel type's own conversion without any table.
                if (pds[yd] != null && pss[yd] != null)
                {
                    Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                    Gray32FloatPixel* pd = (Gray32FloatPixel*)pds[yd];
                    for (int xd = xd0; xd < xd1; xd++)
                    {
                        int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                        if (xs >= xs0 && xs < xs1)
                        {
                                pd[xd] = ps[xs].ToGray32FloatPixel();
                        }
                    }
                }
            }
            return;        }
        
        // act for source format Bgr192ComplexFloat
        private static unsafe void Bgr192ComplexFloatToBgr96Float(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px)
        {            for (int yd = yd0; yd < yd1; yd++)
            {
                // Only the real parts are copied into the three float channels; the imaginary
                // parts are dropped.
                if (pds[yd] != null && pss[yd] != null)
                {
                    Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                    Bgr96FloatPixel* pd = (Bgr96FloatPixel*)pds[yd];
                    for (int xd = xd0; xd < xd1; xd++)
                    {
                        int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                        if (xs >= xs0 && xs < xs1)
                        {
                                {
                                pd[xd].Blue = ps[xs].RealBlue;
                                pd[xd].Green = ps[xs].RealGreen;
                                pd[xd].Red = ps[xs].RealRed;
                            }
                        }
                    }
                }
            }
            return;        }
        
        // act for source format Bgr192ComplexFloat
        private static unsafe void Bgr192ComplexFloatToGray64ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px)
        {            for (int yd = yd0; yd < yd1; yd++)
            {
                // ToComplexPixel yields the single-channel complex value stored at each
                // destination pixel, and no mapping is applied.
                if (pds[yd] != null && pss[yd] != null)
                {
                    Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                    Gray64ComplexFloatPixel* pd = (Gray64ComplexFloatPixel*)pds[yd];
                    for (int xd = xd0; xd < xd1; xd++)
                    {
                        int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                        if (xs >= xs0 && xs < xs1)
                        {
                                pd[xd] = ps[xs].ToComplexPixel();
                        }
                    }
                }
            }
            return;        }

        
        // act for source format Bgr192ComplexFloat
        private static unsafe void Bgr192ComplexFloatToBgr192ComplexFloat(byte*[] pss, int lefts, int xs0, int xs1, byte*[] pds, int yd0, int yd1, int leftd,
            int xd0, int xd1, int[] px)
        {            for (int yd = yd0; yd < yd1; yd++)
            {
                // For the same format, whole 24-byte pixels are copied unchanged, and px can still
                // reorder or repeat columns.
                if (pds[yd] != null && pss[yd] != null)
                {
                    Bgr192ComplexFloatPixel* ps = (Bgr192ComplexFloatPixel*)pss[yd];
                    Bgr192ComplexFloatPixel* pd = (Bgr192ComplexFloatPixel*)pds[yd];
                    for (int xd = xd0; xd < xd1; xd++)
                    {
                        int xs = (px == null ? xd-leftd : px[xd-leftd])+lefts;
                        if (xs >= xs0 && xs < xs1)
                        {
                                pd[xd] = ps[xs];
                        }
                    }
                }
            }
            return;        }

        // Fills a destination buffer with Bgr24Pixel values of specified color
        private static unsafe void FillBgr24(IntPtr buffer, int size, float r, float g, float b)
        {            byte vb = (byte)b, vg = (byte)g, vr = (byte)r;
            // The casts above truncate the float arguments to bytes. When all three bytes match,
            // the colour is one repeated byte, and FillByte is handed the whole size.
            if (vb == vg && vg == vr)
            {
                FillByte(buffer, size, vb);
                return;
            }
            // Each FourBgr24Pixel store writes four pixels (12 bytes). For example, size=30 gives
            // 10 pixels and four=2, so 8 pixels go out in two wide stores.
            int four = (size/3)/4;  // 12 bytes to set per vectorization step = 4 Bgr24Pixels
            FourBgr24Pixel* pd4 = (FourBgr24Pixel*)buffer;
            // This constructor takes red, green and blue in that order, unlike the blue-first
            // Bgr192 complex constructor.
            FourBgr24Pixel f = new FourBgr24Pixel(vr, vg, vb);
            for (int i = 0; i < four; i++)
                pd4[i] = f;
            Bgr24Pixel* pd = (Bgr24Pixel*)buffer;
            // The remaining pixels, from four*4 up to size/3, are written one at a time using the
            // group's first pixel. In the size=30 example these are pixels 8 and 9. The size%3
            // bytes after the last whole pixel are not written.
            int twelveLimit = (size/3);
            for (int i = four*4; i < twelveLimit; i++)
            {
                pd[i] = f.P1;
            }        }                
    }
}
