/*
 * Static helpers that work directly on the raw memory of ImageBuffer instances through unsafe
 * pointers. They convert pixels between 8-, 16- and 32-bit unsigned and float types, build views
 * onto channels or planes, copy a sub-region, scan for NaN or infinity, extract one channel as
 * float, pair pixels across buffers scaled in x and y, and write a buffer into a document as a new
 * scope. Most methods assume samples lie with x varying fastest, then rows, then planes, then
 * channels, and they compute every offset from that order. Only CopySubBuffer,
 * GetChannelAndConvertToFloat and CopyBufferZoomedXY compare any buffer dimensions, so callers
 * must pass buffers whose allocations match the sizes walked here.
 */
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.processing.settings;
using System;

namespace calnera.analysis.classifier.operation
{
    /// <summary>
    /// Helper class to perform operation on ImageBuffer
    /// </summary>
    internal static class ImageBufferUtil
    {
        /// <summary>
        /// Converts the specified destination.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="dest">The destination.</param>
        public unsafe static void Convert(ImageBuffer source, ImageBuffer dest)
        {
            /*PixelTypes: 0 --> uint8, 1 --> uint16, 2 --> uint32, 3 --> float*/

            long sizePixelBuffer = source.SizeZ * source.SizeC * source.SizeX * source.SizeY;

            // All planes and channels are treated as one flat run of sizePixelBuffer elements, so
            // dest needs the same dimensions as source. The branch is chosen by the source and
            // destination pixel types. If either type is not one of these four, no branch runs and
            // dest is left unchanged.
            if (source.PixelType == PixelType.UInt8 && dest.PixelType == PixelType.UInt8)
            {
                //convert uint8 --> uint8
                byte* sourcePtr = (byte*)source.DataPtr.ToPointer();
                byte* destPtr = (byte*)dest.DataPtr.ToPointer();

                // Same type on both sides, so this is a plain element-by-element copy.
                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    *(destPtr + i) = *(sourcePtr + i);
                }

            }
            else if (source.PixelType == PixelType.UInt16 && dest.PixelType == PixelType.UInt8)
            {
                //convert uint16 --> uint8
                ushort* sourcePtr = (ushort*)source.DataPtr.ToPointer();
                byte* destPtr = (byte*)dest.DataPtr.ToPointer();

                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    // Narrowing keeps the high byte: 1000 (0x03E8) >> 8 gives 3, so the full
                    // 16-bit range maps onto 0..255.
                    byte convertedValueToByte = (byte)(*((ushort*)sourcePtr + i) >> 8);
                    *(destPtr + i) = convertedValueToByte;
                }

            }
            else if (source.PixelType == PixelType.UInt32 && dest.PixelType == PixelType.UInt8)
            {
                //convert uint32 --> uint8
                uint* sourcePtr = (uint*)source.DataPtr.ToPointer();
                byte* destPtr = (byte*)dest.DataPtr.ToPointer();
                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    // Keeps the top 8 of 32 bits: 0x80000000 >> 24 gives 128.
                    byte convertedValueToByte = (byte)(*((uint*)sourcePtr + i) >> 24);
                    *(destPtr + i) = convertedValueToByte;
                }
            }
            else if (source.PixelType == PixelType.Float && dest.PixelType == PixelType.UInt8)
            {
                //convert Float --> uint8
                float* sourcePtr = (float*)source.DataPtr.ToPointer();
                byte* destPtr = (byte*)dest.DataPtr.ToPointer();
                // Float input is taken as normalised to [0,1] and scaled by 255. The cast
                // truncates, so 0.5 gives 127 (127.5 cut down).
                float fac = (float)((Math.Pow(2, 8) - 1));
                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    // Values outside [0,1] become 0 rather than being clamped, and so does NaN,
                    // which fails both comparisons.
                    if (*((float*)sourcePtr + i) <= 1 && *((float*)sourcePtr + i) >= 0)
                    {
                        *(destPtr + i) = (byte)(*((float*)sourcePtr + i) * fac);
                    }
                    else
                    {
                        *(destPtr + i) = 0;
                    }
                }
            }
            else if (source.PixelType == PixelType.UInt8 && dest.PixelType == PixelType.UInt16)
            {
                //convert uint8 --> uint16
                byte* sourcePtr = (byte*)source.DataPtr.ToPointer();
                ushort* destPtr = (ushort*)dest.DataPtr.ToPointer();

                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    ushort convertedValueToUInt16 = (ushort)*(sourcePtr + i);
                    // Widening shifts the value into the high byte, so 200 becomes 51200 and 255
                    // becomes 65280, not 65535.
                    convertedValueToUInt16 <<= 8;
                    *(destPtr + i) = convertedValueToUInt16;
                }
            }
            else if (source.PixelType == PixelType.UInt16 && dest.PixelType == PixelType.UInt16)
            {
                //convert uint16 --> uint16
                ushort* sourcePtr = (ushort*)source.DataPtr.ToPointer();
                ushort* destPtr = (ushort*)dest.DataPtr.ToPointer();

                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    *(destPtr + i) = *((ushort*)sourcePtr + i);
                }
            }
            else if (source.PixelType == PixelType.UInt32 && dest.PixelType == PixelType.UInt16)
            {
                //convert uint32 --> uint16
                uint* sourcePtr = (uint*)source.DataPtr.ToPointer();
                ushort* destPtr = (ushort*)dest.DataPtr.ToPointer();
                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    // Keeps the upper 16 bits: 0x12345678 gives 0x1234.
                    ushort convertedValueToUInt16 = (ushort)(*((uint*)sourcePtr + i) >> 16);
                    *(destPtr + i) = convertedValueToUInt16;
                }
            }
            else if (source.PixelType == PixelType.Float && dest.PixelType == PixelType.UInt16)
            {
                //convert Float --> uint16
                float* sourcePtr = (float*)source.DataPtr.ToPointer();
                ushort* destPtr = (ushort*)dest.DataPtr.ToPointer();
                // Scales [0,1] to 0..65535 with the same truncation and the same
                // zero-for-out-of-range rule as the 8-bit case.
                float fac = (float)(Math.Pow(2, 16) - 1);
                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    if (*((float*)sourcePtr + i) <= 1 && *((float*)sourcePtr + i) >= 0)
                    {
                        *(destPtr + i) = (ushort)(*((float*)sourcePtr + i) * fac);
                    }
                    else
                    {
                        *(destPtr + i) = 0;
                    }
                }
            }
            else if (source.PixelType == PixelType.UInt8 && dest.PixelType == PixelType.UInt32)
            {
                //convert uint8 --> uint32
                byte* sourcePtr = (byte*)source.DataPtr.ToPointer();
                uint* destPtr = (uint*)dest.DataPtr.ToPointer();

                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    uint convertedValueToUInt16 = (uint)*(sourcePtr + i);
                    // Places the byte in the top 8 bits: 1 becomes 16777216.
                    convertedValueToUInt16 <<= 24;
                    *(destPtr + i) = convertedValueToUInt16;
                }
            }
            else if (source.PixelType == PixelType.UInt16 && dest.PixelType == PixelType.UInt32)
            {
                //convert uint16 --> uint32
                ushort* sourcePtr = (ushort*)source.DataPtr.ToPointer();
                uint* destPtr = (uint*)dest.DataPtr.ToPointer();

                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    uint convertedValueToUInt16 = (uint)*(sourcePtr + i);
                    // Places the 16-bit value in the upper half: 1 becomes 65536.
                    convertedValueToUInt16 <<= 16;
                    *(destPtr + i) = convertedValueToUInt16;
                }
            }
            else if (source.PixelType == PixelType.UInt32 && dest.PixelType == PixelType.UInt32)
            {
                //convert uint32 --> uint32
                uint* sourcePtr = (uint*)source.DataPtr.ToPointer();
                uint* destPtr = (uint*)dest.DataPtr.ToPointer();
                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    *(destPtr + i) = *((uint*)sourcePtr + i);
                }
            }
            else if (source.PixelType == PixelType.Float && dest.PixelType == PixelType.UInt32)
            {
                //convert Float --> uint32
                float* sourcePtr = (float*)source.DataPtr.ToPointer();
                uint* destPtr = (uint*)dest.DataPtr.ToPointer();
                // 2^32-1 is kept as a double, so a source of exactly 1 scales to the uint maximum.
                double fac = Math.Pow(2, 32) - 1;
                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    // Out-of-range and NaN inputs again become 0.
                    if (*((float*)sourcePtr + i) <= 1 && *((float*)sourcePtr + i) >= 0)
                    {
                        *(destPtr + i) = (uint)(*((float*)sourcePtr + i) * fac);
                    }
                    else
                    {
                        *(destPtr + i) = 0;
                    }
                }
            }
            else if (source.PixelType == PixelType.UInt8 && dest.PixelType == PixelType.Float)
            {
                //convert uint8 --> Float
                byte* sourcePtr = (byte*)source.DataPtr.ToPointer();
                float* destPtr = (float*)dest.DataPtr.ToPointer();
                // Integer to float divides by the type's maximum, so 255 gives 1.0 and 51 gives
                // 0.2. A zero sample stays 0 without a division.
                float fac = (float)(Math.Pow(2, 8) - 1);
                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    float destValue = *(sourcePtr + i);
                    if (destValue != 0)
                    {
                        destValue /= fac;
                    }
                    *(destPtr + i) = destValue;
                }
            }
            else if (source.PixelType == PixelType.UInt16 && dest.PixelType == PixelType.Float)
            {
                //convert uint16 --> Float
                ushort* sourcePtr = (ushort*)source.DataPtr.ToPointer();
                float* destPtr = (float*)dest.DataPtr.ToPointer();
                // Divides by 65535, so 65535 gives 1.0 and 13107 gives 0.2.
                float fac = (float)(Math.Pow(2, 16) - 1);
                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    float destValue = *((ushort*)sourcePtr + i);
                    if (destValue != 0)
                    {
                        destValue /= fac;
                    }
                    *(destPtr + i) = destValue;
                }
            }
            else if (source.PixelType == PixelType.UInt32 && dest.PixelType == PixelType.Float)
            {
                //convert uint32 --> Float
                uint* sourcePtr = (uint*)source.DataPtr.ToPointer();
                float* destPtr = (float*)dest.DataPtr.ToPointer();
                // The divisor 2^32-1 is computed in double and then cast to float before use.
                float fac = (float)(Math.Pow(2, 32) - 1);
                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    float destValue = *((uint*)sourcePtr + i);
                    if (destValue != 0)
                    {
                        destValue /= fac;
                    }
                    *(destPtr + i) = destValue;
                }
            }
            else if (source.PixelType == PixelType.Float && dest.PixelType == PixelType.Float)
            {
                //convert Float --> Float
                float* sourcePtr = (float*)source.DataPtr.ToPointer();
                float* destPtr = (float*)dest.DataPtr.ToPointer();
                for (long i = 0; i < sizePixelBuffer; i++)
                {
                    *(destPtr + i) = *((float*)sourcePtr + i);
                }
            }
        }

        /// <summary>
        /// Creates a view on channels of a buffer.
        /// </summary>
        /// <param name="originalBuffer">The original buffer.</param>
        /// <param name="channelNumber">The channel number.</param>
        /// <param name="numberOfChannels">The number of channels.</param>
        /// <returns></returns>
        public unsafe static ImageBuffer GetChannelView(ImageBuffer originalBuffer, int channelNumber, int numberOfChannels = 1)
        {
            // GetVoxelOffset(0, channelNumber) is multiplied by SampleSize, so its result is taken
            // as a count of samples. The product moves the byte pointer to the first sample of the
            // chosen channel.
            var ptr = ((byte*)originalBuffer.DataPtr.ToPointer());
            ptr += originalBuffer.GetVoxelOffset(0, channelNumber) * originalBuffer.SampleSize;

            // The view is built from that address with the full width, height and plane count and
            // numberOfChannels channels. It therefore covers consecutive channels starting at
            // channelNumber inside originalBuffer's memory.
            return ImageBuffer.CreateView(originalBuffer.PixelType, (IntPtr)ptr, originalBuffer.Width, originalBuffer.Height, originalBuffer.Planes, numberOfChannels);
        }

        /// <summary>
        /// Creates a view on a stack of planes in a buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="planesToSkip">The planes to skip.</param>
        /// <param name="numberOfPlanes">The number of planes.</param>
        /// <returns></returns>
        public unsafe static ImageBuffer GetStackSubView(this ImageBuffer buffer, int planesToSkip, int numberOfPlanes)
        {
            // Moves to plane planesToSkip of channel 0 only. The view then spans numberOfPlanes
            // planes of that one channel; for example, planesToSkip 2 and numberOfPlanes 3 cover
            // planes 2 to 4. As an extension method it can be called as
            // buffer.GetStackSubView(...).
            var channel0Ptr = ((byte*)buffer.DataPtr.ToPointer()) + buffer.GetVoxelOffset(planesToSkip, 0) * buffer.SampleSize;

            return ImageBuffer.CreateView(buffer.PixelType, (IntPtr)channel0Ptr, buffer.Width, buffer.Height, numberOfPlanes, 1);

        }

        /// <summary>
        /// Creates a view on one plane in the channel buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="plane">The plane.</param>
        /// <param name="channel">The channel.</param>
        /// <returns></returns>
        public unsafe static ImageBuffer GetSinglePlane(ImageBuffer buffer, int plane, int channel)
        {
            // Addresses the start of one plane of one channel, and the view is one plane and one
            // channel in size.
            var channel0Ptr = ((byte*)buffer.DataPtr.ToPointer()) + buffer.GetVoxelOffset(plane, channel) * buffer.SampleSize;

            return ImageBuffer.CreateView(buffer.PixelType, (IntPtr)channel0Ptr, buffer.Width, buffer.Height, 1, 1);

        }

        /// <summary>
        /// Copies the region of the original buffer at a specified location into a smaller sub buffer
        /// </summary>
        /// <param name="originalBuffer">The original buffer.</param>
        /// <param name="subBuffer">The sub buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <exception cref="System.Exception">Cannot copy subBuffer: Invaild Buffer sizes</exception>
        public unsafe static void CopySubBuffer(ImageBuffer originalBuffer, ImageBuffer subBuffer, Point offset)
        {
            // The same generic Exception is thrown in every rejected case: a sub-region running
            // past the original in x, y or z, a channel count or pixel type mismatch, or an
            // unallocated buffer.
            if (originalBuffer.Width < (subBuffer.Width + offset.X) ||
                originalBuffer.Height < (subBuffer.Height + offset.Y) ||
                originalBuffer.Planes < (subBuffer.Planes + offset.Z) ||
                originalBuffer.Channels != subBuffer.Channels ||
                originalBuffer.PixelType != subBuffer.PixelType ||
                !originalBuffer.IsAllocated || !subBuffer.IsAllocated)
            {
                throw new Exception("Cannot copy subBuffer: Invaild Buffer sizes");
            }

            // The strides below are in bytes. A row is Width*SampleSize, a plane is Height rows,
            // and a channel is Planes planes. channelOffSetBytesToCopy is the length of one
            // sub-buffer row, which is the unit of every copy.
            byte* subBufferPtr = (byte*)subBuffer.DataPtr.ToPointer();
            byte* originalPtr = (byte*)originalBuffer.DataPtr.ToPointer();

            //Offset of channel
            var channelOffSetBytesToCopy = subBuffer.Width * subBuffer.SampleSize;

            //Offset of subBuffer in x and y
            var offSetXSubBuffer = subBuffer.Width * subBuffer.SampleSize;
            var offSetXYSubBuffer = subBuffer.Height * offSetXSubBuffer;

            //Offset of subBuffer in z
            var offSetZSubBuffer = subBuffer.Height * subBuffer.Planes * offSetXSubBuffer;

            //Offset of originalBuffer in x and y
            var offSetXOriginalBuffer = originalBuffer.Width * originalBuffer.SampleSize;
            var offSetXYOriginalBuffer = originalBuffer.Height * offSetXOriginalBuffer;

            //Offset of originalBuffer in z
            var offSetZOriginalBuffer = originalBuffer.Height * originalBuffer.Planes * offSetXOriginalBuffer;

            // Each MemoryCopy moves one row of subBuffer.Width samples. With SampleSize 2, a
            // 100x80 original with 10 planes, and a 20x20x2 sub-buffer at offset (5,10,3), the
            // first source row starts at 10*200 + 3*16000 + 5*2 = 50010 bytes. It lands at byte 0
            // of the sub-buffer, 40 bytes per row.
            for (var i = 0; i < originalBuffer.Channels; i++)
            {
                for (var j = offset.Y; j < (subBuffer.Height + offset.Y); j++)
                {
                    for (var k = offset.Z; k < (subBuffer.Planes + offset.Z); k++)
                    {
                        // The destination subtracts the offset so sub-buffer coordinates start at
                        // 0. The source and destination sizes both equal one row length, so each
                        // call moves exactly one row.
                        System.Buffer.MemoryCopy((void*)(originalPtr + j * offSetXOriginalBuffer + k * offSetXYOriginalBuffer + i * offSetZOriginalBuffer + offset.X * subBuffer.SampleSize),
                        (void*)(subBufferPtr + (j - offset.Y) * offSetXSubBuffer + (k - offset.Z) * offSetXYSubBuffer + i * offSetZSubBuffer), channelOffSetBytesToCopy, channelOffSetBytesToCopy);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the buffer contains NaN or infinity values.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns></returns>
        public unsafe static bool ContainsNanOrInf(ImageBuffer buffer)
        {
            // Only Float buffers can hold NaN or infinity here; any other pixel type returns false
            // without reading memory.
            if (buffer.PixelType == PixelType.Float)
            {
                float* bufferPtr = (float*)buffer.DataPtr.ToPointer();
                // Scans every sample of all channels and planes and returns at the first
                // non-finite one.
                for (var i = 0; i < buffer.Width * buffer.Height * buffer.Planes * buffer.Channels; i++)
                {
                    if (Single.IsInfinity(*(bufferPtr + i)) || Single.IsNaN(*(bufferPtr + i)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the channel to a float buffer and converts the data accordingly.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="channel">The ImageBuffer of a float channel to copy data.</param>
        /// <param name="channelNumber">The channel number.</param>
        /// <exception cref="System.Exception">Input buffers are wrong - cannot convert to float</exception>
        public unsafe static void GetChannelAndConvertToFloat(ImageBuffer buffer, ImageBuffer channel, int channelNumber)
        {
            // The target must be a Float buffer with the same width, height and plane count. The
            // source may be any of the four pixel types; any other type leaves channel unwritten.
            if (channel.PixelType != PixelType.Float || buffer.Width != channel.Width || buffer.Height != channel.Height || buffer.Planes != channel.Planes)
            {
                throw new Exception("Input buffers are wrong - cannot convert to float");
            }

            if (buffer.PixelType == PixelType.Float)
            {
                //Convert 32Bit Float from FloatBuffer in float
                float* bufferPtr = (float*)buffer.DataPtr.ToPointer();
                float* channelPtr = (float*)channel.DataPtr.ToPointer();
                // numberOfSlices is the sample count of one channel, and the chosen channel starts
                // at channelNumber * numberOfSlices, which assumes channels are stored one after
                // another. For example, a 10x10 buffer with 2 planes gives 200, so channel 3
                // starts at sample 600.
                var numberOfSlices = buffer.Height * buffer.Width * buffer.Planes;
                for (var pixel = 0; pixel < numberOfSlices; pixel++)
                {
                    channelPtr[pixel] = (float)bufferPtr[channelNumber * numberOfSlices + pixel];
                }
            }
            else if (buffer.PixelType == PixelType.UInt32)
            {
                //Convert 32Bit Int in float
                uint* bufferPtr = (uint*)buffer.DataPtr.ToPointer();
                float* channelPtr = (float*)channel.DataPtr.ToPointer();
                int numberOfSlices = buffer.Height * buffer.Width * buffer.Planes;
                for (int pixel = 0; pixel < numberOfSlices; pixel++)
                {
                    // Values are copied numerically without the scaling Convert applies, so a
                    // UInt32 of 1000 becomes 1000.0f.
                    channelPtr[pixel] = bufferPtr[channelNumber * numberOfSlices + pixel];
                }
            }
            else if (buffer.PixelType == PixelType.UInt16)
            {
                //Convert 16Bit Int in float
                ushort* bufferPtr = (ushort*)buffer.DataPtr.ToPointer();
                float* channelPtr = (float*)channel.DataPtr.ToPointer();
                int numberOfSlices = buffer.Height * buffer.Width * buffer.Planes;
                for (var pixel = 0; pixel < numberOfSlices; pixel++)
                {
                    channelPtr[pixel] = bufferPtr[channelNumber * numberOfSlices + pixel];
                }
            }
            else if (buffer.PixelType == PixelType.UInt8)
            {
                //Convert 8Bit Int in float
                byte* bufferPtr = (byte*)buffer.DataPtr.ToPointer();
                float* channelPtr = (float*)channel.DataPtr.ToPointer();
                int numberOfSlices = buffer.Height * buffer.Width * buffer.Planes;
                for (var pixel = 0; pixel < numberOfSlices; pixel++)
                {
                    channelPtr[pixel] = bufferPtr[channelNumber * numberOfSlices + pixel];
                }
            }
        }

        /// <summary>
        /// Copies the buffer and zooms it in x and y 
        /// </summary>
        /// <param name="originalBuffer">The original buffer.</param>
        /// <param name="newBuffer">The new buffer.</param>
        /// <exception cref="System.Exception">Cannot copy buffer - dimensions are wrong</exception>
        public unsafe static void CopyBufferZoomedXY(ImageBuffer originalBuffer, ImageBuffer newBuffer)
        {
            // Only the channel and plane counts must match; width and height may differ, and they
            // set the scale factors.
            if (originalBuffer.Channels != newBuffer.Channels
               || originalBuffer.Planes != newBuffer.Planes)
            {
                throw new Exception("Cannot copy buffer - dimensions are wrong");
            }

            float* newBufferPtr = (float*)newBuffer.DataPtr.ToPointer();
            float* originalPtr = (float*)originalBuffer.DataPtr.ToPointer();
            // Each scale factor is new size over original size. Going from 100 to 200 pixels wide
            // gives 2.0, so original column k pairs with new column (int)(k*2).
            var widthFactor = (double)newBuffer.Width / (double)originalBuffer.Width;
            var heightFactor = (double)newBuffer.Height / (double)originalBuffer.Height;
            var widthNew = newBuffer.Width;
            // Both buffers are addressed as float*, so these offsets count 4-byte float elements,
            // not bytes. offsetZ... holds one channel's element count and offsetY... holds one
            // plane's.
            var offsetZNewBuffer = newBuffer.Width * newBuffer.Height * newBuffer.Planes;
            var offsetZOriginalBuffer = originalBuffer.Width * originalBuffer.Height * originalBuffer.Planes;
            var offsetYNewBuffer = newBuffer.Width * newBuffer.Height;
            var offsetYOriginalBuffer = originalBuffer.Width * originalBuffer.Height;
            for (var i = 0; i < originalBuffer.Channels; i++)
                for (var j = 0; j < originalBuffer.Planes; j++)
                    for (var k = 0; k < originalBuffer.Width; k++)
                    {
                        // For each original pixel (k, l), the paired new-buffer index comes from
                        // truncating k*widthFactor and l*heightFactor, a nearest-neighbour pairing
                        // with no interpolation.
                        for (var l = 0; l < originalBuffer.Height; l++)
                        {
                            *((float*)originalPtr + (l * originalBuffer.Width + k + j * offsetYOriginalBuffer + i * offsetZOriginalBuffer)) =
                            *((float*)newBufferPtr + ((int)(l * heightFactor) * widthNew + (int)(k * widthFactor) + j * offsetYNewBuffer + i * offsetZNewBuffer));
                        }
                    }
        }

        /// <summary>
        /// Stores ImageBuffer as new image in the document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="name">The name.</param>
        /// <param name="image">The image.</param>
        public static void StoreImage(Document document, string name, ImageBuffer image)
        {
            // Creates a scope on the document's image stack with a fresh GUID as id, one frame, a
            // pixel size of 1 in x, y and z, and bounds covering the whole image.
            ImageStackPtr istack = document.TryGetImageStack();
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, image.Width, image.Height);
            ScopeDescription scopeD = new ScopeDescription()
            {
                Id = System.Guid.NewGuid().ToString(),
                Name = name,
                Channels = image.Channels,
                Frames = 1,
                PixelSize = new PixelSize(1.0, 1.0, 1.0),
                PixelType = image.PixelType,
                Planes = image.Planes,
                Bounds = rect
            };

            ScopeBasePtr scopePtr = istack.CreateScope(scopeD);

            // All data goes to frame 0, and each channel and plane pair is written as one
            // image-sized rectangle.
            var frame = 0;
            for (Int32 c = 0; c < image.Channels; c++)
                for (Int32 p = 0; p < image.Planes; p++)
                {
                    if (image.IsManaged)
                    {
                        // Managed data is indexed in elements, channel-major. With 5 planes and a
                        // 100x100 image, channel 1, plane 2 starts at (5*1+2)*10000 = 70000.
                        var bufferIndex = (image.Planes * c + p) * image.Width * image.Height;
                        scopePtr.WriteChannelData(image.Data, bufferIndex, rect, frame, p, c);
                    }
                    else
                    {
                        // IntPtr addition counts bytes, so c*ChannelSize and
                        // p*Width*Height*SampleSize are used here as byte offsets.
                        var pointer = image.DataPtr + c * image.ChannelSize + p * image.Width * image.Height * image.SampleSize;
                        scopePtr.writeChannelData(pointer, rect, frame, p, c);
                    }
                }
        }

    }
}
