/*
 * Counts pixel values of raw image buffers into ulong bin arrays, one array per channel, for
 * 8-bit, 16-bit, float and complex float layouts. The Create methods copy a rectangle of an
 * ImageAccessor into a packed byte array and choose the bin count. For float and complex data they
 * first scan for the minimum and maximum to derive a scale factor and offset. They then pin the
 * array and pass it to one of the static Histogram routines. Those routines add to the arrays they
 * receive and never clear them. The integer routines work through 24- or 32-byte blocks and then a
 * byte- or ushort-wise tail, and can remap each value through a DataMapping table before counting
 * it.
 */
using System.Runtime.CompilerServices;
using System.Windows;

// @cond 

#pragma warning disable IDE0060, IDE0064, IDE0065, IDE0066, IDE0570, IDE0600, IDE1006

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// No member reads or writes instance state. The Histogram routines increment arrays the caller
    /// supplies, while the Create methods allocate new arrays and return them.
    /// </summary>
    public class Histogrammer
    {
        /// <summary>
        /// There are no fields to set up, because all work goes through the static members.
        /// </summary>
        public Histogrammer()
        {
        }

        //Lut versions uses lut instead of static comparison to data map, because this is faster.
        public static unsafe void HistogramGray8(System.IntPtr buffer, ulong[] histogram, int size, DataMapping map = null)
        {
            // Counts size bytes starting at buffer, one bin per byte value. The index is always a
            // byte, raw or looked up, so 256 entries in histogram suffice on both paths. Counts
            // are added to whatever the array already holds. The block loop reads 32 bytes at a
            // time as eight uints, and the tail loop counts the bytes that are left.
            int rest = 0;
            // This is the number of whole 32-byte blocks. For size 70 it is 70 / 4 / 8 = 2.
            int histogramTablesInSize = size / 4 / 8;
            // This is the byte offset where the blocks end and the tail starts. For size 70 it is
            // 2 * 32 = 64, which leaves 6 bytes for the tail loop.
            int flatten = histogramTablesInSize * 4 * 8;
            // Both pointers view the same address. The uint view advances through the blocks,
            // while the byte view is never moved and is indexed by offset in the tail.
            byte* sourcePtrC = (byte*)buffer;
            uint* sourcePtr = (uint*)buffer;

            // Pinning lets the loops index the histogram through a raw pointer with no bounds
            // checks, so every counted value must be below histogram.Length.
            fixed (ulong* targetbuffer = histogram)
            {
                // With a map, each raw byte is looked up in the table first and the looked-up
                // value is counted. Without one, the raw byte itself is the bin.
                if (map != null)
                {
                    // The table is indexed by byte values 0 to 255, so it must have at least 256
                    // entries.
                    byte[] lut = map.GetByteToByteTransformationTable();
                    fixed (byte* fLut = lut)
                    {
                        // The post-decrement test runs the body exactly histogramTablesInSize
                        // times. The counter ends at -1 and is not read again.
                        while (histogramTablesInSize-- > 0)
                        {
                            // Eight uints cover 32 bytes, and each is split into its four bytes
                            // below. Counting does not depend on order, so taking the top byte of
                            // all eight words first and the low byte last still counts every byte
                            // once.
                            uint intPixel0 = *sourcePtr++;
                            uint intPixel1 = *sourcePtr++;
                            uint intPixel2 = *sourcePtr++;
                            uint intPixel3 = *sourcePtr++;
                            uint intPixel4 = *sourcePtr++;
                            uint intPixel5 = *sourcePtr++;
                            uint intPixel6 = *sourcePtr++;
                            uint intPixel7 = *sourcePtr++;

                            byte a;

                            // The (byte) cast keeps the low eight bits of the shifted word, so >>
                            // 24 picks the most significant byte and >> 16 the next one. For
                            // 0x11223344 the four groups pick 0x11, 0x22, 0x33 and 0x44.
                            a = fLut[(byte)(intPixel0 >> 24)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel1 >> 24)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel2 >> 24)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel3 >> 24)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel4 >> 24)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel5 >> 24)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel6 >> 24)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel7 >> 24)]; ++targetbuffer[a];


                            a = fLut[(byte)(intPixel0 >> 16)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel1 >> 16)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel2 >> 16)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel3 >> 16)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel4 >> 16)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel5 >> 16)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel6 >> 16)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel7 >> 16)]; ++targetbuffer[a];


                            a = fLut[(byte)(intPixel0 >> 8)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel1 >> 8)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel2 >> 8)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel3 >> 8)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel4 >> 8)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel5 >> 8)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel6 >> 8)]; ++targetbuffer[a];

                            a = fLut[(byte)(intPixel7 >> 8)]; ++targetbuffer[a];


                            a = fLut[(byte)intPixel0]; ++targetbuffer[a];

                            a = fLut[(byte)intPixel1]; ++targetbuffer[a];

                            a = fLut[(byte)intPixel2]; ++targetbuffer[a];

                            a = fLut[(byte)intPixel3]; ++targetbuffer[a];

                            a = fLut[(byte)intPixel4]; ++targetbuffer[a];

                            a = fLut[(byte)intPixel5]; ++targetbuffer[a];

                            a = fLut[(byte)intPixel6]; ++targetbuffer[a];

                            a = fLut[(byte)intPixel7]; ++targetbuffer[a];
                        }

                        // The tail starts right after the last full block. rest is a byte offset
                        // from sourcePtrC, which still points at the start of the buffer.
                        rest = flatten;

                        // Between 0 and 31 bytes are left. For size 70 that is 6 bytes, read from
                        // offsets 64 to 69. A size below 32 skips the block loop, and every byte
                        // is counted here.
                        int restSize = size - rest;
                        while (restSize-- > 0)
                        {
                            byte a = fLut[sourcePtrC[rest++]]; ++targetbuffer[a];
                        }
                    }
                }
                else
                {
                    // Same block and tail scheme as the mapped path, counting raw byte values.
                    while (histogramTablesInSize-- > 0)
                    {
                        uint intPixel0 = *sourcePtr++;
                        uint intPixel1 = *sourcePtr++;
                        uint intPixel2 = *sourcePtr++;
                        uint intPixel3 = *sourcePtr++;
                        uint intPixel4 = *sourcePtr++;
                        uint intPixel5 = *sourcePtr++;
                        uint intPixel6 = *sourcePtr++;
                        uint intPixel7 = *sourcePtr++;

                        byte a;

                        a = (byte)(intPixel0 >> 24); ++targetbuffer[a];

                        a = (byte)(intPixel1 >> 24); ++targetbuffer[a];

                        a = (byte)(intPixel2 >> 24); ++targetbuffer[a];

                        a = (byte)(intPixel3 >> 24); ++targetbuffer[a];

                        a = (byte)(intPixel4 >> 24); ++targetbuffer[a];

                        a = (byte)(intPixel5 >> 24); ++targetbuffer[a];

                        a = (byte)(intPixel6 >> 24); ++targetbuffer[a];

                        a = (byte)(intPixel7 >> 24); ++targetbuffer[a];


                        a = (byte)(intPixel0 >> 16); ++targetbuffer[a];

                        a = (byte)(intPixel1 >> 16); ++targetbuffer[a];

                        a = (byte)(intPixel2 >> 16); ++targetbuffer[a];

                        a = (byte)(intPixel3 >> 16); ++targetbuffer[a];

                        a = (byte)(intPixel4 >> 16); ++targetbuffer[a];

                        a = (byte)(intPixel5 >> 16); ++targetbuffer[a];

                        a = (byte)(intPixel6 >> 16); ++targetbuffer[a];

                        a = (byte)(intPixel7 >> 16); ++targetbuffer[a];


                        a = (byte)(intPixel0 >> 8); ++targetbuffer[a];

                        a = (byte)(intPixel1 >> 8); ++targetbuffer[a];

                        a = (byte)(intPixel2 >> 8); ++targetbuffer[a];

                        a = (byte)(intPixel3 >> 8); ++targetbuffer[a];

                        a = (byte)(intPixel4 >> 8); ++targetbuffer[a];

                        a = (byte)(intPixel5 >> 8); ++targetbuffer[a];

                        a = (byte)(intPixel6 >> 8); ++targetbuffer[a];

                        a = (byte)(intPixel7 >> 8); ++targetbuffer[a];


                        a = (byte)intPixel0; ++targetbuffer[a];

                        a = (byte)intPixel1; ++targetbuffer[a];

                        a = (byte)intPixel2; ++targetbuffer[a];

                        a = (byte)intPixel3; ++targetbuffer[a];

                        a = (byte)intPixel4; ++targetbuffer[a];

                        a = (byte)intPixel5; ++targetbuffer[a];

                        a = (byte)intPixel6; ++targetbuffer[a];

                        a = (byte)intPixel7; ++targetbuffer[a];
                    }

                    // Offsets from flatten to size - 1 are counted one byte at a time, exactly as
                    // in the mapped branch.
                    rest = flatten;
                    int restSize = size - rest;
                    while (restSize-- > 0)
                    {
                        byte a = sourcePtrC[rest++]; ++targetbuffer[a];
                    }
                }
            }
        }

        //Lut versions uses lut instead of static comparison to data map, because this is faster.
        public static unsafe void HistogramBgr24(System.IntPtr buffer, ulong[][] histogram, int size, DataMapping map = null)
        {
            // Counts interleaved three-byte pixels into three arrays: byte k of the buffer goes to
            // histogram[k % 3]. Only the first three arrays are used, and each needs 256 entries.
            // A jagged array with fewer than three slots is rejected before anything is pinned.
            if (histogram.Length < 3)
            {
                throw new System.ArgumentException("The histogram buffer needs to have at least 3 compartments");
            }

            int rest;
            // A block is 24 bytes, which is six uints or eight whole pixels. Each block therefore
            // starts on a pixel boundary, and the channel rotation restarts the same way in every
            // block. For size 100 there are 100 / 4 / 6 = 4 blocks.
            int histogramTablesInSize = size / 4 / 6;
            // For size 100 this is 4 * 24 = 96, so the last 4 bytes are left to the tail.
            int flatten = histogramTablesInSize * 4 * 6;
            byte* sourcePtrC = (byte*)buffer;
            uint* sourcePtr = (uint*)buffer;

            // Pins the first three channel arrays for the whole method, because both paths use
            // them.
            fixed (ulong* targetbuffer1 = histogram[0])
            fixed (ulong* targetbuffer2 = histogram[1])
            fixed (ulong* targetbuffer3 = histogram[2])
            {
                if (map != null)
                {
                    byte[] lut = map.GetByteToByteTransformationTable();
                    fixed (byte* fLut = lut)
                    {
                        while (histogramTablesInSize-- > 0)
                        {
                            // (byte)rgbN is the lowest-addressed byte of the word when memory is
                            // read little-endian. Word 0 holds bytes 0-3 and feeds channels
                            // 0,1,2,0. Word 1 holds bytes 4-7 and feeds 1,2,0,1. Word 2 holds
                            // bytes 8-11 and feeds 2,0,1,2. Words 3-5 repeat that pattern.
                            uint rgb0 = *sourcePtr++;
                            uint rgb1 = *sourcePtr++;
                            uint rgb2 = *sourcePtr++;
                            uint rgb3 = *sourcePtr++;
                            uint rgb4 = *sourcePtr++;
                            uint rgb5 = *sourcePtr++;

                            byte a;

                            a = fLut[(byte)rgb0]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb0 >> 8)]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb0 >> 16)]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb0 >> 24)]; ++targetbuffer1[a];

                            // Byte 4 gives 4 % 3 = 1, so this word starts on the second channel
                            // and ends on byte 7, the second byte of the third pixel.
                            a = fLut[(byte)rgb1]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb1 >> 8)]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb1 >> 16)]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb1 >> 24)]; ++targetbuffer2[a];

                            // Byte 8 gives 8 % 3 = 2. This word ends on byte 11, which completes
                            // the fourth pixel, so word 3 restarts at channel 0.
                            a = fLut[(byte)rgb2]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb2 >> 8)]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb2 >> 16)]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb2 >> 24)]; ++targetbuffer3[a];

                            a = fLut[(byte)rgb3]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb3 >> 8)]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb3 >> 16)]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb3 >> 24)]; ++targetbuffer1[a];

                            a = fLut[(byte)rgb4]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb4 >> 8)]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb4 >> 16)]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb4 >> 24)]; ++targetbuffer2[a];

                            a = fLut[(byte)rgb5]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb5 >> 8)]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb5 >> 16)]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb5 >> 24)]; ++targetbuffer3[a];
                        }

                        // flatten is a multiple of 24, and therefore of 3. This keeps len % 3
                        // equal to the byte offset modulo 3, so the tail continues the channel
                        // rotation without a shift.
                        rest = flatten;

                        int restSize = size - rest;
                        int len = 0;
                        while (restSize-- > 0)
                        {
                            // The tail indexes the jagged array instead of the pinned pointers.
                            // Each leftover byte goes to channel len % 3, so for size 100, bytes
                            // 96 to 99 go to channels 0, 1, 2 and 0.
                            histogram[len % 3][fLut[sourcePtrC[rest++]]]++;
                            len++;
                        }
                    }
                }
                else
                {
                    // Same 24-byte blocks and channel rotation as the mapped path, counting raw
                    // bytes.
                    while (histogramTablesInSize-- > 0)
                    {
                        uint rgb0 = *sourcePtr++;
                        uint rgb1 = *sourcePtr++;
                        uint rgb2 = *sourcePtr++;
                        uint rgb3 = *sourcePtr++;
                        uint rgb4 = *sourcePtr++;
                        uint rgb5 = *sourcePtr++;

                        byte a;

                        a = (byte)rgb0; ++targetbuffer1[a];
                        a = (byte)(rgb0 >> 8); ++targetbuffer2[a];
                        a = (byte)(rgb0 >> 16); ++targetbuffer3[a];
                        a = (byte)(rgb0 >> 24); ++targetbuffer1[a];

                        a = (byte)rgb1; ++targetbuffer2[a];
                        a = (byte)(rgb1 >> 8); ++targetbuffer3[a];
                        a = (byte)(rgb1 >> 16); ++targetbuffer1[a];
                        a = (byte)(rgb1 >> 24); ++targetbuffer2[a];

                        a = (byte)rgb2; ++targetbuffer3[a];
                        a = (byte)(rgb2 >> 8); ++targetbuffer1[a];
                        a = (byte)(rgb2 >> 16); ++targetbuffer2[a];
                        a = (byte)(rgb2 >> 24); ++targetbuffer3[a];

                        a = (byte)rgb3; ++targetbuffer1[a];
                        a = (byte)(rgb3 >> 8); ++targetbuffer2[a];
                        a = (byte)(rgb3 >> 16); ++targetbuffer3[a];
                        a = (byte)(rgb3 >> 24); ++targetbuffer1[a];

                        a = (byte)rgb4; ++targetbuffer2[a];
                        a = (byte)(rgb4 >> 8); ++targetbuffer3[a];
                        a = (byte)(rgb4 >> 16); ++targetbuffer1[a];
                        a = (byte)(rgb4 >> 24); ++targetbuffer2[a];

                        a = (byte)rgb5; ++targetbuffer3[a];
                        a = (byte)(rgb5 >> 8); ++targetbuffer1[a];
                        a = (byte)(rgb5 >> 16); ++targetbuffer2[a];
                        a = (byte)(rgb5 >> 24); ++targetbuffer3[a];
                    }

                    rest = flatten;
                    int restSize = size - rest;
                    int len = 0;
                    while (restSize-- > 0)
                    {
                        // The tail matches the mapped branch without the lookup: offset flatten +
                        // len lands in channel len % 3.
                        histogram[len % 3][sourcePtrC[rest++]]++;
                        len++;
                    }
                }
            }
        }

        //Lut versions uses lut instead of static comparison to data map, because this is faster.
        public static unsafe void HistogramBgra32(System.IntPtr buffer, ulong[][] histogram, int size, DataMapping map = null)
        {
            // Counts four-byte pixels into four arrays, with byte k going to histogram[k % 4]. All
            // four slots must hold arrays of at least 256 entries. CreateRgbComponentHistogram
            // fills slot 3 just before calling here.
            if (histogram.Length < 4)
            {
                throw new System.ArgumentException("The histogram buffer needs to have at least 4 compartments");
            }

            int rest;
            // A block is 32 bytes, eight uints, and each uint is one whole pixel. For size 40
            // there is one block and an 8-byte tail.
            int histogramTablesInSize = size / 4 / 8;
            int flatten = histogramTablesInSize * 4 * 8;
            byte* sourcePtrC = (byte*)buffer;
            uint* sourcePtr = (uint*)buffer;

            fixed (ulong* targetbuffer1 = histogram[0])
            fixed (ulong* targetbuffer2 = histogram[1])
            fixed (ulong* targetbuffer3 = histogram[2])
            fixed (ulong* targetbuffer4 = histogram[3])
            {
                if (map != null)
                {
                    byte[] lut = map.GetByteToByteTransformationTable();
                    fixed (byte* fLut = lut)
                    {
                        while (histogramTablesInSize-- > 0)
                        {
                            // Each word is one pixel. Its low byte, the lowest address when memory
                            // is read little-endian, goes to histogram[0], and its high byte goes
                            // to histogram[3].
                            uint rgb0 = *sourcePtr++;
                            uint rgb1 = *sourcePtr++;
                            uint rgb2 = *sourcePtr++;
                            uint rgb3 = *sourcePtr++;
                            uint rgb4 = *sourcePtr++;
                            uint rgb5 = *sourcePtr++;
                            uint rgb6 = *sourcePtr++;
                            uint rgb7 = *sourcePtr++;

                            byte a;

                            a = fLut[(byte)rgb0]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb0 >> 8)]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb0 >> 16)]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb0 >> 24)]; ++targetbuffer4[a];

                            a = fLut[(byte)rgb1]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb1 >> 8)]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb1 >> 16)]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb1 >> 24)]; ++targetbuffer4[a];

                            a = fLut[(byte)rgb2]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb2 >> 8)]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb2 >> 16)]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb2 >> 24)]; ++targetbuffer4[a];

                            a = fLut[(byte)rgb3]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb3 >> 8)]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb3 >> 16)]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb3 >> 24)]; ++targetbuffer4[a];

                            a = fLut[(byte)rgb4]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb4 >> 8)]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb4 >> 16)]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb4 >> 24)]; ++targetbuffer4[a];

                            a = fLut[(byte)rgb5]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb5 >> 8)]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb5 >> 16)]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb5 >> 24)]; ++targetbuffer4[a];

                            a = fLut[(byte)rgb6]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb6 >> 8)]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb6 >> 16)]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb6 >> 24)]; ++targetbuffer4[a];

                            a = fLut[(byte)rgb7]; ++targetbuffer1[a];
                            a = fLut[(byte)(rgb7 >> 8)]; ++targetbuffer2[a];
                            a = fLut[(byte)(rgb7 >> 16)]; ++targetbuffer3[a];
                            a = fLut[(byte)(rgb7 >> 24)]; ++targetbuffer4[a];
                        }

                        // flatten is a multiple of 32, so len % 4 matches the byte position within
                        // a pixel for the whole tail.
                        rest = flatten;

                        int restSize = size - rest;
                        int len = 0;
                        while (restSize-- > 0)
                        {
                            // For size 40, the tail counts bytes 32 to 39 into channels 0, 1, 2,
                            // 3, 0, 1, 2, 3.
                            histogram[len % 4][fLut[sourcePtrC[rest++]]]++;
                            len++;
                        }
                    }
                }
                else
                {
                    while (histogramTablesInSize-- > 0)
                    {
                        uint rgb0 = *sourcePtr++;
                        uint rgb1 = *sourcePtr++;
                        uint rgb2 = *sourcePtr++;
                        uint rgb3 = *sourcePtr++;
                        uint rgb4 = *sourcePtr++;
                        uint rgb5 = *sourcePtr++;
                        uint rgb6 = *sourcePtr++;
                        uint rgb7 = *sourcePtr++;

                        byte a;

                        a = (byte)rgb0; ++targetbuffer1[a];
                        a = (byte)(rgb0 >> 8); ++targetbuffer2[a];
                        a = (byte)(rgb0 >> 16); ++targetbuffer3[a];
                        a = (byte)(rgb0 >> 24); ++targetbuffer4[a];

                        a = (byte)rgb1; ++targetbuffer1[a];
                        a = (byte)(rgb1 >> 8); ++targetbuffer2[a];
                        a = (byte)(rgb1 >> 16); ++targetbuffer3[a];
                        a = (byte)(rgb1 >> 24); ++targetbuffer4[a];

                        a = (byte)rgb2; ++targetbuffer1[a];
                        a = (byte)(rgb2 >> 8); ++targetbuffer2[a];
                        a = (byte)(rgb2 >> 16); ++targetbuffer3[a];
                        a = (byte)(rgb2 >> 24); ++targetbuffer4[a];

                        a = (byte)rgb3; ++targetbuffer1[a];
                        a = (byte)(rgb3 >> 8); ++targetbuffer2[a];
                        a = (byte)(rgb3 >> 16); ++targetbuffer3[a];
                        a = (byte)(rgb3 >> 24); ++targetbuffer4[a];

                        a = (byte)rgb4; ++targetbuffer1[a];
                        a = (byte)(rgb4 >> 8); ++targetbuffer2[a];
                        a = (byte)(rgb4 >> 16); ++targetbuffer3[a];
                        a = (byte)(rgb4 >> 24); ++targetbuffer4[a];

                        a = (byte)rgb5; ++targetbuffer1[a];
                        a = (byte)(rgb5 >> 8); ++targetbuffer2[a];
                        a = (byte)(rgb5 >> 16); ++targetbuffer3[a];
                        a = (byte)(rgb5 >> 24); ++targetbuffer4[a];

                        a = (byte)rgb6; ++targetbuffer1[a];
                        a = (byte)(rgb6 >> 8); ++targetbuffer2[a];
                        a = (byte)(rgb6 >> 16); ++targetbuffer3[a];
                        a = (byte)(rgb6 >> 24); ++targetbuffer4[a];

                        a = (byte)rgb7; ++targetbuffer1[a];
                        a = (byte)(rgb7 >> 8); ++targetbuffer2[a];
                        a = (byte)(rgb7 >> 16); ++targetbuffer3[a];
                        a = (byte)(rgb7 >> 24); ++targetbuffer4[a];
                    }

                    rest = flatten;
                    int restSize = size - rest;
                    int len = 0;
                    while (restSize-- > 0)
                    {
                        histogram[len % 4][sourcePtrC[rest++]]++;
                        len++;
                    }
                }
            }
        }

        //Lut versions uses lut instead of static comparison to data map, because this is faster.
        public static unsafe void HistogramGray16(System.IntPtr buffer, ulong[] histogram, int size, DataMapping map)
        {
            // Counts 16-bit values, where size is in bytes and an odd final byte is ignored.
            // Without a map the raw value is the bin, so histogram needs 65536 entries. With a
            // map, the table must cover every 16-bit input and its outputs are the bins. map has
            // no default here, so callers pass null explicitly to count raw values.
            int rest;
            // Blocks are again 32 bytes, which here hold sixteen 16-bit values. Size 70 gives 2
            // blocks.
            int histogramTablesInSize = size / 4 / 8;
            int flatten = histogramTablesInSize * 4 * 8;
            // The ushort view drives the tail, indexed in ushort units, while the uint view walks
            // the blocks.
            ushort* sourcePtrC = (ushort*)buffer;
            uint* sourcePtr = (uint*)buffer;

            fixed (ulong* targetbuffer = histogram)
            {
                if (map != null)
                {
                    ushort[] lut = map.GetU16ToU16TransformationTable();
                    fixed (ushort* fLut = lut)
                    {
                        while (histogramTablesInSize-- > 0)
                        {
                            uint intPixel0 = *sourcePtr++;
                            uint intPixel1 = *sourcePtr++;
                            uint intPixel2 = *sourcePtr++;
                            uint intPixel3 = *sourcePtr++;
                            uint intPixel4 = *sourcePtr++;
                            uint intPixel5 = *sourcePtr++;
                            uint intPixel6 = *sourcePtr++;
                            uint intPixel7 = *sourcePtr++;

                            ushort a;

                            // (ushort)(x >> 16) is the upper half of the word and (ushort)x is the
                            // lower half. Both halves of all eight words are counted, so the order
                            // of the increments does not matter.
                            a = fLut[(ushort)(intPixel0 >> 16)]; ++targetbuffer[a];

                            a = fLut[(ushort)(intPixel1 >> 16)]; ++targetbuffer[a];

                            a = fLut[(ushort)(intPixel2 >> 16)]; ++targetbuffer[a];

                            a = fLut[(ushort)(intPixel3 >> 16)]; ++targetbuffer[a];

                            a = fLut[(ushort)(intPixel4 >> 16)]; ++targetbuffer[a];

                            a = fLut[(ushort)(intPixel5 >> 16)]; ++targetbuffer[a];

                            a = fLut[(ushort)(intPixel6 >> 16)]; ++targetbuffer[a];

                            a = fLut[(ushort)(intPixel7 >> 16)]; ++targetbuffer[a];


                            a = fLut[(ushort)intPixel0]; ++targetbuffer[a];

                            a = fLut[(ushort)intPixel1]; ++targetbuffer[a];

                            a = fLut[(ushort)intPixel2]; ++targetbuffer[a];

                            a = fLut[(ushort)intPixel3]; ++targetbuffer[a];

                            a = fLut[(ushort)intPixel4]; ++targetbuffer[a];

                            a = fLut[(ushort)intPixel5]; ++targetbuffer[a];

                            a = fLut[(ushort)intPixel6]; ++targetbuffer[a];

                            a = fLut[(ushort)intPixel7]; ++targetbuffer[a];
                        }

                        // Converts the byte offset into ushort units, so 64 bytes becomes index
                        // 32.
                        rest = flatten / 2;
                        // size / 2 drops an odd trailing byte. For size 70 this gives 35 - 32 = 3
                        // values, at indices 32 to 34.
                        int restSize = size / 2 - rest;
                        while (restSize-- > 0)
                        {
                            ushort a = fLut[sourcePtrC[rest++]]; ++targetbuffer[a];
                        }
                    }
                }
                else
                {
                    // Unmapped path: the same split of each word into two halves, counting the raw
                    // 16-bit values.
                    while (histogramTablesInSize-- > 0)
                    {
                        uint intPixel0 = *sourcePtr++;
                        uint intPixel1 = *sourcePtr++;
                        uint intPixel2 = *sourcePtr++;
                        uint intPixel3 = *sourcePtr++;
                        uint intPixel4 = *sourcePtr++;
                        uint intPixel5 = *sourcePtr++;
                        uint intPixel6 = *sourcePtr++;
                        uint intPixel7 = *sourcePtr++;

                        ushort a;
                        a = (ushort)(intPixel0 >> 16); ++targetbuffer[a];

                        a = (ushort)(intPixel1 >> 16); ++targetbuffer[a];
                        a = (ushort)(intPixel2 >> 16); ++targetbuffer[a];
                        a = (ushort)(intPixel3 >> 16); ++targetbuffer[a];
                        a = (ushort)(intPixel4 >> 16); ++targetbuffer[a];
                        a = (ushort)(intPixel5 >> 16); ++targetbuffer[a];
                        a = (ushort)(intPixel6 >> 16); ++targetbuffer[a];
                        a = (ushort)(intPixel7 >> 16); ++targetbuffer[a];


                        a = (ushort)intPixel0; ++targetbuffer[a];
                        a = (ushort)intPixel1; ++targetbuffer[a];
                        a = (ushort)intPixel2; ++targetbuffer[a];
                        a = (ushort)intPixel3; ++targetbuffer[a];
                        a = (ushort)intPixel4; ++targetbuffer[a];
                        a = (ushort)intPixel5; ++targetbuffer[a];
                        a = (ushort)intPixel6; ++targetbuffer[a];
                        a = (ushort)intPixel7; ++targetbuffer[a];
                    }

                    // The tail uses the same ushort-unit offset and count as the mapped branch.
                    rest = flatten / 2;
                    int restSize = size / 2 - rest;
                    while (restSize-- > 0)
                    {
                        ushort a = sourcePtrC[rest++]; ++targetbuffer[a];
                    }
                }
            }
        }

        //Lut versions uses lut instead of static comparison to data map, because this is faster.
        public static unsafe void HistogramBgr48(System.IntPtr buffer, ulong[][] histogram, int size, DataMapping map)
        {
            // Counts interleaved three-ushort pixels, with ushort k of the buffer going to
            // histogram[k % 3]. Each of the three arrays needs room for every counted value, which
            // is 65536 entries when no table is given.
            if (histogram.Length < 3)
            {
                throw new System.ArgumentException("The histogram buffer needs to have at least 3 compartments");
            }

            int rest;
            // A 24-byte block holds 12 ushorts, which is four whole pixels, so each block begins
            // on a pixel boundary. Size 60 gives 2 blocks.
            int histogramTablesInSize = size / 4 / 6;
            int flatten = histogramTablesInSize * 4 * 6;
            ushort* sourcePtrC = (ushort*)buffer;
            uint* sourcePtr = (uint*)buffer;

            fixed (ulong* targetbuffer1 = histogram[0])
            fixed (ulong* targetbuffer2 = histogram[1])
            fixed (ulong* targetbuffer3 = histogram[2])
            {
                if (map != null)
                {
                    ushort[] lut = map.GetU16ToU16TransformationTable();
                    fixed (ushort* fLut = lut)
                    {
                        while (histogramTablesInSize-- > 0)
                        {
                            // Each word carries two ushorts, with the lower-addressed one in the
                            // low half when memory is read little-endian. Word 0 feeds channels 0
                            // and 1, word 1 feeds 2 and 0, and word 2 feeds 1 and 2. Words 3-5
                            // repeat that pattern.
                            uint rgb0 = *sourcePtr++;
                            uint rgb1 = *sourcePtr++;
                            uint rgb2 = *sourcePtr++;
                            uint rgb3 = *sourcePtr++;
                            uint rgb4 = *sourcePtr++;
                            uint rgb5 = *sourcePtr++;

                            ushort a;

                            a = fLut[(ushort)rgb0]; ++targetbuffer1[a];
                            a = fLut[(ushort)(rgb0 >> 16)]; ++targetbuffer2[a];

                            a = fLut[(ushort)rgb1]; ++targetbuffer3[a];
                            a = fLut[(ushort)(rgb1 >> 16)]; ++targetbuffer1[a];

                            a = fLut[(ushort)rgb2]; ++targetbuffer2[a];
                            a = fLut[(ushort)(rgb2 >> 16)]; ++targetbuffer3[a];

                            a = fLut[(ushort)rgb3]; ++targetbuffer1[a];
                            a = fLut[(ushort)(rgb3 >> 16)]; ++targetbuffer2[a];

                            a = fLut[(ushort)rgb4]; ++targetbuffer3[a];
                            a = fLut[(ushort)(rgb4 >> 16)]; ++targetbuffer1[a];

                            a = fLut[(ushort)rgb5]; ++targetbuffer2[a];
                            a = fLut[(ushort)(rgb5 >> 16)]; ++targetbuffer3[a];
                        }

                        // flatten / 2 is a multiple of 12 ushorts, and therefore of 3, so len % 3
                        // continues the rotation. For size 60, the tail holds indices 24 to 29,
                        // which go to channels 0, 1, 2, 0, 1 and 2.
                        rest = flatten / 2;
                        int restSize = size / 2 - rest;
                        int len = 0;
                        while (restSize-- > 0)
                        {
                            histogram[len % 3][fLut[sourcePtrC[rest++]]]++;
                            len++;
                        }
                    }
                }
                else
                {
                    // Unmapped path: the same word split and channel rotation, counting raw 16-bit
                    // values.
                    while (histogramTablesInSize-- > 0)
                    {
                        uint rgb0 = *sourcePtr++;
                        uint rgb1 = *sourcePtr++;
                        uint rgb2 = *sourcePtr++;
                        uint rgb3 = *sourcePtr++;
                        uint rgb4 = *sourcePtr++;
                        uint rgb5 = *sourcePtr++;

                        ushort a;

                        a = (ushort)rgb0; ++targetbuffer1[a];
                        a = (ushort)(rgb0 >> 16); ++targetbuffer2[a];

                        a = (ushort)rgb1; ++targetbuffer3[a];
                        a = (ushort)(rgb1 >> 16); ++targetbuffer1[a];

                        a = (ushort)rgb2; ++targetbuffer2[a];
                        a = (ushort)(rgb2 >> 16); ++targetbuffer3[a];

                        a = (ushort)rgb3; ++targetbuffer1[a];
                        a = (ushort)(rgb3 >> 16); ++targetbuffer2[a];

                        a = (ushort)rgb4; ++targetbuffer3[a];
                        a = (ushort)(rgb4 >> 16); ++targetbuffer1[a];

                        a = (ushort)rgb5; ++targetbuffer2[a];
                        a = (ushort)(rgb5 >> 16); ++targetbuffer3[a];
                    }

                    rest = flatten / 2;
                    int restSize = size / 2 - rest;
                    int len = 0;
                    while (restSize-- > 0)
                    {
                        // The raw ushort at index rest goes to channel len % 3, aligned the same
                        // way as in the mapped tail.
                        histogram[len % 3][sourcePtrC[rest++]]++;
                        len++;
                    }
                }
            }
        }

        /// <summary>
        /// Counts 32-bit floats. Each non-NaN value v lands in bin (int)((v + offset) * factor +
        /// 0.5f), which rounds to the nearest bin for non-negative results. The caller picks factor
        /// and offset so that every bin falls inside histogram. NaN values are skipped and leave no
        /// count.
        /// </summary>
        public static unsafe void HistogramGray32Float(System.IntPtr buffer, ulong[] histogram, int size, float factor, float offset, bool isAbsolute)
        {
            // size arrives in bytes and becomes a count of floats. Any bytes short of a whole
            // float are ignored.
            size = size / 4;
            fixed (ulong* targetbuffer = histogram)
            {
                float* data = (float*)buffer;
                if (isAbsolute)
                {
                    for (int i = 0; i < size; i++)
                    {
                        float val = data[i];
                        if (!float.IsNaN(val))
                        {
                            // isAbsolute folds negative values onto their magnitude before the
                            // offset is added. For v = -3, offset 0 and factor 10, the bin is
                            // (int)30.5 = 30.
                            val = val < 0 ? -val : val;
                            ++targetbuffer[(int)((val + offset) * factor + 0.5f)];
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < size; i++)
                    {
                        float val = data[i];
                        if (!float.IsNaN(val))
                        {
                            // For example, v = 2.2, offset 1 and factor 10 give 32 + 0.5 = 32.5,
                            // which truncates to bin 32.
                            ++targetbuffer[(int)((val + offset) * factor + 0.5f)];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads pixels of three consecutive floats and puts the first component in histogram[0],
        /// the second in histogram[1] and the third in histogram[2]. It uses the same bin formula
        /// as the gray float routine. A pixel with any NaN component is skipped as a whole, so the
        /// three arrays always gain equal totals.
        /// </summary>
        public static unsafe void HistogramBgr96Float(System.IntPtr buffer, ulong[][] histogram, int size, float factor, float offset, bool isAbsolute)
        {
            if (histogram.Length < 3)
            {
                throw new System.ArgumentException("The histogram buffer needs to have at least 3 compartments");
            }

            size = size / 4;
            fixed (ulong* targetbuffer1 = histogram[0])
            fixed (ulong* targetbuffer2 = histogram[1])
            fixed (ulong* targetbuffer3 = histogram[2])
            {
                float* data = (float*)buffer;
                if (isAbsolute)
                {
                    // i advances by three inside the body, so the float count is expected to be a
                    // multiple of three.
                    for (int i = 0; i < size;)
                    {
                        float val = data[i++];
                        float val2 = data[i++];
                        float val3 = data[i++];

                        if (!float.IsNaN(val) && !float.IsNaN(val2) && !float.IsNaN(val3))
                        {
                            // With isAbsolute each component is replaced by its magnitude before
                            // binning, exactly as in the gray float routine.
                            val = val < 0 ? -val : val;
                            val2 = val2 < 0 ? -val2 : val2;
                            val3 = val3 < 0 ? -val3 : val3;
                            ++targetbuffer1[(int)((val + offset) * factor + 0.5f)];
                            ++targetbuffer2[(int)((val2 + offset) * factor + 0.5f)];
                            ++targetbuffer3[(int)((val3 + offset) * factor + 0.5f)];
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < size;)
                    {
                        float val = data[i++];
                        float val2 = data[i++];
                        float val3 = data[i++];

                        if (!float.IsNaN(val) && !float.IsNaN(val2) && !float.IsNaN(val3))
                        {
                            ++targetbuffer1[(int)((val + offset) * factor + 0.5f)];
                            ++targetbuffer2[(int)((val2 + offset) * factor + 0.5f)];
                            ++targetbuffer3[(int)((val3 + offset) * factor + 0.5f)];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads pairs of floats. Without isAbsolute, the first float of each pair goes to
        /// histogram[0] and the second to histogram[1], so two arrays are required. With
        /// isAbsolute, only the magnitude sqrt(a*a + b*b) is counted into histogram[0], so a
        /// one-element jagged array is enough. CreateHistogram calls it that way.
        /// </summary>
        public static unsafe void HistogramGray64ComplexFloat(System.IntPtr buffer, ulong[][] histogram, int size, float factor, float offset, bool isAbsolute)
        {
            if (!isAbsolute && histogram.Length < 2)
            {
                throw new System.ArgumentException("The histogram buffer needs to have at least 2 compartments");
            }

            size = size / 4;
            fixed (ulong* targetbuffer1 = histogram[0])
            {
                if (isAbsolute == false)
                {
                    fixed (ulong* targetbuffer2 = histogram[1])
                    {
                        float* data = (float*)buffer;
                        // i advances by two inside the body, so the float count is expected to be
                        // even.
                        for (int i = 0; i < size;)
                        {
                            float val1 = data[i++];
                            float val2 = data[i++];
                            if (!float.IsNaN(val1) && !float.IsNaN(val2))
                            {
                                ++targetbuffer1[(int)((val1 + offset) * factor + 0.5f)];
                                ++targetbuffer2[(int)((val2 + offset) * factor + 0.5f)];
                            }
                        }
                    }
                }
                else
                {
                    float* data = (float*)buffer;
                    for (int i = 0; i < size;)
                    {
                        float val1 = data[i++];
                        float val2 = data[i++];
                        if (!float.IsNaN(val1) && !float.IsNaN(val2))
                        {
                            // Math.Sqrt returns a double, so the sum with offset and the 0.5 are
                            // also double before the cast. For a = 3, b = 4, offset 0 and factor
                            // 10, the result is 50.5, which gives bin 50.
                            ++targetbuffer1[(int)((System.Math.Sqrt(val1 * val1 + val2 * val2) + offset) * factor + 0.5)];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads six floats per pixel as three pairs. Without isAbsolute, the first float of each
        /// pair goes to histograms 0, 1 and 2, and the second goes to histograms 3, 4 and 5. With
        /// isAbsolute, the three magnitudes go to histograms 0 to 2, which must exist. A NaN in any
        /// of the six floats skips the whole pixel.
        /// </summary>
        public static unsafe void HistogramBgr192ComplexFloat(System.IntPtr buffer, ulong[][] histogram, int size, float factor, float offset, bool isAbsolute)
        {
            if (!isAbsolute)
            {
                // Rejects a jagged array with fewer than six slots, because the non-absolute path
                // pins slots 3 to 5.
                if (histogram.Length < 6 || histogram.Length < 3)
                {
                    throw new System.ArgumentException("The histogram buffer needs to have more compartments");
                }
            }

            size = size / 4;
            fixed (ulong* targetbuffer1 = histogram[0])
            fixed (ulong* targetbuffer2 = histogram[1])
            fixed (ulong* targetbuffer3 = histogram[2])
            {
                if (!isAbsolute)
                {
                    fixed (ulong* targetbuffer4 = histogram[3])
                    fixed (ulong* targetbuffer5 = histogram[4])
                    fixed (ulong* targetbuffer6 = histogram[5])
                    {
                        float* data = (float*)buffer;
                        for (int i = 0; i < size;)
                        {
                            float val1 = data[i++];
                            float val2 = data[i++];
                            float val3 = data[i++];
                            float val4 = data[i++];
                            float val5 = data[i++];
                            float val6 = data[i++];
                            if (!float.IsNaN(val1) && !float.IsNaN(val2) && !float.IsNaN(val3) && !float.IsNaN(val4) && !float.IsNaN(val5) && !float.IsNaN(val6))
                            {
                                // The order is interleaved: val1, val3 and val5 are the first
                                // floats of the three pairs and fill targetbuffer1 to 3, while
                                // val2, val4 and val6 fill targetbuffer4 to 6.
                                ++targetbuffer1[(int)((val1 + offset) * factor + 0.5f)];
                                ++targetbuffer4[(int)((val2 + offset) * factor + 0.5f)];
                                ++targetbuffer2[(int)((val3 + offset) * factor + 0.5f)];
                                ++targetbuffer5[(int)((val4 + offset) * factor + 0.5f)];
                                ++targetbuffer3[(int)((val5 + offset) * factor + 0.5f)];
                                ++targetbuffer6[(int)((val6 + offset) * factor + 0.5f)];
                            }
                        }
                    }
                }
                else
                {
                    float* data = (float*)buffer;
                    for (int i = 0; i < size;)
                    {
                        float val1 = data[i++];
                        float val2 = data[i++];
                        float val3 = data[i++];
                        float val4 = data[i++];
                        float val5 = data[i++];
                        float val6 = data[i++];
                        if (!float.IsNaN(val1) && !float.IsNaN(val2) && !float.IsNaN(val3) && !float.IsNaN(val4) && !float.IsNaN(val5) && !float.IsNaN(val6))
                        {
                            // Each pair gives a magnitude computed in double precision. Pair 1
                            // goes to targetbuffer1, pair 2 to targetbuffer2 and pair 3 to
                            // targetbuffer3.
                            ++targetbuffer1[(int)((System.Math.Sqrt((val1 * val1 + val2 * val2)) + offset) * factor + 0.5)];
                            ++targetbuffer2[(int)((System.Math.Sqrt((val3 * val3 + val4 * val4)) + offset) * factor + 0.5)];
                            ++targetbuffer3[(int)((System.Math.Sqrt((val5 * val5 + val6 * val6)) + offset) * factor + 0.5)];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a single histogram for the given rectangle. Complex types are reduced to a
        /// histogram of magnitudes. Other types are fetched as the type GetComponentPixelType
        /// returns and counted by the matching routine. Only Gray8, Gray16, Gray32Float and
        /// Gray64ComplexFloat have a case, and any other type returns an all-zero array.
        /// </summary>
        public static unsafe ulong[] CreateHistogram(ImageAccessor imageAccessor, Int32Rect rect)
        {
            PixelType type = imageAccessor.PixelType;
            PixelType pixelType = PixelHelper.GetComponentPixelType(type);
            bool isComplex = PixelHelper.IsComplex(type);
            if (isComplex)
            {
                // Complex data is always fetched as Gray64ComplexFloat, so the rest of the method
                // sees one float pair per pixel.
                pixelType = PixelType.Gray64ComplexFloat;
            }
            // This is the row stride of the copy in bytes, with no padding: the bytes per pixel of
            // the requested type times the rectangle width.
            int scanWidth = rect.Width * PixelHelper.GetBytesPerPixel(pixelType);
            // This is the bin count minus one. Float and complex types keep 255 and are scaled
            // onto bins 0 to 255. Integer types use their maximum value, so a maximum of 65535
            // would give 65536 bins.
            int valueRange = 255;
            if (PixelHelper.GetIsInteger(type))
            {
                valueRange = (int)PixelHelper.GetMaxValue(type);
            }
            ulong[] histogram = new ulong[valueRange + 1];

            // One packed buffer holds the whole rectangle, and its length is what each routine
            // receives as size.
            byte[] pixelData = new byte[scanWidth * rect.Height];

            // Copies the rectangle into pixelData as pixelType with stride scanWidth. This has to
            // finish before the buffer is pinned and counted.
            imageAccessor.CopyPixelsToArray(null, new Int32Rect(), pixelData, scanWidth, 0, pixelType, rect, new Int32Rect(), null, BoundsOrigin.Absolute);

            fixed (byte* pData = pixelData)
            {
                switch (pixelType)
                {
                    case PixelType.Gray8:
                        HistogramGray8(new System.IntPtr(pData), histogram, pixelData.Length, null);
                        break;
                    case PixelType.Gray16:
                        HistogramGray16(new System.IntPtr(pData), histogram, pixelData.Length, null);
                        break;
                    case PixelType.Gray32Float:
                        //Detect min max of the data!
                        float[] min = new float[] { float.MaxValue };
                        float[] max = new float[] { float.MinValue };
                        // The element count is the number of floats. min and max are one-element
                        // arrays passed by ref, so the results are read from index 0.
                        PixelConverter.GetPixelsMinMax(new System.IntPtr(pData), pixelData.Length / sizeof(Gray32FloatPixel), PixelType.Gray32Float, ref min, ref max);
                        float range = max[0] - min[0];
                        float offset = -min[0];
                        // A flat image would give a zero range and a division by zero. Range 2 and
                        // offset 1 - min are used instead, so a constant lands at (0 + 1) * 127.5 +
                        // 0.5, which is bin 128.
                        if (range == 0)
                        {
                            range = 2;
                            offset = 1 - min[0];
                        }
                        // This maps min to bin 0 and max to bin valueRange. With min -2, max 8 and
                        // valueRange 255, the factor is 25.5 and the offset 2, so v = 3 lands at 5
                        // * 25.5 + 0.5 = 128.
                        float fac = (float)valueRange / range;
                        // isAbsolute is false, so signs are kept, and the offset has already moved
                        // every value to zero or above.
                        HistogramGray32Float(new System.IntPtr(pData), histogram, pixelData.Length, fac, offset, false);
                        break;
                    case PixelType.Gray64ComplexFloat:
                        //Detect min max of the data!
                        float minComplex = float.MaxValue;
                        float maxComplex = float.MinValue;
                        // This is the number of complex pixels in the buffer, sized by
                        // Gray64ComplexFloatPixel.
                        int count = pixelData.Length / sizeof(Gray64ComplexFloatPixel);
                        Gray64ComplexFloatPixel* fptr = (Gray64ComplexFloatPixel*)pData;
                        for (int i = 0; i < count; i++)
                        {
                            // Scans the Abs() of every pixel to find the range of the values that
                            // the complex routine will bin.
                            float val = fptr[i].Abs();
                            if (val < minComplex)
                            {
                                minComplex = val;
                            }
                            if (val > maxComplex)
                            {
                                maxComplex = val;
                            }
                        }
                        //convert data!
                        float rangeComplex = maxComplex - minComplex;
                        float offsetComplex = -minComplex;
                        // Guards against a flat image as in the float case. With valueRange 255, a
                        // constant value c maps to (c + 1 - c) * 127.5 + 0.5, which is bin 128.
                        if (rangeComplex == 0)
                        {
                            rangeComplex = 2;
                            offsetComplex = 1 - minComplex;
                        }

                        float facComplex = (float)valueRange / rangeComplex;
                        // Wraps the single histogram in a one-element jagged array. Absolute mode
                        // only touches slot 0, so no second array is needed.
                        HistogramGray64ComplexFloat(new System.IntPtr(pData), new ulong[1][] { histogram }, pixelData.Length, facComplex, offsetComplex, true);
                        break;
                }
            }

            // The array started at zero and was filled from this rectangle only, so the counts
            // cover exactly its pixels, minus any skipped NaN values.
            return histogram;
        }

        /// <summary>
        /// Builds one histogram per colour component. A single-component image falls back to
        /// CreateHistogram. Otherwise the pixels are copied in their own type and split, by
        /// component type, into three arrays, or four for the 8-bit layouts without three
        /// components. With more than one component the result has four slots, and slot 3 stays
        /// null unless the four-array path fills it.
        /// </summary>
        public static unsafe ulong[][] CreateRgbComponentHistogram(ImageAccessor imageAccessor, Int32Rect rect)
        {
            PixelType type = imageAccessor.PixelType;
            PixelType pixelType = PixelHelper.GetComponentPixelType(type);
            bool isComplex = PixelHelper.IsComplex(type);
            int componentCount = PixelHelper.GetComponentCount(type);
            // Unlike in CreateHistogram, the stride uses bytes per pixel of the full original
            // type, because the whole pixel is copied.
            int scanWidth = rect.Width * PixelHelper.GetBytesPerPixel(type);
            int valueRange = 255;
            if (isComplex)
            {
                pixelType = PixelType.Gray64ComplexFloat;
                // A complex type with two components is one complex value, so it counts as one
                // component and goes to CreateHistogram. More than three complex components are
                // cut to three.
                if (componentCount == 2)
                {
                    componentCount = 1;
                }
                if (componentCount > 3)
                {
                    componentCount = 3;
                }
            }

            if (componentCount == 1)
            {
                // The result here is a one-element array, so callers cannot rely on four slots in
                // this case.
                return new ulong[][] { CreateHistogram(imageAccessor, rect) };
            }
            else if (PixelHelper.GetIsInteger(type))
            {
                // Integer types size every channel array from their maximum value, while float and
                // complex types keep 255.
                valueRange = (int)PixelHelper.GetMaxValue(type);
            }

            ulong[][] histogram = new ulong[4][];
            histogram[0] = new ulong[valueRange + 1];
            histogram[1] = new ulong[valueRange + 1];
            histogram[2] = new ulong[valueRange + 1];
            // Slot 3 is allocated only in the 8-bit path below that is not three-component.
            histogram[3] = null;

            byte[] pixelData = new byte[scanWidth * rect.Height];

            // Pixels are requested in their own type, so the channels stay interleaved in the
            // buffer as the component routines expect.
            imageAccessor.CopyPixelsToArray(null, new Int32Rect(), pixelData, scanWidth, 0, type, rect, new Int32Rect(), null, BoundsOrigin.Absolute);

            fixed (byte* pData = pixelData)
            {
                switch (pixelType)
                {
                    case PixelType.Gray8:
                        // A three-component 8-bit image goes through HistogramBgr24. Any other
                        // count of 8-bit components goes through HistogramBgra32, which needs slot
                        // 3 filled first.
                        if (componentCount == 3)
                        {
                            HistogramBgr24(new System.IntPtr(pData), histogram, pixelData.Length, null);
                        }
                        else
                        {
                            histogram[3] = new ulong[valueRange + 1];
                            HistogramBgra32(new System.IntPtr(pData), histogram, pixelData.Length, null);
                        }
                        break;
                    case PixelType.Gray16:
                        // 16-bit images are always split three ways by HistogramBgr48.
                        HistogramBgr48(new System.IntPtr(pData), histogram, pixelData.Length, null);
                        break;
                    case PixelType.Gray32Float:
                        //Detect min max of the data!
                        float[] min = new float[] { float.MaxValue, float.MaxValue, float.MaxValue };
                        float[] max = new float[] { float.MinValue, float.MinValue, float.MinValue };
                        // The pixel count is the number of floats divided by 3, and under
                        // Bgr96Float the three-element min and max receive the extremes of each
                        // channel.
                        PixelConverter.GetPixelsMinMax(new System.IntPtr(pData), pixelData.Length / sizeof(Gray32FloatPixel) / 3, PixelType.Bgr96Float, ref min, ref max);

                        // One range shared by all channels keeps their histograms on the same
                        // scale. Channel minima 0, -1 and 2 with maxima 10, 5 and 9 give range 11,
                        // offset 1 and factor 255 / 11.
                        float range = System.Math.Max(System.Math.Max(max[0], max[1]), max[2]) - System.Math.Min(System.Math.Min(min[0], min[1]), min[2]);
                        float offset = -System.Math.Min(System.Math.Min(min[0], min[1]), min[2]);
                        if (range == 0)
                        {
                            range = 2;
                            // Adding 1 to -min gives the same offset, 1 - min, as in
                            // CreateHistogram, so a flat image lands in bin 128 of every channel.
                            offset += 1;
                        }

                        float fac = (float)valueRange / range;
                        HistogramBgr96Float(new System.IntPtr(pData), histogram, pixelData.Length, fac, offset, false);
                        break;
                    case PixelType.Gray64ComplexFloat:
                        //Detect min max of the data!
                        float min2 = float.MaxValue;
                        float max2 = float.MinValue;
                        int count = pixelData.Length / sizeof(Bgr192ComplexFloatPixel);
                        Bgr192ComplexFloatPixel* fptr = (Bgr192ComplexFloatPixel*)pData;
                        for (int i = 0; i < count; i++)
                        {
                            // Abs() of a complex BGR pixel gives three float values. One minimum
                            // and one maximum over all of them set a single scale for the three
                            // channels.
                            Bgr96FloatPixel val = fptr[i].Abs();
                            if (val.Blue < min2)
                            {
                                min2 = val.Blue;
                            }
                            if (val.Green < min2)
                            {
                                min2 = val.Green;
                            }
                            if (val.Red < min2)
                            {
                                min2 = val.Red;
                            }
                            if (val.Blue > max2)
                            {
                                max2 = val.Blue;
                            }
                            if (val.Green > max2)
                            {
                                max2 = val.Green;
                            }
                            if (val.Red > max2)
                            {
                                max2 = val.Red;
                            }
                        }

                        // The same flat-image guard and scaling as the other cases: the smallest
                        // value maps to bin 0 and the largest to valueRange.
                        float range2 = max2 - min2;
                        float offset2 = -min2;
                        if (range2 == 0)
                        {
                            range2 = 2;
                            offset2 = 1 - min2;
                        }
                        float fac2 = (float)valueRange / range2;

                        // Absolute mode bins the three magnitudes into slots 0 to 2, and slot 3
                        // stays null.
                        HistogramBgr192ComplexFloat(new System.IntPtr(pData), histogram, pixelData.Length, fac2, offset2, true);

                        break;
                }
            }
            return histogram;
        }


        /// <summary>
        /// Works like CreateRgbComponentHistogram but allocates the fourth array up front. With
        /// more than one component, all four returned slots are non-null arrays. Paths that fill
        /// only three channels leave slot 3 all zero.
        /// </summary>
        public static unsafe ulong[][] CreateIRGBComponentHistogram(ImageAccessor imageAccessor, Int32Rect rect)
        {
            PixelType type = imageAccessor.PixelType;
            PixelType pixelType = PixelHelper.GetComponentPixelType(type);
            bool isComplex = PixelHelper.IsComplex(type);
            int componentCount = PixelHelper.GetComponentCount(type);
            int scanWidth = rect.Width * PixelHelper.GetBytesPerPixel(type);
            int valueRange = 255;
            if (isComplex)
            {
                pixelType = PixelType.Gray64ComplexFloat;
                if (componentCount == 2)
                {
                    componentCount = 1;
                }
                if (componentCount > 3)
                {
                    componentCount = 3;
                }
            }

            if (componentCount == 1)
            {
                return new ulong[][] { CreateHistogram(imageAccessor, rect) };
            }
            else if (PixelHelper.GetIsInteger(type))
            {
                valueRange = (int)PixelHelper.GetMaxValue(type);
            }

            ulong[][] histogram = new ulong[4][];
            histogram[0] = new ulong[valueRange + 1];
            histogram[1] = new ulong[valueRange + 1];
            histogram[2] = new ulong[valueRange + 1];
            // Allocated before the switch, so HistogramBgra32 needs no extra preparation and the
            // three-channel paths leave this array at zero.
            histogram[3] = new ulong[valueRange + 1];

            byte[] pixelData = new byte[scanWidth * rect.Height];

            imageAccessor.CopyPixelsToArray(null, new Int32Rect(), pixelData, scanWidth, 0, type, rect, new Int32Rect(), null, BoundsOrigin.Absolute);

            fixed (byte* pData = pixelData)
            {
                switch (pixelType)
                {
                    case PixelType.Gray8:
                        // The same choice between the three-byte and four-byte 8-bit routines as
                        // in CreateRgbComponentHistogram.
                        if (componentCount == 3)
                        {
                            HistogramBgr24(new System.IntPtr(pData), histogram, pixelData.Length, null);
                        }
                        else
                        {
                            HistogramBgra32(new System.IntPtr(pData), histogram, pixelData.Length, null);
                        }
                        break;
                    case PixelType.Gray16:
                        HistogramBgr48(new System.IntPtr(pData), histogram, pixelData.Length, null);
                        break;
                    case PixelType.Gray32Float:
                        //Detect min max of the data!
                        float[] min = new float[] { float.MaxValue, float.MaxValue, float.MaxValue };
                        float[] max = new float[] { float.MinValue, float.MinValue, float.MinValue };
                        PixelConverter.GetPixelsMinMax(new System.IntPtr(pData), pixelData.Length / sizeof(Gray32FloatPixel) / 3, PixelType.Bgr96Float, ref min, ref max);

                        // The same shared-scale computation as in CreateRgbComponentHistogram: one
                        // range and offset over all three channel extremes.
                        float range = System.Math.Max(System.Math.Max(max[0], max[1]), max[2]) - System.Math.Min(System.Math.Min(min[0], min[1]), min[2]);
                        float offset = -System.Math.Min(System.Math.Min(min[0], min[1]), min[2]);
                        if (range == 0)
                        {
                            range = 2;
                            offset += 1;
                        }

                        float fac = (float)valueRange / range;

                        HistogramBgr96Float(new System.IntPtr(pData), histogram, pixelData.Length, fac, offset, false);
                        break;
                    case PixelType.Gray64ComplexFloat:
                        //Detect min max of the data!
                        float min2 = float.MaxValue;
                        float max2 = float.MinValue;
                        int count = pixelData.Length / sizeof(Bgr192ComplexFloatPixel);
                        Bgr192ComplexFloatPixel* fptr = (Bgr192ComplexFloatPixel*)pData;
                        for (int i = 0; i < count; i++)
                        {
                            Bgr96FloatPixel val = fptr[i].Abs();
                            if (val.Blue < min2)
                            {
                                min2 = val.Blue;
                            }
                            if (val.Green < min2)
                            {
                                min2 = val.Green;
                            }
                            if (val.Red < min2)
                            {
                                min2 = val.Red;
                            }
                            if (val.Blue > max2)
                            {
                                max2 = val.Blue;
                            }
                            if (val.Green > max2)
                            {
                                max2 = val.Green;
                            }
                            if (val.Red > max2)
                            {
                                max2 = val.Red;
                            }
                        }

                        //convert data!
                        float range2 = max2 - min2;
                        float offset2 = -min2;
                        if (range2 == 0)
                        {
                            range2 = 2;
                            offset2 = 1 - min2;
                        }
                        float fac2 = ((float)valueRange) / range2;

                        // Magnitudes go to slots 0 to 2, and the pre-allocated slot 3 stays zero
                        // in this path.
                        HistogramBgr192ComplexFloat(new System.IntPtr(pData), histogram, pixelData.Length, fac2, offset2, true);

                        break;
                }
            }
            // Slot 3 holds counts only when the image went through HistogramBgra32, and is zero
            // otherwise.
            return histogram;
        }
    }


    // @endcond
}
