/*
 * Fills the border area around the valid pixels of 2D and 3D image buffers. It can mirror or
 * extend edge data, write a constant (zero, the type maximum or a mean), or fade edge data toward
 * zero or a mean along a cosine ramp. The Execute overloads work out how many border pixels, rows
 * or slices still need filling, clamp those counts, get fill values from GetFillValues and hand
 * the work to FillMem or MeanRollMem; the 3D overload runs the 2D overload on each slice before it
 * fills along z. CheckBorder belongs before Execute, since GetFillValues reads the statistics that
 * CheckBorder requires. FillBorderReflect separately mirrors any raw strided buffer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Primitives;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary type='Class' >
    /// Provides methods to fill borders according to <see cref="Image3dBorder"/> or <see cref="Image2dBorder"/>.
    /// </summary>
    public class FillBorders
    {
        /// <summary type='M' >
        /// Executes the border fill on an 3d image.
        /// </summary>
        /// <param name="image">The 3d image whose border should be filled.</param>
        /// <param name="copiedBox">The area, that was copied.</param>
        /// <param name="validBox">The valid area in the buffer.</param>
        /// <param name="onlyZ">Only fill the z-border (no mosaic mode).</param>
        public static void Execute(Image3dData image, Int32Box copiedBox, Int32Box validBox, bool onlyZ)
        {
            // When onlyZ is false, the x/y borders of every slice are filled first, so the slices
            // that the z modes below copy from already have filled side borders.
            if (onlyZ == false)
            {
                // Only slices 0 to Depth-1 are visited, so the front and back border slices get
                // their side borders by the whole-slice copies below, not here.
                for (int sliceIndex = 0; sliceIndex < image.Depth; sliceIndex++)
                {
                    // BoxSlice reduces both boxes to their x/y rectangle, so each slice uses the
                    // same side border counts.
                    Execute(image.GetImage2dDataSlice(sliceIndex), copiedBox.BoxSlice, validBox.BoxSlice);
                }
            }  
            
            // The front count is how far the valid area starts after the copied area along z,
            // capped at TotalDepth-1. A negative result means the copied area starts inside the
            // valid data, and the clamp further down turns it into 0.
            int borderSizeFront  = Math.Min(image.TotalDepth - 1, validBox.Z - copiedBox.Z);
            // The back count is how far the copied area extends past the end of the valid area.
            // For example, copied Z 0 Depth 10 and valid Z 0 Depth 8 give 2 slices to fill at the
            // back.
            int borderSizeBack = Math.Min(image.TotalDepth - 1, (copiedBox.Z + copiedBox.Depth) - (validBox.Z + validBox.Depth));

            // copiedZ and copiedBack are offsets from the image's first and last slice to the
            // point where filling starts. They stay 0 when the matching side needs no fill, so
            // every slice index below starts at the image edge.
            int copiedZ = 0;
            int copiedBack = 0;

            if (borderSizeFront > 0)
            {
                // copiedZ is the number of front border slices that already hold copied data. With
                // border.front 4 and borderSizeFront 1, copiedZ is 3, so the first valid slice
                // sits at index -3 and only slice -4 is written.
                copiedZ = image.border.front - borderSizeFront;
            }

            if (borderSizeBack > 0)
            {
                // copiedBack is the number of back border slices, counted from slice Depth, that
                // already hold data, so the fill starts at slice Depth + copiedBack.
                copiedBack = image.border.back - borderSizeBack;

                // Reflect, Repeat, Continue and Periodic read slices that already exist, so the
                // back count is capped to stay inside the buffer.
                if (GetRequireInsideData(image.border))
                {
                    // front + copiedBack + Depth - 1 is how many slices lie between the buffer's
                    // first slice and the back mirror slice. With front 2, copiedBack 0 and Depth
                    // 3, at most 4 back slices are reflected, and the last of them reads slice -2.
                    borderSizeBack = Math.Min(borderSizeBack, image.border.front + copiedBack + image.Depth - 1);
                }
            }

            // Both counts are clamped to the range 0 to the border size on that side. A negative
            // count would make GetCosineBuffer allocate a negative-length array, and a count above
            // the border size would write past the buffer.
            borderSizeFront = Math.Min(Math.Max(0, borderSizeFront), image.border.front);
            borderSizeBack = Math.Min(Math.Max(0, borderSizeBack), image.border.back);
            // For Reflect, Continue and CosineZero this yields an array of zeros. GrayMean and
            // CosineMean read relatedData, which must be a histogram collection, a double or a
            // double array, as CheckBorder demands.
            float[] fillValues = GetFillValues(image.PixelType, image.border.Mode, image.border.relatedData);
           
            // Each mode fills the front slices with negative indices and the back slices from
            // Depth upward. Both are shifted by the offsets above, so existing border data is left
            // as it is.
            switch (image.border.Mode)
            {
                case BorderMode.Reflect:
                    {
                    // Mirrors the front border around slice -copiedZ without repeating that slice.
                    // For example, i = 1 copies slice 1 - copiedZ into slice -1 - copiedZ.
                    for (int i = 1; i <= borderSizeFront; i++)
                    {
                        // The image accepts negative slice indices, which address the front border
                        // slices that lie before slice 0.
                        Image2dData image2dSlice1 = image.GetImage2dDataSlice(-i  - copiedZ);
                        Image2dData image2dSlice2 = image.GetImage2dDataSlice(i - copiedZ);
                        CopyPrimitives.Copy(image2dSlice2.GetDataBuffer(), image2dSlice1.GetDataBuffer(), image2dSlice1.BufferSize);
                    }

                    // The back mirror slice is Depth - 1 + copiedBack. Slice Depth + j gets slice
                    // Depth - 2 - j (both shifted by copiedBack), so with Depth 5 slice 5 gets 3
                    // and slice 6 gets 2. The start counter is only advanced, never read.
                    int start = 0;
                    int startSource = image.Depth - 2;
                    int index = image.Depth;
                    while (index < image.Depth + borderSizeBack)
                    {
                        Image2dData image2dSlice1 = image.GetImage2dDataSlice(index + copiedBack);
                        Image2dData image2dSlice2 = image.GetImage2dDataSlice(startSource + copiedBack);
                        CopyPrimitives.Copy(image2dSlice2.GetDataBuffer(), image2dSlice1.GetDataBuffer(), image2dSlice1.BufferSize);
                        start++;
                        startSource--;
                        index++;
                    }

                    break;
                    }
                // Continue copies the nearest valid slice into each border slice: slice -copiedZ
                // at the front and slice Depth - 1 + copiedBack at the back.
                case BorderMode.Continue:
                    {
                        for (int i = 1; i <= borderSizeFront; i++)
                        {
                            Image2dData image2dSlice1 = image.GetImage2dDataSlice(-i - copiedZ);
                            // Every front border slice gets a copy of the first valid slice.
                            Image2dData image2dSlice2 = image.GetImage2dDataSlice(-copiedZ);
                            CopyPrimitives.Copy(image2dSlice2.GetDataBuffer(), image2dSlice1.GetDataBuffer(), image2dSlice1.BufferSize);
                        }

                        int start = 0;
                        int startSource = image.Depth - 2;
                        int index = image.Depth;

                        while (index < image.Depth + borderSizeBack)
                        {
                            Image2dData image2dSlice1 = image.GetImage2dDataSlice(index + copiedBack);
                            // The source slice does not change inside the loop, so every back
                            // border slice becomes an equal copy of the last valid slice.
                            CopyPrimitives.Copy(image.GetImage2dDataSlice((image.Depth + copiedBack) - 1).GetDataBuffer(), image2dSlice1.GetDataBuffer(), image2dSlice1.BufferSize);
                            start++;
                            startSource--;
                            index++;
                        }

                        break;
                    }
                case BorderMode.Zero:
                case BorderMode.GrayMax:
                case BorderMode.GrayMean:
                    // Zero, GrayMax and GrayMean differ only in fillValues. Every front slice and
                    // back slice is set to those component values.
                    for (int i = 1; i <= borderSizeFront; i++)
                    {
                        Image2dData image2dSlice1 = image.GetImage2dDataSlice(-i - copiedZ);
                        // BufferSize is a byte count, and the IntPtr overload of FillMem divides
                        // it by the bytes per pixel to get the pixel count.
                        FillMem(image2dSlice1.GetDataBuffer(), fillValues, image2dSlice1.BufferSize, image2dSlice1.PixelType);
                    }

                    // s counts the filled back slices, and index3 walks outward from slice Depth.
                    int s = 0;
                    int index3 = image.Depth;

                    while (s < borderSizeBack)
                    {
                        Image2dData image2dSlice1 = image.GetImage2dDataSlice(index3 + copiedBack);
                        FillMem(image2dSlice1.GetDataBuffer(), fillValues, image2dSlice1.BufferSize, image2dSlice1.PixelType);
                        s++;
                        index3++;
                    }

                    break;
                case BorderMode.CosineZero:
                case BorderMode.CosineMean:
                    {
                        // The first valid slice is the source of the whole front ramp. Each border
                        // slice is that slice faded toward fillValues by the weight for its
                        // distance.
                        Image2dData image2dSlice1 = image.GetImage2dDataSlice(-copiedZ);
                        // GetCosineBuffer returns weights that rise toward 1, so index
                        // borderSizeFront - i gives weight 1 to the nearest slice (i = 1) and the
                        // smallest weight to the outermost. With 2 slices the weights are 1 and
                        // 0.5.
                        var  cosineLeftFront = GetCosineBuffer(borderSizeFront);

                        for (int i = 1; i <= borderSizeFront; i++)
                        {
                            Image2dData image2dSlice2 = image.GetImage2dDataSlice(-i - copiedZ);

                            // MeanRollMem computes (source - mean) * weight + mean for each
                            // component. With weight 1 this copies the slice, and as the weight
                            // falls the value moves toward the mean, or toward zero for CosineZero
                            // whose fill values are all zero.
                            MeanRollMem(image2dSlice1.GetDataBuffer(), image2dSlice2.GetDataBuffer(), cosineLeftFront[borderSizeFront - i], image2dSlice2.BufferSize, image.PixelType, fillValues);
                        }

                        // The back ramp uses the last valid slice, Depth - 1 + copiedBack, as its
                        // source.
                        image2dSlice1 = image.GetImage2dDataSlice((image.Depth + copiedBack) - 1);
                        var  cosineRightFront = GetCosineBuffer(borderSizeBack);

                        int i2 = 1;
                        int index = image.Depth;

                        while (i2 <= borderSizeBack)
                        {
                            Image2dData image2dSlice2 = image.GetImage2dDataSlice(index + copiedBack);
                            // Like the front, back slice Depth + i2 - 1 uses weight
                            // cosineRightFront[borderSizeBack - i2], so the slice next to the data
                            // keeps its values unchanged.
                            MeanRollMem(image2dSlice1.GetDataBuffer(), image2dSlice2.GetDataBuffer(), cosineRightFront[borderSizeBack - i2], image2dSlice2.BufferSize, image.PixelType, fillValues);
                            i2++;
                            index++;
                        }

                        break;
                    }
                // Periodic and any mode not listed throw ArgumentException, after the slice fills
                // above may already have changed the buffer.
                case BorderMode.Periodic :
                   throw new ArgumentException("This border mode is not yet implemented");
                // None leaves the z borders untouched, but the per-slice fill above has still run
                // when onlyZ is false.
                case BorderMode.None:
                    break;
                default:
                    throw new ArgumentException("This border mode is not yet implemented");
            }
                        
        }

        /// <summary type='M' >
        /// Executes the border fill on an 2d image.
        /// </summary>
        /// <param name="image">The 2d image whose border should be filled.</param>
        /// <param name="copiedRectangle">The area, that was copied.</param>
        /// <param name="validRectangle">The valid area in the buffer.</param>
        public static unsafe void Execute(Image2dData image, Int32Rect copiedRectangle, Int32Rect validRectangle)
        {
            //calculate borders
            int l_bl = Math.Min(image.TotalWidth - 1, validRectangle.X - copiedRectangle.X);
            // The four counts are the unfilled border widths on each side, found as the distance
            // between the copied and valid rectangles. The left and right counts are capped at
            // TotalWidth-1 and the top and bottom counts at TotalHeight-1. A negative value means
            // the copied area starts inside the valid data on that side, and the clamp below makes
            // it 0.
            int t_bl = Math.Min(image.TotalHeight - 1, validRectangle.Y - copiedRectangle.Y);
            // The right count is how far the copied rectangle reaches past the valid rectangle's
            // right edge. For example, copied X 0 Width 12 and valid X 0 Width 10 give 2 columns
            // to fill.
            int r_bl = Math.Min(image.TotalWidth - 1, (copiedRectangle.X + copiedRectangle.Width) - (validRectangle.X + validRectangle.Width));
            int b_bl = Math.Min(image.TotalHeight - 1, (copiedRectangle.Y + copiedRectangle.Height) - (validRectangle.Y + validRectangle.Height));

            //calculate if more data needs to be copied
            int l_cor = 0, r_cor = 0;
            if (l_bl > 0)
            {
                // l_cor is the number of left border columns that already hold copied data. The
                // fill starts at column -l_cor, which is the mirror or source column.
                l_cor = image.border.left - l_bl;
            }

            if (r_bl > 0)
            {
                // r_cor is the number of right border columns past column width-1 that already
                // hold data, so the right fill starts at column width + r_cor.
                r_cor = image.border.right - r_bl;

                if (GetRequireInsideData(image.border))
                {
                    // For modes that read existing pixels, the right count is capped at the pixels
                    // between the left end of the buffer and the mirror column. With left 2, r_cor
                    // 0 and width 4, at most 5 columns are reflected, and the last of them reads
                    // column -2.
                    r_bl = Math.Min(r_bl, image.border.left + r_cor + image.width - 1);
                }
            }

            // The same offset and cap logic is applied to rows. t_cor and b_cor shift the first
            // top row and bottom row that get filled.
            int t_cor = 0, b_cor = 0;
            if (t_bl > 0)
            {
                t_cor = image.border.top - t_bl;
            }

            if (b_bl > 0)
            {
                b_cor = image.border.bottom - b_bl;

                if (GetRequireInsideData(image.border))
                {
                    // Caps the bottom count so that the reflected source row height - 2 - j +
                    // b_cor never goes above row -top.
                    b_bl = Math.Min(b_bl, image.border.top + b_cor + image.height - 1);
                }
            }

            // Clamps all four counts to the range 0 to their border size, for the same reasons as
            // in the 3D overload.
            b_bl = Math.Min(Math.Max(0, b_bl), image.border.bottom);
            t_bl = Math.Min(Math.Max(0, t_bl), image.border.top);
            l_bl = Math.Min(Math.Max(0, l_bl), image.border.left);
            r_bl = Math.Min(Math.Max(0, r_bl), image.border.right);
           
            //adjust variables
            int  line_bl = t_bl == 0 ? -image.border.top : -t_cor;
            // The side fill runs over rows line_bl to line_br-1. When no top rows are filled, the
            // side loop covers every top border row itself, because no later full-row copy will
            // overwrite them. Otherwise it starts at row -t_cor, and the top copies below then
            // bring the side pixels into the corners. The bottom bound works the same way.
            int line_br = b_bl == 0 ? image.height + image.border.bottom : image.height + b_cor;
            // total_width is the pixel count of a padded row, used when the top and bottom fills
            // write whole rows including both side borders.
            int total_width = image.width + image.border.left + image.border.right;

            // These byte widths step from a row's first image pixel back to the start of its left
            // border, so row copies span the full padded row.
            int total_byte_width_left = image.border.left * image.GetBytesPerPixel();
            int total_byte_width_right = image.border.right * image.GetBytesPerPixel();

            // The fill values are computed once and shared by every row and side.
            float[] fillValues = GetFillValues(image.PixelType, image.border.Mode, image.border.relatedData);
            
            // The code reads dataLines as a table of row pointers. It indexes the table with
            // negative rows for the top border and moves back from each pointer to reach the left
            // border, which assumes the table is anchored at image row 0 and each row pointer at
            // image column 0.
            byte** pBuff = (byte**)image.dataLines;

            // In each mode the left and right borders are filled row by row first, and then the
            // top and bottom rows are written as whole padded rows, so the corners come from side
            // pixels that are already filled.
            switch (image.border.Mode)
            {
                case BorderMode.Reflect:
                    {
                    // The pixel type chooses the pointer type, so that pointer arithmetic moves by
                    // whole pixels. Every branch runs the same mirror steps.
                    for (int i = line_bl; i < line_br; i++)
                    {
                        if (image.PixelType == PixelType.Gray8)
                        {
                            // bPtr points at the left mirror column -l_cor. Column -l_cor - k gets
                            // column -l_cor + k, and the mirror column itself is not repeated.
                            byte* bPtr = (&((byte*)(*(pBuff + i)))[-l_cor]);

                            // For example, with l_cor 1 and l_bl 2, columns -2 and -3 get columns
                            // 0 and 1.
                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = *(bPtr + k);
                            }

                            // bPtr is moved r_cor pixels right, which puts the right mirror column
                            // at bPtr + width - 1.
                            bPtr = (&((byte*)(*(pBuff + i)))[r_cor]);
                            int start = 0;
                            // Pixel bPtr + width + j gets bPtr + width - 2 - j. With width 10 and
                            // r_cor 2, column 12 gets column 10 and column 13 gets column 9,
                            // mirrored around column 11.
                            int startSource = image.width - 2;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = *(bPtr + startSource);
                                start++;
                                startSource--;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Gray16)
                        {
                            // Same mirror as the byte branch, using 16-bit gray pixels.
                            Gray16Pixel* bPtr = (&((Gray16Pixel*)(*(pBuff + i)))[-l_cor]);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = *(bPtr + k);
                            }

                            bPtr = (&((Gray16Pixel*)(*(pBuff + i)))[r_cor]);
                            int start = 0;
                            int startSource = image.width - 2;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = *(bPtr + startSource);
                                start++;
                                startSource--;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Gray32Float)
                        {
                            // Same mirror, using float gray pixels.
                            Gray32FloatPixel* bPtr = (&((Gray32FloatPixel*)(*(pBuff + i)))[-l_cor]);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = *(bPtr + k);
                            }

                            bPtr = (&((Gray32FloatPixel*)(*(pBuff + i)))[r_cor]);
                            int start = 0;
                            int startSource = image.width - 2;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = *(bPtr + startSource);
                                start++;
                                startSource--;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Gray64ComplexFloat)
                        {
                            // Same mirror, using complex float gray pixels.
                            Gray64ComplexFloatPixel* bPtr = (&((Gray64ComplexFloatPixel*)(*(pBuff + i)))[-l_cor]);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = *(bPtr + k);
                            }

                            bPtr = (&((Gray64ComplexFloatPixel*)(*(pBuff + i)))[r_cor]);
                            int start = 0;
                            int startSource = image.width - 2;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = *(bPtr + startSource);
                                start++;
                                startSource--;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Bgr24)
                        {
                            // Same mirror, using 3-byte color pixels.
                            Bgr24Pixel* bPtr = (&((Bgr24Pixel*)(*(pBuff + i)))[-l_cor]);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = *(bPtr + k);
                            }

                            bPtr = (&((Bgr24Pixel*)(*(pBuff + i)))[r_cor]);
                            int start = 0;
                            int startSource = image.width - 2;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = *(bPtr + startSource);
                                start++;
                                startSource--;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Bgra32)
                        {
                            // Same mirror, using 4-byte color pixels, with the alpha channel
                            // included.
                            Bgra32Pixel* bPtr = (&((Bgra32Pixel*)(*(pBuff + i)))[-l_cor]);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = *(bPtr + k);
                            }

                            bPtr = (&((Bgra32Pixel*)(*(pBuff + i)))[r_cor]);
                            int start = 0;
                            int startSource = image.width - 2;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = *(bPtr + startSource);
                                start++;
                                startSource--;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Bgr48)
                        {
                            // Same mirror, using 48-bit color pixels.
                            Bgr48Pixel* bPtr = (&((Bgr48Pixel*)(*(pBuff + i)))[-l_cor]);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = *(bPtr + k);
                            }

                            bPtr = (&((Bgr48Pixel*)(*(pBuff + i)))[r_cor]);
                            int start = 0;
                            int startSource = image.width - 2;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = *(bPtr + startSource);
                                start++;
                                startSource--;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Bgr96Float)
                        {
                            // Same mirror, using float color pixels.
                            Bgr96FloatPixel* bPtr = (&((Bgr96FloatPixel*)(*(pBuff + i)))[-l_cor]);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = *(bPtr + k);
                            }

                            bPtr = (&((Bgr96FloatPixel*)(*(pBuff + i)))[r_cor]);
                            int start = 0;
                            int startSource = image.width - 2;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = *(bPtr + startSource);
                                start++;
                                startSource--;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Bgr192ComplexFloat)
                        {
                            // Same mirror, using complex float color pixels.
                            Bgr192ComplexFloatPixel* bPtr = (&((Bgr192ComplexFloatPixel*)(*(pBuff + i)))[-l_cor]);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = *(bPtr + k);
                            }

                            bPtr = (&((Bgr192ComplexFloatPixel*)(*(pBuff + i)))[r_cor]);
                            int start = 0;
                            int startSource = image.width - 2;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = *(bPtr + startSource);
                                start++;
                                startSource--;
                                index++;
                            }
                        }
                    }

                    // Moves the row table to row -t_cor, the top mirror row, so the offsets k and
                    // -k below are measured from it.
                    pBuff = (byte**)((byte**)image.dataLines + (-t_cor));

                    for (int k = 1; k <= t_bl; k++)
                    {
                        // Row k above the mirror row is copied whole, with both side borders, into
                        // row -k. The first argument is the source, so with t_cor 0 row -1 gets
                        // row 1.
                        CopyPrimitives.Copy((byte*)((*(pBuff + k))) - total_byte_width_left, (byte*)((*(pBuff + -k))) - total_byte_width_left, image.GetBytesPerLine() + total_byte_width_left + total_byte_width_right);
                    }

                    // Moves the row table down by b_cor, so the bottom mirror row becomes row
                    // height - 1.
                    pBuff = (byte**)((byte**)image.dataLines + (b_cor));

                    // Row height + j gets row height - 2 - j. With height 8, row 8 gets row 6 and
                    // row 9 gets row 5.
                    int start2 = 0;
                    int startSource2 = image.height - 2;
                    int index2 = image.height;

                    while (start2 < b_bl)
                    {
                        // Each copy spans the whole padded row, so the side borders filled above
                        // are mirrored into the bottom corners.
                        CopyPrimitives.Copy((byte*)((*(pBuff + startSource2))) - total_byte_width_left, (byte*)((*(pBuff + index2))) - total_byte_width_left, image.GetBytesPerLine() + total_byte_width_left + total_byte_width_right);
                        start2++;
                        startSource2--;
                        index2++;
                    }

                    break;
                    }
                case BorderMode.Continue:
                    {
                    // Continue copies the edge pixel of each row outward. The left reference is
                    // column -l_cor and the right reference is column width - 1 + r_cor.
                    for (int i = line_bl; i < line_br; i++)
                    {
                        if (image.PixelType == PixelType.Gray8)
                        {
                            byte* bPtr = (&((byte*)(*(pBuff + i)))[-l_cor]);
                            // The reference is read before the loop, so every left border pixel
                            // gets the same value.
                            byte refVal = *(bPtr);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = refVal;
                            }

                            bPtr = (&((byte*)(*(pBuff + i)))[r_cor]);
                            // r_cor was already added to bPtr, so this is the last pixel that
                            // holds data on the right.
                            refVal = *(bPtr + image.width - 1);

                            int start = 0;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = refVal;
                                start++;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Gray16)
                        {
                            Gray16Pixel* bPtr = (&((Gray16Pixel*)(*(pBuff + i)))[-l_cor]);
                            Gray16Pixel refVal = *(bPtr);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = refVal;
                            }

                            bPtr = (&((Gray16Pixel*)(*(pBuff + i)))[r_cor]);
                            refVal = *(bPtr + image.width - 1);
                            int start = 0;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = refVal;
                                start++;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Gray32Float)
                        {
                            Gray32FloatPixel* bPtr = (&((Gray32FloatPixel*)(*(pBuff + i)))[-l_cor]);
                            Gray32FloatPixel refVal = *(bPtr);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = refVal;
                            }

                            bPtr = (&((Gray32FloatPixel*)(*(pBuff + i)))[r_cor]);
                            refVal = *(bPtr + image.width - 1);
                            int start = 0;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = refVal;
                                start++;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Gray64ComplexFloat)
                        {
                            Gray64ComplexFloatPixel* bPtr = (&((Gray64ComplexFloatPixel*)(*(pBuff + i)))[-l_cor]);
                            Gray64ComplexFloatPixel refVal = *(bPtr);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = refVal;
                            }

                            bPtr = (&((Gray64ComplexFloatPixel*)(*(pBuff + i)))[r_cor]);
                            refVal = *(bPtr + image.width - 1);
                            int start = 0;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = refVal;
                                start++;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Bgr24)
                        {
                            Bgr24Pixel* bPtr = (&((Bgr24Pixel*)(*(pBuff + i)))[-l_cor]);
                            Bgr24Pixel refVal = *(bPtr);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = refVal;
                            }

                            bPtr = (&((Bgr24Pixel*)(*(pBuff + i)))[r_cor]);
                            refVal = *(bPtr + image.width - 1);
                            int start = 0;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = refVal;
                                start++;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Bgra32)
                        {
                            Bgra32Pixel* bPtr = (&((Bgra32Pixel*)(*(pBuff + i)))[-l_cor]);
                            Bgra32Pixel refVal = *(bPtr);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = refVal;
                            }

                            bPtr = (&((Bgra32Pixel*)(*(pBuff + i)))[r_cor]);
                            refVal = *(bPtr + image.width - 1);
                            int start = 0;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = refVal;
                                start++;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Bgr48)
                        {
                            Bgr48Pixel* bPtr = (&((Bgr48Pixel*)(*(pBuff + i)))[-l_cor]);
                            Bgr48Pixel refVal = *(bPtr);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = refVal;
                            }

                            bPtr = (&((Bgr48Pixel*)(*(pBuff + i)))[r_cor]);
                            refVal = *(bPtr + image.width - 1);
                            int start = 0;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = refVal;
                                start++;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Bgr96Float)
                        {
                            Bgr96FloatPixel* bPtr = (&((Bgr96FloatPixel*)(*(pBuff + i)))[-l_cor]);
                            Bgr96FloatPixel refVal = *(bPtr);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = refVal;
                            }

                            bPtr = (&((Bgr96FloatPixel*)(*(pBuff + i)))[r_cor]);
                            refVal = *(bPtr + image.width - 1);
                            int start = 0;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = refVal;
                                start++;
                                index++;
                            }
                        }
                        else if (image.PixelType == PixelType.Bgr192ComplexFloat)
                        {
                            Bgr192ComplexFloatPixel* bPtr = (&((Bgr192ComplexFloatPixel*)(*(pBuff + i)))[-l_cor]);
                            Bgr192ComplexFloatPixel refVal = *(bPtr);

                            for (int k = 1; k <= l_bl; k++)
                            {
                                *(bPtr - k) = refVal;
                            }

                            bPtr = (&((Bgr192ComplexFloatPixel*)(*(pBuff + i)))[r_cor]);
                            refVal = *(bPtr + image.width - 1);
                            int start = 0;
                            int index = image.width;

                            while (start < r_bl)
                            {
                                *(bPtr + index) = refVal;
                                start++;
                                index++;
                            }
                        }
                    }

                    // Every top border row gets a full-row copy of row -t_cor, the first row that
                    // holds data.
                    pBuff = (byte**)((byte**)image.dataLines + (-t_cor));

                    for (int k = 1; k <= t_bl; k++)
                    {
                        // The source is always *pBuff, the row at offset zero, so the loop sets
                        // every top row to the same content.
                        CopyPrimitives.Copy((byte*)((*(pBuff))) - total_byte_width_left, (byte*)((*(pBuff + -k))) - total_byte_width_left, image.GetBytesPerLine() + total_byte_width_left + total_byte_width_right);
                    }

                    // bottom
                    pBuff = (byte**)((byte**)image.dataLines + (b_cor));

                    // startSource stays at height - 1 (after the b_cor shift), so each bottom
                    // border row copies the last row that holds data.
                    int startSource = image.height - 1;
                    int start2 = 0;
                    int index2 = image.height;

                    while (start2 < b_bl)
                    {
                        CopyPrimitives.Copy((byte*)((*(pBuff + startSource))) - total_byte_width_left, (byte*)((*(pBuff + index2))) - total_byte_width_left, image.GetBytesPerLine() + total_byte_width_left + total_byte_width_right);
                        start2++;
                        index2++;
                    }
                    
                    break;
                    }
                case BorderMode.GrayMax:
                case BorderMode.Zero:
                case BorderMode.GrayMean:
                    {
                    // width_bytes is one image row in bytes. Adding it to bptrv gives the first
                    // pixel after the image pixels, which is where the right fill starts.
                    int width_bytes = image.GetBytesPerLine();
                    int bytesPerPixel = image.GetBytesPerPixel();
                    
                    // left & right  
                    for (int i = line_bl; i < line_br; i++)
                    {
                        // The side offsets are applied by indexing the byte pointer, so l_cor and
                        // r_cor move these pointers by that many bytes.
                        byte* bptr = &((byte*)(*(pBuff + i)))[-l_cor];
                        byte* bptrv = &((byte*)(*(pBuff + i)))[r_cor];

                        // Starts l_bl pixels to the left of bptr and writes l_bl pixels, ending
                        // just before bptr.
                        FillMem(&bptr[-bytesPerPixel * l_bl], fillValues, l_bl, image.PixelType);
                        // Writes r_bl pixels starting just after the image row. The byte overload
                        // of FillMem takes its count in pixels.
                        FillMem(&bptrv[width_bytes], fillValues, r_bl, image.PixelType);
                    }

                    // top
                    pBuff = (byte**)((byte**)image.dataLines + (-t_cor));

                    for (int k = 1; k <= t_bl; k++)
                    {
                        // Each filled top row is set across its full padded width, which also
                        // covers the corner areas.
                        FillMem((byte*)((*(pBuff + -k))) - total_byte_width_left, fillValues, total_width, image.PixelType);
                    }

                    // bottom
                    pBuff = (byte**)((byte**)image.dataLines + (b_cor));

                    // Bottom rows from height onward, after the b_cor shift, are filled across the
                    // full padded width, one per step.
                    int start3 = 0;
                    int index3 = image.height;

                    while (start3 < b_bl)
                    {
                        FillMem((byte*)((*(pBuff + index3))) - total_byte_width_left, fillValues, total_width, image.PixelType);
                        start3++;
                        index3++;
                    }

                    break;
                    }
                case BorderMode.CosineZero:
                case BorderMode.CosineMean:
                    {
                    // The side ramps are built from the clamped counts. A zero count gives an
                    // empty array, so the matching MeanRollMemLeft or MeanRollMemRight call writes
                    // nothing.
                    var cosineLeftFront = GetCosineBuffer(l_bl);
                    var cosineRightFront = GetCosineBuffer(r_bl);
                    // width_left_cor is the byte offset of the last pixel in an image row.
                    // MeanRollMemRight reads that pixel and writes outward from it.
                    int width_left_cor = image.GetBytesPerLine() - image.GetBytesPerPixel();

                    for (int i = line_bl; i < line_br; i++)
                    {
                        // Source and destination are both the row's first image pixel.
                        // MeanRollMemLeft writes the ramp into the pixels before it and ignores
                        // l_cor.
                        MeanRollMemLeft((byte*)(*(pBuff + i)), (byte*)(*(pBuff + i)), cosineLeftFront, image.PixelType, fillValues);
                        // Fades the last image pixel of each row toward the fill values across the
                        // right border, with the weakest weight at the outermost pixel.
                        MeanRollMemRight((byte*)(*(pBuff + i)) + width_left_cor, (byte*)(*(pBuff + i)) + width_left_cor, cosineRightFront, image.PixelType, fillValues);
                    }

                    // The top ramp fades image row 0, including its faded side borders, into the
                    // top border rows. pBuff has not been moved in this mode.
                    var  cosineTop = GetCosineBuffer(t_bl);

                    // top
                    for (int i = 1; i <= t_bl; i++)
                    {
                       // Row -i gets row 0 weighted by cosineTop[t_bl - i], so row -1 keeps weight
                       // 1 and the outermost row gets the smallest weight.
                       MeanRollMem((byte*)(*(pBuff)) - total_byte_width_left, (byte*)((*(pBuff + -i))) - total_byte_width_left, cosineTop[t_bl - i], total_width, image.PixelType, fillValues);
                    }

                    // bottom
                    var  cosineBottom = GetCosineBuffer(b_bl);
                    int start3 = 1;
                    int index3 = image.height;

                    while (start3 <= b_bl)
                    {
                        // Every bottom border row is built from row height - 1, with weight
                        // cosineBottom[b_bl - start3] falling toward the outermost row.
                        MeanRollMem((byte*)((*(pBuff + (image.height - 1)))) - total_byte_width_left, (byte*)((*(pBuff + index3))) - total_byte_width_left, cosineBottom[b_bl - start3], total_width, image.PixelType, fillValues);
                        start3++;
                        index3++;
                    }

                    break;
                    }
                // As in the 3D overload, Periodic and unknown modes throw ArgumentException after
                // the buffer state was read but before anything is written. None writes nothing.
                case BorderMode.Periodic:
                   throw new ArgumentException("This border mode is not yet implemented");
                case BorderMode.None:
                    break;
                default:
                    throw new ArgumentException("This border mode is not yet implemented");
            }
        }

        /// <summary type='M' >
        /// Checks, wether the buffer size is large enough for the given border.
        /// </summary>
        /// <param name="border">The border to check.</param>
        /// <param name="copiedBox">The area, that was copied.</param>
        /// <param name="validBox">The valid area in the buffer.</param>
        public static void CheckBorder(Image3dBorder border, Int32Box copiedBox, Int32Box validBox)
        {
            // An empty border needs no data, so every mode passes here.
            if (border.IsEmpty)
            {
                return;
            }

            // Only Reflect needs the 3D data-extent check. Every other mode falls through to the
            // slice check.
            if (border.Mode == BorderMode.Reflect)
            {
                RequireEnoughDataForReflectiveBorder(border, copiedBox, validBox);
            }
            else
            {
                // Empty rectangles are passed because the only check that reads them is the
                // Reflect check, and the slice's mode decides whether that runs. For the mean
                // modes this checks that the slice border has statistics.
                CheckBorder(border.BorderSlice, Int32Rect.Empty, Int32Rect.Empty);
            }
        }
       
        /// <summary type='M' >
        /// Checks, wether the buffer size is large enough for the given border.
        /// </summary>
        /// <param name="border">The border to check</param>
        /// <param name="copiedRectangle">The area, that was copied.</param>
        /// <param name="validRectangle">The valid area in the buffer.</param>
        public static void CheckBorder(Image2dBorder border, Int32Rect copiedRectangle, Int32Rect validRectangle)
        {
            if (border.IsEmpty)
            {
                return;
            }

            // Reflect needs enough neighbouring data, the mean modes need statistics, and the
            // modes listed below as not implemented are rejected with NotImplementedException.
            switch (border.Mode)
            {
                case BorderMode.Reflect:
                    // Throws ImageProcessingException when the copied area plus border reaches too
                    // far past the valid area for a mirror.
                    RequireEnoughDataForReflectiveBorder(border, copiedRectangle, validRectangle);
                    break;
                case BorderMode.GrayMean:
                case BorderMode.CosineMean:
                    // Checks the slice's RelatedData ahead of time, because GetFillValues calls
                    // GetType on it and would fail on null.
                    RequireStatisticsData(border.RelatedData);
                    break;

                // Not implemented yet
                case BorderMode.Repeat:
                // These modes are rejected here even though Execute has a Continue branch, so any
                // caller that runs CheckBorder first never reaches that branch.
                case BorderMode.Continue:
                case BorderMode.ValidData:
                case BorderMode.Periodic:
                    {
                        string message = string.Format("Border mode {0} has not been implemented, yet.", border.Mode);
                        throw new NotImplementedException(message);
                    }

                // Noop modes
                case BorderMode.None:
                // These modes need no outside data. Zero and CosineZero use zeros and GrayMax uses
                // the pixel type maximum.
                case BorderMode.Zero:
                case BorderMode.GrayMax:
                case BorderMode.CosineZero:
                    break;
                default:
                    // Any mode value not listed produces ArgumentOutOfRangeException with the mode
                    // in the message.
                    string message2 = string.Format("Unknown border mode: {0}", border.Mode);
                    throw new ArgumentOutOfRangeException("border", message2);
            }
        }

        /// <summary type='M' >
        /// Gets the modified border. With this border data required for the border fill should be available.
        /// </summary>
        /// <param name="border">The border.</param>
        /// <param name="copiedRectangle">The copied rectangle.</param>
        /// <param name="validRectangle">The valid rectangle.</param>
        /// <returns>The modified border.</returns>
        public static Image2dBorder GetModifiedBorder(Image2dBorder border, Int32Rect copiedRectangle, Int32Rect validRectangle)
        {
            // Only modes that read existing pixels may need extra border data, so any other mode
            // returns the border unchanged.
            if (!GetRequireInsideData(border))
                return border;

            Image2dBorder modifiedBorder = border;
            // brdCopiedRect is the copied rectangle grown by the border on every side, which is
            // the full area the buffer will hold.
            Int32Rect brdCopiedRect = new Int32Rect(copiedRectangle.X - border.Left, copiedRectangle.Y - border.Top,
                                                    copiedRectangle.Width + border.TotalWidth, copiedRectangle.Height + border.TotalHeight);
            // borderSizeL is how many columns of the grown area lie before the valid area, capped
            // at one less than its width.
            int borderSizeL = Math.Min(brdCopiedRect.Width - 1, validRectangle.X - brdCopiedRect.X);
            int borderSizeT = Math.Min(brdCopiedRect.Height - 1, validRectangle.Y - brdCopiedRect.Y);
            // borderSizeR is measured against validRectangle.Width alone, not against X + Width.
            int borderSizeR = (brdCopiedRect.X + brdCopiedRect.Width) - validRectangle.Width;
            int borderSizeB = (brdCopiedRect.Y + brdCopiedRect.Height) - validRectangle.Height;

            int l = 0;
            int r = 0;
            // When the left excess is at least the copied width, l is the part beyond copied width
            // - 1. For example, copied width 4 and borderSizeL 6 give l = 3.
            if (borderSizeL >= copiedRectangle.Width)
            {
                l = borderSizeL - (copiedRectangle.Width - 1);
            }
            // r is set when the right excess is more than half of the grown width. With copied
            // width 4, a TotalWidth of 12 and borderSizeR 6, the check is 6 > 10, so r stays 0.
            if (borderSizeR > (copiedRectangle.Width + border.TotalWidth) - borderSizeR)
            {
                r = borderSizeR - (copiedRectangle.Width - 1);
            }

            int t = 0;
            int b = 0;
            if (borderSizeT >= copiedRectangle.Height)
            {
                t = borderSizeT - (copiedRectangle.Height - 1);
            }
            if (borderSizeB > (copiedRectangle.Height + border.TotalHeight) - borderSizeB)
            {
                b = borderSizeB - (copiedRectangle.Height - 1);
            }

            // The extra amounts are added crosswise: the right excess grows the left border and
            // the left excess grows the right border, and the same for top and bottom. A mirror on
            // one side reads data from the other side.
            modifiedBorder.left += r;
            modifiedBorder.top += b;
            modifiedBorder.right += l;
            modifiedBorder.bottom += t;
            
            return modifiedBorder;
        }

        /// <summary type='M' >
        /// Gets the modified border. With this border data required for the border fill should be available.
        /// </summary>
        /// <param name="border">The border.</param>
        /// <param name="copiedBox">The copied image area.</param>
        /// <param name="validBox">The valid image area.</param>
        /// <param name="onlyZ">Only fill the z-border (no mosaic mode).</param>
        /// <returns>The modified border.</returns>
        public static Image3dBorder GetModifiedBorder(Image3dBorder border, Int32Box copiedBox, Int32Box validBox, bool onlyZ)
        {
            // As in the 2D overload, only modes that read existing data get larger borders.
            if (!GetRequireInsideData(border))
                return border;

            Image3dBorder modifiedBorder = border;
            if (!onlyZ)
            {
                // The x/y sizes come from the 2D calculation on the slice border, but only when
                // slices also get side fills. With onlyZ they stay as given.
                Image2dBorder brdSlice = GetModifiedBorder(border.BorderSlice, copiedBox.BoxSlice, validBox.BoxSlice);
                // Only the side sizes are taken from the slice. Front, back and the other settings
                // are kept, and the z excess computed below is added to front and back.
                modifiedBorder.Left = brdSlice.left;
                modifiedBorder.Top = brdSlice.top;
                modifiedBorder.Right = brdSlice.right;
                modifiedBorder.Bottom = brdSlice.bottom;
            }

            // brdFront is the z where the copied box starts once the front border is included.
            int brdFront = copiedBox.Z - border.front;
            // copiedDepth is the depth of the copied box plus the whole z border.
            int copiedDepth = copiedBox.Depth + border.TotalDepth;
            // borderSizeF counts slices of the grown box before the valid box, capped at
            // copiedDepth - 1.
            int borderSizeF = Math.Min(copiedDepth - 1, validBox.Z - brdFront);
            // borderSizeBk is measured against validBox.Depth alone, like the right and bottom
            // counts in the 2D overload.
            int borderSizeBk = (brdFront + copiedDepth) - validBox.Depth;

            int f = 0;
            int b = 0;
            // f is the front excess beyond copied depth - 1. With copied depth 3 and borderSizeF
            // 5, f is 3.
            if (borderSizeF >= copiedBox.Depth)
            {
                f = borderSizeF - (copiedBox.Depth - 1);
            }
            // b is set only when the back excess is more than half of the grown depth.
            if (borderSizeBk > (copiedBox.Depth + border.TotalDepth) - borderSizeBk)
            {
                b = borderSizeBk - (copiedBox.Depth - 1);
            }

            // The excess is added crosswise: the back excess grows the front border and the front
            // excess grows the back border.
            modifiedBorder.front += b;
            modifiedBorder.back += f;

            return modifiedBorder;
        }

        /// <summary type='M' >
        /// Gets a value indicating whether border data is only based on image data.
        /// </summary>
        /// <param name="border">The border object.</param>
        /// <returns>A <see cref="System.Boolean"/> value.</returns>
        public static bool GetRequireInsideData(Object border)
        {
            // Any object that is neither border type keeps the mode None and returns false.
            BorderMode mode = BorderMode.None;

            if (border is Image2dBorder)
            {
                mode = ((Image2dBorder)border).Mode;
            }
            else if(border is Image3dBorder)
            {
                mode = ((Image3dBorder)border).Mode;
            }
           
            // True for the modes whose fill reads pixels already in the buffer, which means the
            // buffer must contain enough neighbouring data.
            switch (mode)
            {
                case BorderMode.Reflect:
                case BorderMode.Repeat:
                case BorderMode.Continue:
                case BorderMode.Periodic:
                    return true;
            }

            return false;
        }

        /// <summary type='M' >
        /// Gets a new <see cref="Image2dBorder"/> with strip borders, which are not part of the valid rectangle,
        /// if <see cref="Image2dBorder.UseAsMargin"/> is set to <c>true</c>.
        /// </summary>
        /// <param name="border">The <see cref="Image2dBorder"/> object.</param>
        /// <param name="copiedRect">The region that was copied.</param>
        /// <param name="validRect">The valid region.</param>
        /// <returns>The modified border.</returns>
        public static Image2dBorder StripBorder(Image2dBorder border, Int32Rect copiedRect, Int32Rect validRect)
        {
            // Margins are kept only where the copied area touches the matching edge of the valid
            // area. Internal edges lose their border.
            if (border.UseAsMargin)
            {
                // A copied area that starts after x 0 is not on the left edge, so its left margin
                // is dropped.
                if (copiedRect.X > 0)
                    border.Left = 0;

                if (copiedRect.Y > 0)
                    border.Top = 0;

                // The right margin is dropped when the copied area ends before validRect.Width.
                // The valid rectangle's X is not used in this test.
                if (copiedRect.X + copiedRect.Width < validRect.Width)
                    border.Right = 0;

                if (copiedRect.Y + copiedRect.Height < validRect.Height)
                    border.Bottom = 0;
            }

            return border;
        }

        /// <summary type='M' >
        /// Gets a new <see cref="Image3dBorder"/> with strip borders, which are not part of the valid box,
        /// if <see cref="Image3dBorder.UseAsMargin"/> is set to <c>true</c>.
        /// </summary>
        /// <param name="border">The <see cref="Image3dBorder"/> object.</param>
        /// <param name="copiedBox">The region that was copied.</param>
        /// <param name="validBox">The valid region.</param>
        /// <returns>The modified border.</returns>
        public static Image3dBorder StripBorder(Image3dBorder border, Int32Box copiedBox, Int32Box validBox)
        {
            // Same rule as the 2D overload, with front and back added along z.
            if (border.UseAsMargin)
            {
                if (copiedBox.X > 0)
                    border.Left = 0;

                if (copiedBox.Y > 0)
                    border.Top = 0;

                // A copied box that starts after z 0 drops its front margin.
                if (copiedBox.Z > 0)
                    border.Front = 0;

                if (copiedBox.X + copiedBox.Width < validBox.Width)
                    border.Right = 0;

                if (copiedBox.Y + copiedBox.Height < validBox.Height)
                    border.Bottom = 0;

                // The back margin is dropped when the copied box ends before validBox.Depth.
                if (copiedBox.Z + copiedBox.Depth < validBox.Depth)
                    border.Back = 0;
            }

            return border;
        }

        
        #region border functions

        /// <summary>
        /// Computes dst = (src - mean[c]) * val + mean[c] for each component c of size pixels.
        /// Source and destination advance together, and the destination may be a different row or
        /// slice. Integer results are truncated by the cast. For example, a byte 200 with mean 100
        /// and weight 0.5 gives 150.
        /// </summary>
        private static unsafe void MeanRollMem(byte* pSrc, byte* pDst, float val, int size, PixelType pType, float[] mean)
        {
            // Three typed views of the same pointers are set up, and the switch uses the one that
            // matches the pixel type's component size.
            ushort* dst16 = (ushort*)pDst;
            ushort* src16 = (ushort*)pSrc;

            // Both float views start at the same addresses as the byte pointers. Complex and float
            // color types advance them several components per pixel.
            float* fDst = (float*)pDst;
            float* fSrc = (float*)pSrc;

            switch (pType)
            {
                // Gray8 advances one byte per pixel and uses only mean[0].
                case PixelType.Gray8:
                    for (int i = 0; i < size; i++)
                        *(pDst++) = (byte)((((*pSrc++) - mean[0]) * val) + mean[0]);
                    break;
                case PixelType.Gray16:
                    for (int i = 0; i < size; i++)
                        *(dst16++) = (ushort)((((*src16++) - mean[0]) * val) + mean[0]);
                    break;
                case PixelType.Gray32Float:
                    for (int i = 0; i < size; ++i)
                        *(fDst++) = (((*fSrc++) - mean[0]) * val) + mean[0];
                    break;
                // Complex pixels hold two floats, and each is faded toward its own mean entry.
                case PixelType.Gray64ComplexFloat:
                    for (int i = 0; i < size; i++)
                    {
                        *(fDst++) = (((*fSrc++) - mean[0]) * val) + mean[0];
                        *(fDst++) = ((*(fSrc++) - mean[1]) * val) + mean[1];
                    }
                    break;
                // Color types fade each channel toward its own mean entry. Bgr24 and Bgr48 use
                // mean[0] to mean[2], Bgra32 uses four entries and Bgr192ComplexFloat uses six.
                case PixelType.Bgr24:
                    for (int i = 0; i < size; i++)
                    {
                        *(pDst++) = (byte)((((*pSrc++) - mean[0]) * val) + mean[0]);
                        *(pDst++) = (byte)((((*pSrc++) - mean[1]) * val) + mean[1]);
                        *(pDst++) = (byte)((((*pSrc++) - mean[2]) * val) + mean[2]);
                    }
                    break;
                case PixelType.Bgra32:
                    for (int i = 0; i < size; i++)
                    {
                        *(pDst++) = (byte)((((*pSrc++) - mean[0]) * val) + mean[0]);
                        *(pDst++) = (byte)((((*pSrc++) - mean[1]) * val) + mean[1]);
                        *(pDst++) = (byte)((((*pSrc++) - mean[2]) * val) + mean[2]);
                        *(pDst++) = (byte)((((*pSrc++) - mean[3]) * val) + mean[3]);
                    }
                    break;
                case PixelType.Bgr48:
                    for (int i = 0; i < size; i++)
                    {
                        *(dst16++) = (ushort)((((*src16++) - mean[0]) * val) + mean[0]);
                        *(dst16++) = (ushort)((((*src16++) - mean[1]) * val) + mean[1]);
                        *(dst16++) = (ushort)((((*src16++) - mean[2]) * val) + mean[2]);
                    }
                    break;
                case PixelType.Bgr96Float:
                    for (int i = 0; i < size; ++i)
                    {
                        *(fDst++) = (((*fSrc++) - mean[0]) * val) + mean[0];
                        *(fDst++) = ((*(fSrc++) - mean[1]) * val) + mean[1];
                        *(fDst++) = ((*(fSrc++) - mean[2]) * val) + mean[2];
                    }
                    break;
                case PixelType.Bgr192ComplexFloat:
                    for (int i = 0; i < size; i++)
                    {
                        *(fDst++) = (((*fSrc++) - mean[0]) * val) + mean[0];
                        *(fDst++) = ((*(fSrc++) - mean[1]) * val) + mean[1];
                        *(fDst++) = ((*(fSrc++) - mean[2]) * val) + mean[2];
                        *(fDst++) = ((*(fSrc++) - mean[3]) * val) + mean[3];
                        *(fDst++) = ((*(fSrc++) - mean[4]) * val) + mean[4];
                        *(fDst++) = ((*(fSrc++) - mean[5]) * val) + mean[5];
                    }
                    break;
            }
        }

        private static unsafe void MeanRollMem(System.IntPtr pSrc, System.IntPtr pDst, float val, int size, PixelType pixelType, float[] mean)
        {
            // The IntPtr overload takes size in bytes and divides it by the bytes per pixel. With
            // 16-bit gray, a 200-byte slice becomes 100 pixels.
            MeanRollMem((byte*)pSrc, (byte*)pDst, val, size / pixelType.GetBytesPerPixel(), pixelType, mean);
        }

        /// <summary>
        /// Writes val.Length faded copies of the single pixel at pSrc into the pixels just before
        /// pDst, going left to right. val[0] goes to the outermost pixel and the last weight, 1
        /// from GetCosineBuffer, goes to the pixel next to the source.
        /// </summary>
        private static unsafe void MeanRollMemLeft(byte* pSrc, byte* pDst, float[] val, PixelType pType, float[] mean)
        {
            // The ramp length sets the number of written pixels. An empty ramp writes nothing.
            int size = val.Length;
            ushort* dst16 = (ushort*)pDst;
            ushort* src16 = (ushort*)pSrc;

            float* fDst = (float*)pDst;
            float* fSrc = (float*)pSrc;

            switch (pType)
            {
                case PixelType.Gray8:
                    // Moves the destination size pixels back before writing forward. The source
                    // pointer is never advanced, so every written pixel derives from the same edge
                    // pixel.
                    pDst -= size;

                    for (int i = 0; i < size; i++)
                    {
                        *(pDst++) = (byte)((((*pSrc) - mean[0]) * val[i]) + mean[0]);
                    }
                    break;
                case PixelType.Gray16:
                    dst16 -= size;

                    for (int i = 0; i < size; i++)
                    {
                        *(dst16++) = (ushort)((((*src16) - mean[0]) * val[i]) + mean[0]);
                    }
                    break;
                case PixelType.Gray32Float:
                    fDst -= size;

                    for (int i = 0; i < size; i++)
                    {
                        *(fDst++) = (((*fSrc) - mean[0]) * val[i]) + mean[0];
                    }
                    break;
                case PixelType.Gray64ComplexFloat:
                    // Complex pixels are two floats wide, so the start moves back 2 * size floats.
                    fDst -= (2 * size);

                    for (int i = 0; i < size; i++)
                    {
                        *(fDst++) = (((*fSrc) - mean[0]) * val[i]) + mean[0];
                        *(fDst++) = (((*(fSrc + 1)) - mean[1]) * val[i]) + mean[1];
                        
                    }
                    
                    break;
                case PixelType.Bgr24:
                    pDst -= (3 * size);

                    for (int i = 0; i < size; i++)
                    {
                        float local = val[i];

                        *(pDst++) = (byte)((((*pSrc) - mean[0]) * local) + mean[0]);
                        *(pDst++) = (byte)((((*(pSrc + 1)) - mean[1]) * local) + mean[1]);
                        *(pDst++) = (byte)((((*(pSrc + 2)) - mean[2]) * local) + mean[2]);
                    }

                    break;
                case PixelType.Bgra32:
                    // Bgra32 moves back 4 bytes per pixel, but the loop writes only blue, green
                    // and red and steps over the fourth byte, which keeps its old value.
                    pDst -= (4 * size);

                    for (int i = 0; i < size; i++)
                    {
                        float local = val[i];

                        *(pDst++) = (byte)((((*pSrc) - mean[0]) * local) + mean[0]);
                        *(pDst++) = (byte)((((*(pSrc + 1)) - mean[1]) * local) + mean[1]);
                        *(pDst++) = (byte)((((*(pSrc + 2)) - mean[2]) * local) + mean[2]);
                        pDst++;
                    }

                    break;
                case PixelType.Bgr48:
                    dst16 -= (3 * size);

                    for (int i = 0; i < size; i++)
                    {
                        float local = val[i];

                        *(dst16++) = (ushort)((((*src16) - mean[0]) * local) + mean[0]);
                        *(dst16++) = (ushort)((((*(src16 + 1)) - mean[1]) * local) + mean[1]);
                        *(dst16++) = (ushort)((((*(src16 + 2)) - mean[2]) * local) + mean[2]);
                    }

                    break;
                case PixelType.Bgr96Float:
                    fDst -= (3 * size);

                    for (int i = 0; i < size; i++)
                    {
                        float local = val[i];

                        *(fDst++) = (((*fSrc) - mean[0]) * local) + mean[0];
                        *(fDst++) = (((*(fSrc + 1)) - mean[1]) * local) + mean[1];
                        *(fDst++) = (((*(fSrc + 2)) - mean[2]) * local) + mean[2];
                    }

                    break;
                case PixelType.Bgr192ComplexFloat:
                    fDst -= (6 * size);

                    for (int i = 0; i < size; i++)
                    {
                        float local = val[i];

                        *(fDst++) = (((*fSrc) - mean[0]) * local) + mean[0];
                        *(fDst++) = (((*(fSrc + 1)) - mean[1]) * local) + mean[1];
                        *(fDst++) = (((*(fSrc + 2)) - mean[2]) * local) + mean[2];
                        *(fDst++) = (((*(fSrc + 3)) - mean[3]) * local) + mean[3];
                        *(fDst++) = (((*(fSrc + 4)) - mean[4]) * local) + mean[4];
                        *(fDst++) = (((*(fSrc + 5)) - mean[5]) * local) + mean[5];
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirror of MeanRollMemLeft for the right side. It starts at the last component of the
        /// outermost pixel and writes backward toward the source pixel, so val[0] lands farthest
        /// out and the final weight lands next to the source.
        /// </summary>
        private static unsafe void MeanRollMemRight(byte* pSrc, byte* pDst, float[] val, PixelType pType, float[] mean)
        {
            int size = val.Length;
            ushort* dst16 = (ushort*)pDst;
            ushort* src16 = (ushort*)pSrc;

            float* fDst = (float*)pDst;
            float* fSrc = (float*)pSrc;

            switch (pType)
            {
                case PixelType.Gray8:
                    // For Gray8 the writes run from pDst + size down to pDst + 1, so the source
                    // pixel at pDst is not overwritten.
                    pDst += size;

                    for (int i = 0; i < size; i++)
                    {
                        *(pDst--) = (byte)((((*pSrc) - mean[0]) * val[i]) + mean[0]);
                    }

                    break;
                case PixelType.Gray16:
                    dst16 += size;

                    for (int i = 0; i < size; i++)
                    {
                        *(dst16--) = (ushort)((((*src16) - mean[0]) * val[i]) + mean[0]);
                    }
                    break;
                case PixelType.Gray32Float:
                    fDst += size;

                    for (int i = 0; i < size; i++)
                    {
                        *(fDst--) = ((*fSrc) - mean[0]) * val[i] + mean[0];
                    }
                    break;
                case PixelType.Gray64ComplexFloat:
                    // The start is the second float of the outermost complex pixel: 2 * size
                    // floats past the source, plus 1 for its second component.
                    fDst += ((2 * size) + 1);

                    for (int i = 0; i < size; i++)
                    {
                        
                        *(fDst--) = (((*(fSrc + 1)) - mean[1]) * val[i]) + mean[1];
                        *(fDst--) = (((*fSrc) - mean[0]) * val[i]) + mean[0];
                      
                    }
                    
                    break;
                case PixelType.Bgr24:
                    // 3 * size + 2 bytes reaches the red byte of the outermost pixel, and each
                    // step writes red, green, then blue going backward.
                    pDst += ((3 * size) + 2);

                    for (int i = 0; i < size; i++)
                    {
                        float local = val[i];

                        *(pDst--) = (byte)((((*(pSrc + 2)) - mean[2]) * local) + mean[2]);
                        *(pDst--) = (byte)((((*(pSrc + 1)) - mean[1]) * local) + mean[1]);
                        *(pDst--) = (byte)((((*pSrc) - mean[0]) * local) + mean[0]);
                    }

                    break;
                case PixelType.Bgra32:
                    // Unlike the left side, all four Bgra32 channels, alpha included, are written
                    // here.
                    pDst += ((4 * size) + 3);

                    for (int i = 0; i < size; i++)
                    {
                        float local = val[i];

                        *(pDst--) = (byte)((((*(pSrc + 3)) - mean[3]) * local) + mean[3]);
                        *(pDst--) = (byte)((((*(pSrc + 2)) - mean[2]) * local) + mean[2]);
                        *(pDst--) = (byte)((((*(pSrc + 1)) - mean[1]) * local) + mean[1]);
                        *(pDst--) = (byte)((((*pSrc) - mean[0]) * local) + mean[0]);
                    }

                    break;
                case PixelType.Bgr48:
                    dst16 += ((3 * size) + 2);

                    for (int i = 0; i < size; i++)
                    {
                        float local = val[i];

                        *(dst16--) = (ushort)((((*(src16 + 2)) - mean[2]) * local) + mean[2]);
                        *(dst16--) = (ushort)((((*(src16 + 1)) - mean[1]) * local) + mean[1]);
                        *(dst16--) = (ushort)((((*src16) - mean[0]) * local) + mean[0]);
                    }

                    break;
                case PixelType.Bgr96Float:
                    fDst += ((3 * size) + 2);

                    for (int i = 0; i < size; i++)
                    {
                        float local = val[i];

                        *(fDst--) = (((*(fSrc + 2)) - mean[2]) * local) + mean[2];
                        *(fDst--) = (((*(fSrc + 1)) - mean[1]) * local) + mean[1];
                        *(fDst--) = (((*fSrc) - mean[0]) * local) + mean[0];
                    }

                    break;
                case PixelType.Bgr192ComplexFloat:
                    fDst += ((6 * size) + 5);

                    for (int i = 0; i < size; i++)
                    {
                        float local = val[i];

                        *(fDst--) = (((*(fSrc + 5)) - mean[5]) * local) + mean[5];
                        *(fDst--) = (((*(fSrc + 4)) - mean[4]) * local) + mean[4];
                        *(fDst--) = (((*(fSrc + 3)) - mean[3]) * local) + mean[3];
                        *(fDst--) = (((*(fSrc + 2)) - mean[2]) * local) + mean[2];
                        *(fDst--) = (((*(fSrc + 1)) - mean[1]) * local) + mean[1];
                        *(fDst--) = (((*fSrc) - mean[0]) * local) + mean[0];
                    }

                    break;
            }
        }

        /// <summary>
        /// Writes the same per-component values into size consecutive pixels. Integer types
        /// truncate the float values by casting. Index 0 of val is used for gray types, and up to
        /// index 5 for the complex color type.
        /// </summary>
        private static unsafe void FillMem(byte* pDst, float[] val, int size, PixelType pType)
        {
            // As in MeanRollMem, the typed views share the start address and are chosen by the
            // pixel type.
            ushort* dst16 = (ushort*)pDst;
            float* fDst = (float*)pDst;

            switch (pType)
            {
                case PixelType.Gray8:
                    for (int i = 0; i < size; i++)
                       *(pDst++) = (byte)val[0];
                    break;
                case PixelType.Gray16:
                    for (int i = 0; i < size; i++)
                       *(dst16++) = (ushort)val[0];
                    break;
                case PixelType.Gray32Float:
                    for (int i = 0; i < size; i++)
                      *(fDst++) = val[0];
                    break;
                // Complex gray pixels take val[0] as the real part and val[1] as the imaginary
                // part.
                case PixelType.Gray64ComplexFloat:
                    for (int i = 0; i < size; i++)
                    {
                        *(fDst++) = val[0];
                        *(fDst++) = val[1];
                    }
                    break;
                case PixelType.Bgr24:
                    for (int i = 0; i < size; i++)
                    {
                        *(pDst++) = (byte)val[0];
                        *(pDst++) = (byte)val[1];
                        *(pDst++) = (byte)val[2];
                    }
                    break;
                case PixelType.Bgra32:
                    for (int i = 0; i < size; i++)
                    {
                        *(pDst++) = (byte)val[0];
                        *(pDst++) = (byte)val[1];
                        *(pDst++) = (byte)val[2];
                        *(pDst++) = (byte)val[3];
                    }
                    break;
                case PixelType.Bgr48:
                    for (int i = 0; i < size; i++)
                    {
                        *(dst16++) = (ushort)val[0];
                        *(dst16++) = (ushort)val[1];
                        *(dst16++) = (ushort)val[2];
                    }
                    break;
                case PixelType.Bgr96Float:
                    for (int i = 0; i < size; i++)
                    {
                        *(fDst++) = val[0];
                        *(fDst++) = val[1];
                        *(fDst++) = val[2];
                    }
                    break;
                case PixelType.Bgr192ComplexFloat:
                    for (int i = 0; i < size; i++)
                    {
                        *(fDst++) = val[0];
                        *(fDst++) = val[1];
                        *(fDst++) = val[2];
                        *(fDst++) = val[3];
                        *(fDst++) = val[4];
                        *(fDst++) = val[5];
                    }
                    break;
            }
        }

        private static unsafe void FillMem(System.IntPtr pDst, float[] val, int size, PixelType pixelType)
        {
            // The IntPtr overload converts a byte count into pixels before filling.
            FillMem((byte*)pDst, val, size / pixelType.GetBytesPerPixel(), pixelType);
        }

        /// <summary>
        /// Builds one entry per component, each holding the pixel type's maximum value, so GrayMax
        /// fills every channel with the same maximum.
        /// </summary>
        private static float[] GetMaxValues(PixelType pixelType)
        {
            int components = pixelType.GetComponentCount();
            float[] val = new float[components];

            for (int i = 0; i < components; i++)
            {
                val[i] = (float) pixelType.GetMaxValue();
            }

            return val;
        }

        /// <summary>
        /// Returns size weights 0.5 * (1 + cos(pi * v + pi)) for v = 1/size, 2/size, ..., 1. They
        /// rise along a half cosine to 1. Size 2 gives 0.5 and 1.
        /// </summary>
        private static float[] GetCosineBuffer(int size)
        {
            float[] cos = new float[size];

            // An empty array is returned for size 0, so the ramp loops of the callers do nothing.
            if (size == 0)
                return cos;

            double val;
            // The first weight is taken at v = step, not at 0, so no weight is exactly 0.
            double step = 1.0 / size;

            val = step;

            for (int i = 0; i < size; i++)
            {
                cos[i] = (float)(0.5 * (1 + Math.Cos(Math.PI * val + Math.PI)));
                val += step;
            }

            return cos;
        }

        /// <summary>
        /// Gets the fill values for a border fill operation.
        /// </summary>
        /// <param name="pixelType">The <see cref="PixelType"/> of the image.</param>
        /// <param name="borderMode">The mode of the border.</param>
        /// <param name="statistics">Statistics object (e. g. histogram) for the image.</param>
        /// <returns>An array with the fill values for the border fill operation.</returns>
        private static float[] GetFillValues(PixelType pixelType, BorderMode borderMode, Object statistics)
        {
            // The default of six zeros covers the widest pixel type. Zero, Reflect, Continue and
            // CosineZero use it unchanged.
            float[] fillValues = new float[6];

            switch (borderMode)
            {
                // The GrayMax array has only as many entries as the pixel type has components.
                case BorderMode.GrayMax:
                    fillValues = GetMaxValues(pixelType);
                    break;
                case BorderMode.GrayMean:
                case BorderMode.CosineMean:
                    // GetType requires statistics to be non-null. RequireStatisticsData, called
                    // from CheckBorder, checks this earlier.
                    Type statisticsType = statistics.GetType();

                    // The comparison is on the exact type, so subclasses of the accepted types
                    // fall through and leave the fill values at zero.
                    if (statisticsType == typeof(HistogramCollection))
                    {
                        HistogramCollection hisCol = statistics as HistogramCollection;

                        if (hisCol != null && hisCol.Count > 0)
                        {
                            float[] vals = new float[hisCol.Count];

                            for (int i = 0; i < hisCol.Count; i++)
                                vals[i] = (float)hisCol[i].Mean;

                            // The histogram means are copied to the front of the six-entry array,
                            // one per histogram, and any remaining entries stay at zero.
                            Array.Copy(vals, fillValues, vals.Length);
                        }
                    }
                    else if (statisticsType == typeof(double))
                    {
                        // A single double is converted to float and becomes the first component's
                        // value.
                        TypeConverter converter = TypeDescriptor.GetConverter(typeof(float));
                        fillValues[0] = (float)converter.ConvertTo(statistics, typeof(float));
                    }
                    else if (statisticsType == typeof(double[]))
                    {
                        TypeConverter converter = TypeDescriptor.GetConverter(typeof(float));
                        // A double array is wrapped as a collection so that each value can be
                        // converted to float in order.
                        TypeConverter.StandardValuesCollection valsD = new TypeConverter.StandardValuesCollection(statistics as ICollection);

                        for (int i = 0; i < valsD.Count; i++)
                        {
                            // Value i fills component i, so the array order must match the
                            // component order of the pixel type.
                            fillValues[i] = (float)converter.ConvertTo(valsD[i], typeof(float));
                        }
                    }

                    break;
            }

            return fillValues;
        }

        /// <summary>
        /// Checks, wether the given copied area and valid area extended by the border sizes
        /// are large enough to provide the requite data for the Reflect border mode.
        /// </summary>
        /// <param name="border">The border to check.</param>
        /// <param name="copiedBox">The area, that was copied.</param>
        /// <param name="validBox">The valid area in the buffer.</param>
        /// <exception cref="ImageProcessingException">Thrown, when there is not enough data available.</exception>
        private static void RequireEnoughDataForReflectiveBorder(Image3dBorder border, Int32Box copiedBox, Int32Box validBox)
        {
            // The x/y extent is checked first with the 2D rules, using the box's rectangle parts.
            RequireEnoughDataForReflectiveBorder(border.BorderSlice, new Int32Rect(copiedBox.X, copiedBox.Y, copiedBox.Width, copiedBox.Height), new Int32Rect(validBox.X, validBox.Y, validBox.Width, validBox.Height));
            // copiedZ is the z where the copied box starts once the front border is included. A
            // negative value means the front border reaches before slice 0.
            int copiedZ = copiedBox.Z - border.front;
            int validFrontBorder = validBox.Z + validBox.Depth;

            // Throws when the front border reaches back by at least the valid end. With valid Z 0
            // and Depth 4, a border that starts at -4 fails and one that starts at -3 passes.
            if (-copiedZ >= validFrontBorder)
            {
                throw NotEnoughDataForReflectBorder("front");
            }

            // copiedBack is the z just after the copied box plus its back border.
            int copiedBack = copiedBox.Z + copiedBox.Depth + border.back;
            int validBackBorder = validBox.Z + validBox.Depth;

            // The back limit is twice the valid end along z. With a valid end of 5, a border that
            // reaches z 10 fails.
            if (copiedBack >= (2 * validBackBorder))
            {
                throw NotEnoughDataForReflectBorder("back");
            }
        }

        /// <summary>
        /// Checks, wether the given copied area and valid area extended by the border sizes
        /// are large enough to provide the requite data for the Reflect border mode.
        /// </summary>
        /// <param name="border">The border to check.</param>
        /// <param name="copiedRectangle">The area, that was copied.</param>
        /// <param name="validRectangle">The valid area in the buffer.</param>
        /// <exception cref="ImageProcessingException">Thrown, when there is not enough data available.</exception>
        private static void RequireEnoughDataForReflectiveBorder(Image2dBorder border, Int32Rect copiedRectangle, Int32Rect validRectangle)
        {
            #region Horizontal Checks

            // copiedX is where the copied rectangle starts once the left border is included.
            int copiedX = copiedRectangle.X - border.left;
            int validRightBorder = validRectangle.X + validRectangle.Width;

            // Throws for the left side when the border reaches back by at least the valid right
            // edge. With valid X 0 and Width 5, a start of -5 fails and -4 passes.
            if (-copiedX >= validRightBorder)
            {
                throw NotEnoughDataForReflectBorder("left");
            }

            // The right-side limit is three times the valid right edge, so with valid X 0 and
            // Width 10, a copied area plus border that ends at 30 or beyond fails.
            int copiedRight = copiedRectangle.X + copiedRectangle.Width + border.right;
            int validLeftBorder = validRectangle.X + validRectangle.Width;

            // The comparison includes equality, so reaching exactly three times the valid edge
            // already throws.
            if (copiedRight >= (3 * validLeftBorder))
            {
                throw NotEnoughDataForReflectBorder("right");
            }

            #endregion

            #region Vertical Checks

            // The vertical checks repeat the horizontal ones. The top is limited by the valid
            // bottom edge and the bottom by three times that edge.
            int copiedY = copiedRectangle.Y - border.top;
            int validBottomBorder = validRectangle.Y + validRectangle.Height;

            if (-copiedY >= validBottomBorder)
            {
                throw NotEnoughDataForReflectBorder("top");
            }

            // copiedBottom is the row just after the copied rectangle plus its bottom border.
            int copiedBottom = copiedRectangle.Y + copiedRectangle.Height + border.bottom;
            int validTopBorder = validRectangle.Y + validRectangle.Height;

            if (copiedBottom >= (3 * validTopBorder))
            {
                throw NotEnoughDataForReflectBorder("bottom");
            }
            #endregion
        }

        /// <summary>
        /// Builds the exception from a resource message, formatted with the resource names of a
        /// processing function and a tile property. The callers throw the returned object.
        /// </summary>
        private static ImageProcessingException NotEnoughDataForReflectBorder(string side)
        {
            string message = Zenlelio.Micro.Imaging.Resources.ResourceStrings.InvalidOperationException_NotEnoughDataForReflectBorderMessage;
            string functionName = Zenlelio.Micro.Imaging.Resources.ResourceStrings.ProcessingFunctionNames_CreateSubsetKeepStructure;
            string mosaicToggleProperty = Zenlelio.Micro.Imaging.Resources.ResourceStrings.FunctionProperty_KeepMosaicTiles;

            return new ImageProcessingException(string.Format(message, functionName, mosaicToggleProperty));
        }

        /// <summary>
        /// Checks, wether the relatedData object is set and contains a statistics object (e. g. histogram).
        /// </summary>
        /// <param name="relatedData">The relatedData object of the border object.</param>
        /// <exception cref="InvalidOperationException">Thrown if <see cref="Image2dBorder.RelatedData"/> is not set.</exception>
        private static void RequireStatisticsData(object relatedData)
        {
            // ok becomes true only when relatedData is a HistogramCollection, a double or a double
            // array, which are the types GetFillValues can turn into means.
            bool ok = false;

            if (relatedData != null)
            {
                Type relatedType = relatedData.GetType();

                // The check is on the exact type, matching the exact-type tests in GetFillValues.
                if (relatedType == typeof(HistogramCollection) || relatedType == typeof(double) || relatedType == typeof(double[]))
                    ok = true;
            }

            // A null or unsupported relatedData throws InvalidOperationException, so Execute never
            // reaches GetType on null.
            if (!ok)
                throw new InvalidOperationException("You must set relatedData to the histogram of the source image (e. g. ImageAccessor.GetHistogram()).");
        }

        public static void FillBorderReflectImageWithoutBorder(Image2d img, Int32Rect validRect)
        {
            // BeginAccess and EndAccess surround the buffer use, and the finally block ends access
            // even when FillBorderReflect throws on a bad rectangle.
            try
            {
                img.BeginAccess();
                // The buffer starts at the image's first pixel, so validRect is measured within
                // Width and Height, and any border outside that is not touched.
                IntPtr ptrData = img.GetDataBufferAtOffset();
                FillBorderReflect(img.PixelType, ptrData, img.Width, img.Height, img.Stride, validRect);
            }
            finally
            {
                img.EndAccess();
            }
        }

        public static void FillBorderReflectImageWithBorder(Image2d img, Int32Rect validRect)
        {
            try
            {
                img.BeginAccess();
                // The buffer starts at the first border pixel, so validRect is measured within the
                // padded TotalWidth and TotalHeight.
                IntPtr ptrData = img.GetDataBuffer();
                FillBorderReflect(img.PixelType, ptrData, img.TotalWidth, img.TotalHeight, img.Stride, validRect);
            }
            finally
            {
                img.EndAccess();
            }
        }

        /// <summary>
        /// Mirrors the valid rectangle outward to every edge of a strided buffer. It fills the left
        /// and right of each valid row first, then copies whole rows up and down, so the corners
        /// come from side pixels already mirrored.
        /// </summary>
        public static void FillBorderReflect(PixelType pixelType, IntPtr ptrData, int width, int height, int stride, Int32Rect validRect)
        {
            // check input
            if (validRect.IsEmpty)
            {
                throw new ArgumentException("The valid-rectangle must not be empty.", "validRect");
            }
            if (validRect.Width <= 0 || validRect.Height <= 0)
            {
                throw new ArgumentException("The valid-rectangle must have positive width and height.", "validRect");
            }
            // The valid rectangle must lie fully inside the buffer, so every border size computed
            // below is zero or positive.
            if (validRect.X < 0 || validRect.X + validRect.Width > width || validRect.Y < 0 || validRect.Y + validRect.Height > height)
            {
                throw new ArgumentException("The valid-rectangle must lie completely inside the bitmap.", "validRect");
            }

            // calculate border sizes
            int borderSizeLeft = validRect.X;
            // The border sizes are the gaps between the valid rectangle and the buffer edges. For
            // example, width 20 with valid X 3 Width 10 gives left 3 and right 7.
            int borderSizeRight = width - (validRect.X + validRect.Width);
            int borderSizeTop = validRect.Y;
            int borderSizeBottom = height - (validRect.Y + validRect.Height);

            // get line filler
            Action<IntPtr, int, int, int> doLineFunc;
            // A generic line routine is picked by pixel type, so each element access moves by one
            // whole pixel. Unlisted types throw ArgumentException.
            switch (pixelType)
            {
                case PixelType.Gray8:
                    doLineFunc = DoLineBorderReflect <byte>;
                    break;
                case PixelType.Gray16:
                    doLineFunc = DoLineBorderReflect<ushort>;
                    break;
                case PixelType.Gray32Float:
                    doLineFunc = DoLineBorderReflect<float>;
                    break;
                case PixelType.Bgr24:
                    doLineFunc = DoLineBorderReflect<Bgr24Pixel>;
                    break;
                case PixelType.Gray64ComplexFloat:
                    doLineFunc = DoLineBorderReflect<Gray64ComplexFloatPixel>;
                    break;
                case PixelType.Bgra32:
                    doLineFunc = DoLineBorderReflect<Bgra32Pixel>;
                    break;
                case PixelType.Bgr48:
                    doLineFunc = DoLineBorderReflect<Bgr48Pixel>;
                    break;
                case PixelType.Bgr96Float:
                    doLineFunc = DoLineBorderReflect<Bgr96FloatPixel>;
                    break;
                case PixelType.Bgr192ComplexFloat:
                    doLineFunc = DoLineBorderReflect<Bgr192ComplexFloatPixel>;
                    break;
                default:
                    throw new ArgumentException("invalid pixeltype", "pixelType");
            }

            // fill horizontal borders
            if (borderSizeLeft > 0 || borderSizeRight > 0)
            {
                // Only rows of the valid rectangle are done here. The top and bottom border rows
                // get their content from the full-row copies that follow.
                for (int y = borderSizeTop; y < height - borderSizeBottom; ++y)
                {
                    // Each row starts at ptrData + y * stride. The line routine indexes pixels
                    // from the buffer's left edge.
                    doLineFunc(ptrData + y * stride, width, borderSizeLeft, borderSizeRight);
                }
            }

            // fill vertical borders
            int validHeight = height - borderSizeTop - borderSizeBottom;

            // validHeight equals validRect.Height, which the checks above keep at least 1. A
            // single row takes the replication path below.
            if (validHeight > 1)
            {
                // After the decrement, validHeight is the cycle length of the mirror pattern, the
                // number of valid rows excluding the edge row.
                --validHeight;

                for (int i = 0; i < borderSizeTop; ++i)
                {
                    // Border row top - 1 - i takes row top + 1 + (i mod cycle).
                    // CopyPrimitives.Copy reads its first argument, as in the slice copies above,
                    // so the row named dst is read and the border row named src is written. With
                    // valid height 3 and top 4, the offsets from top are 1, 2, 1, 2.
                    IntPtr dst = ptrData + (borderSizeTop + i % validHeight + 1) * stride;
                    IntPtr src = ptrData + (borderSizeTop - i - 1) * stride;
                    CopyPrimitives.Copy(dst, src, stride);
                }
                for (int i = 0; i < borderSizeBottom; ++i)
                {
                    // Border row height - bottom + i takes row height - bottom - 2 - (i mod
                    // cycle), mirrored around the last valid row.
                    IntPtr dst = ptrData + (height - borderSizeBottom - i % validHeight - 2) * stride;
                    IntPtr src = ptrData + (height - borderSizeBottom + i) * stride;
                    CopyPrimitives.Copy(dst, src, stride);
                }
            }
            else // validHeight == 1
            {
                // With a single valid row, that row is copied into every top and bottom border
                // row.
                IntPtr src = ptrData + borderSizeTop * stride;

                for (int i = 0; i < borderSizeTop; ++i)
                {
                    IntPtr dst = ptrData + (borderSizeTop - i - 1) * stride;
                    CopyPrimitives.Copy(src, dst, stride);
                }
                for (int i = 0; i < borderSizeBottom; ++i)
                {
                    IntPtr dst = ptrData + (height - borderSizeBottom + i) * stride;
                    CopyPrimitives.Copy(src, dst, stride);
                }
            }
        }

        /// <summary>
        /// Mirrors one row in place, treating memory as an array of T pixels. Left pixel left - 1 -
        /// i gets left + 1 + (i mod (validWidth - 1)), and the right side mirrors around the last
        /// valid pixel the same way.
        /// </summary>
        unsafe private static void DoLineBorderReflect<T>(IntPtr ptrLine, int width, int borderSizeLeft, int borderSizeRight) where T: unmanaged
        {
            // validWidth is the number of valid pixels in the row, and it is at least 1 because
            // the caller validated validRect.
            int validWidth = width - borderSizeLeft - borderSizeRight;
            T* ptr = (T*)ptrLine.ToPointer();

            if (validWidth > 1)
            {
                --validWidth;

                for (int i = 0; i < borderSizeLeft; ++i)
                {
                    // With width 10, left 2 and right 3, the valid columns are 2 to 6. Pixel 1
                    // gets 3 and pixel 0 gets 4.
                    ptr[borderSizeLeft - i - 1] = ptr[borderSizeLeft + i % validWidth + 1];
                }

                for (int i = 0; i < borderSizeRight; ++i)
                {
                    // In the same example, pixels 7, 8 and 9 get 5, 4 and 3, mirrored around
                    // column 6.
                    ptr[width - borderSizeRight + i] = ptr[width - borderSizeRight - i % validWidth - 2];
                }
            }
            else // validWidth == 1
            {
                // A single valid pixel has nothing to mirror, so its value is repeated into every
                // border pixel on both sides.
                T v = ptr[borderSizeLeft];

                for (int i = 0; i < borderSizeLeft; ++i)
                {
                    ptr[borderSizeLeft - i - 1] = v;
                }

                for (int i = 0; i < borderSizeRight; ++i)
                {
                    ptr[width - borderSizeRight + i] = v;
                }
            }
        }

        #endregion
    }
}
