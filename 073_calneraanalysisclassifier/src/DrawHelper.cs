/*
 * Turns image data into GDI+ bitmaps for display, and also upscales and pastes bitmaps. Feature,
 * class and probability buffers are read as unmanaged planar memory, one width*height plane per
 * band. Their pixels are written straight into locked 32bpp ARGB bitmap memory in B, G, R, A byte
 * order. Feature rendering first calls GetRelaxedExtrema to get a 2.5% to 97.5% quantile range for
 * each band. ComputeColorComponent then maps every value into 0..255 using that range. All three
 * buffer converters return null for a wrong pixel type or a managed buffer.
 */
using calnera.ImageAbstraction;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace calnera.analysis.classifier
{
    public class DrawHelper
    {
        /// <summary>
        /// Stretches the axis with the larger physical pixel size by the pixel-size ratio, so
        /// output pixels come out square, and applies zoom to both axes. Example: a 10x10 image,
        /// zoom 1.5, pixelSizeX 2, pixelSizeY 1 gives unitRelationX 2 and unitRelationY 1, so the
        /// output is ceil(30) by ceil(15), i.e. 30x15.
        /// </summary>
        public static Bitmap UpScaleImage(Bitmap image, double zoom, double pixelSizeX, double pixelSizeY)
        {
            // Returns the input instance itself, not a copy, for null or degenerate images.
            if (image == null || image.Width <= 1 || image.Height <= 1) return image;

            double unitRelationX = Math.Max(pixelSizeX / pixelSizeY, 1);
            double unitRelationY = Math.Max(pixelSizeY / pixelSizeX, 1);

            int upscaledHeight = (int)Math.Ceiling(image.Height * zoom * unitRelationY);
            int upscaledWidth = (int)Math.Ceiling(image.Width * zoom * unitRelationX);

            Bitmap upscaledImage = new Bitmap(upscaledWidth, upscaledHeight);
            for (int x = 0; x < upscaledWidth; x++)
            {
                for (int y = 0; y < upscaledHeight; y++)
                {
                    // Nearest-neighbour sampling: maps the target coordinate back to the source,
                    // subtracts half a pixel, truncates and clamps. With zoom*unitRelationX = 3,
                    // x=4 gives 0.83, so source column 0, and x=5 gives 1.17, so column 1.
                    // Truncation turns small negatives such as -0.5 into 0, and the clamp keeps
                    // the edges in range.
                    int sampleX = Math.Max(0, Math.Min((int)((x / (zoom * unitRelationX)) - 0.5), image.Width - 1));
                    int sampleY = Math.Max(0, Math.Min((int)((y / (zoom * unitRelationY)) - 0.5), image.Height - 1));
                    upscaledImage.SetPixel(x, y, image.GetPixel(sampleX, sampleY));
                }
            }
            return upscaledImage;
        }

        /// <summary>
        /// Modifies Image in place. Sub-images one pixel wide or high, or smaller, are ignored.
        /// </summary>
        public static void AddSubImageData(Image subImage, Image Image, PointF point)
        {
            if (subImage == null || subImage.Height <= 1 || subImage.Width <= 1) return;

            // Clearing first means transparent parts of subImage leave transparent pixels behind
            // instead of letting the earlier content show through after the draw blends over it.
            using (Graphics g = Graphics.FromImage(Image))
            {
                // Define the region you want to clear
                g.SetClip(new RectangleF(point.X, point.Y, subImage.Width, subImage.Height));

                // Clear that region to make it transparent
                g.Clear(Color.Transparent);

                // Reset the clipping region
                g.ResetClip();

                // Draw the subImage at the specified point
                g.DrawImage(subImage, point);
            }
        }

        /// <summary>Takes a feature buffer and creates an rgb image of the feature bands with alpha=255.</summary>
        public static unsafe Bitmap CreateImageFromFeatureBuffer(calnera.ImageAbstraction.ImageBuffer featureBuffer, Rectangle imageDataBounds)
        {
            // Bails out with null before any pointer is taken from an unusable buffer.
            if (!featureBuffer.IsAllocated ||
                featureBuffer.PixelType != calnera.ImageAbstraction.PixelType.Float32 ||
                featureBuffer.IsManaged)
                return null;

            int numBands = featureBuffer.Channels;
            int width = featureBuffer.Width;
            int height = featureBuffer.Height;

            // The extrema cover only the Width x Height part of imageDataBounds, indexed from the
            // buffer origin. The rectangle's X and Y are not used.
            GetRelaxedExtrema(featureBuffer, imageDataBounds, out var minValues, out var maxValues);
            if (minValues.Length != numBands || maxValues.Length != numBands) throw new Exception("Extrema calculation not succesfull");

            float*[] featureValuesPtr = new float*[numBands];
            int offsetToNextPlane = width * height;
            unsafe
            {
                for (var bandIdx = 0; bandIdx < numBands; bandIdx++)
                {
                    // Each band plane starts width*height 4-byte elements after the previous one;
                    // int* and float* have the same element size.
                    featureValuesPtr[bandIdx] = (float*)((int*)featureBuffer.DataPtr.ToPointer() + offsetToNextPlane * bandIdx);
                }
            }

            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            try
            {
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                //create only 1 band for 1d data and 3 for 2d
                var numChannels = (numBands == 1 ? 1 : 3);
                // This array is reused across pixels. With two bands, slot 2 is never written and
                // stays 0, so blue is always 0. With one band, every index modulo 1 is 0, which
                // gives grey.
                int[] colorComponentValues = new int[numChannels];

                unsafe
                {
                    for (int y = 0; y < height; y++)
                    {
                        int offsetFeatureValues = y * width;
                        byte* bitmapPtr = (byte*)data.Scan0.ToPointer() + y * data.Stride;

                        for (int x = 0; x < width; x++)
                        {
                            for (int bandIdx = 0; bandIdx < Math.Min(numBands, 3); bandIdx++) // Assuming at least 3 bands (RGB)
                            {
                                var value = featureValuesPtr[bandIdx][x + offsetFeatureValues];
                                colorComponentValues[bandIdx % numChannels] = ComputeColorComponent(value, minValues[bandIdx], maxValues[bandIdx]);
                            }
                            // Bands past the third are folded into the colour slots by maximum.
                            // Band 3 joins red, band 4 joins green, band 5 joins blue, and so on
                            // cyclically.
                            for (int bandIdx = 3; bandIdx < numBands; bandIdx++) // Assuming more than 3 bands, merge them into the first bands
                            {
                                var value = featureValuesPtr[bandIdx][x + offsetFeatureValues];
                                var oldValue = colorComponentValues[bandIdx % numChannels];
                                colorComponentValues[bandIdx % numChannels] = Math.Max(oldValue, ComputeColorComponent(value, minValues[bandIdx], maxValues[bandIdx]));
                            }
                            *(bitmapPtr) = (byte)colorComponentValues[2 % numChannels]; // Blue
                            *(bitmapPtr + 1) = (byte)colorComponentValues[1 % numChannels]; // Green
                            *(bitmapPtr + 2) = (byte)colorComponentValues[0 % numChannels]; // Red
                            *(bitmapPtr + 3) = 255; // Alpha

                            bitmapPtr += 4; // Move to the next pixel
                        }
                    }
                }
                // If any step throws, the catch swallows it and the caller gets null instead of an
                // exception.
                bitmap.UnlockBits(data);
            }
            catch
            {
                bitmap = null;
            }

            return bitmap;
        }

        /// <summary>Takes a class buffer and creates an rgba image where all pixel with value 0 are transparent</summary>
        public static unsafe Bitmap ClassBufferToBitmap(calnera.ImageAbstraction.ImageBuffer classBuffer, int[] colors)
        {
            // An empty, non-Int8 or managed class buffer yields null.
            if (classBuffer.Width * classBuffer.Height == 0 ||
                classBuffer.PixelType != calnera.ImageAbstraction.PixelType.Int8 ||
                classBuffer.IsManaged)
                return null;

            Bitmap bitmap = new Bitmap(classBuffer.Width, classBuffer.Height, PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, classBuffer.Width, classBuffer.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            // Each class value is used directly as an index into colors. colors therefore needs an
            // entry for every non-zero class value present in the buffer, up to 255.
            var colorsSpan = colors.Select(c => Color.FromArgb(c)).ToArray();
            unsafe
            {
                byte* bitmapValuePtr = (byte*)data.Scan0.ToPointer();
                byte* classBufferValuePtr = (byte*)classBuffer.DataPtr.ToPointer();

                for (uint y = 0; y < classBuffer.Height; y++)
                {
                    for (uint i = 0; i < classBuffer.Width; i++)
                    {
                        // Assumes a bitmap row is exactly 4*width bytes, which holds for 32bpp
                        // formats. The class buffer is read as one contiguous byte plane. Example:
                        // width 100, i=3, y=2 gives source byte 203 and bitmap offset 812.
                        var couponIdx = 4 * (i + (int)y * (int)classBuffer.Width);
                        var sampleValue = *(classBufferValuePtr + i + (int)y * (int)classBuffer.Width);
                        // Class 0 becomes fully transparent black. Every other class gets its
                        // colour, including that colour's own alpha.
                        if (sampleValue != 0)
                        {
                            *(bitmapValuePtr + couponIdx + 0) = colorsSpan[sampleValue].B;
                            *(bitmapValuePtr + couponIdx + 1) = colorsSpan[sampleValue].G;
                            *(bitmapValuePtr + couponIdx + 2) = colorsSpan[sampleValue].R;
                            *(bitmapValuePtr + couponIdx + 3) = colorsSpan[sampleValue].A;
                        }
                        else
                        {
                            *(bitmapValuePtr + couponIdx + 0) = 0;
                            *(bitmapValuePtr + couponIdx + 1) = 0;
                            *(bitmapValuePtr + couponIdx + 2) = 0;
                            *(bitmapValuePtr + couponIdx + 3) = 0;
                        }
                    }
                }
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        /// <summary>Takes a float buffer and creates an rgba image where the intensity is turned into the alpha channel with color</summary>
        public static unsafe Bitmap ProbabilityBufferToImage(calnera.ImageAbstraction.ImageBuffer floatBuffer, Color color)
        {
            // Only the first float plane is read, and every pixel gets the same colour.
            if (floatBuffer.PixelType !=calnera.ImageAbstraction.PixelType.Float32 ||
                floatBuffer.IsManaged)
                return null;

            Bitmap bitmap = new Bitmap(floatBuffer.Width, floatBuffer.Height, PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, floatBuffer.Width, floatBuffer.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            unsafe
            {
                byte* bitmapPtr = (byte*)data.Scan0.ToPointer();
                float* floatPtr = (float*)floatBuffer.DataPtr.ToPointer();

                for (int y = 0; y < floatBuffer.Height; y++)
                {
                    // The row offset of width*4 equals the stride for 32bpp bitmaps.
                    byte* rowPtr = bitmapPtr + y * floatBuffer.Width * 4;
                    float* rowFloatPtr = floatPtr + y * floatBuffer.Width;

                    for (int x = 0; x < floatBuffer.Width; x++)
                    {
                        int idx = x * 4;
                        rowPtr[idx] = color.B;
                        rowPtr[idx + 1] = color.G;
                        rowPtr[idx + 2] = color.R;
                        // Probabilities are expected in 0..1 and are truncated into alpha, so 0.5
                        // becomes 127 and 1.0 becomes 255.
                        rowPtr[idx + 3] = (byte)(255.0f * rowFloatPtr[x]);
                    }
                }
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        /// <summary>
        /// Works in two passes over the region at the buffer origin. The first finds the exact
        /// minimum and maximum per band. The second builds a 1000-bin histogram between them and
        /// replaces them with the 2.5% and 97.5% quantiles, so a few outliers cannot squeeze the
        /// colour range. Unlike the public converters, it throws on a bad buffer.
        /// </summary>
        private static unsafe void GetRelaxedExtrema(calnera.ImageAbstraction.ImageBuffer featureBuffer, Rectangle imageDataBounds, out double[] minValue, out double[] maxValue)
        {
            if (!featureBuffer.IsAllocated ||
                featureBuffer.PixelType != calnera.ImageAbstraction.PixelType.Float32 ||
                featureBuffer.IsManaged)
                throw new ArgumentException("Feature buffer must be an allocated, unmanaged buffer of type Float32");

            int numBands = featureBuffer.Channels;
            int width = featureBuffer.Width;
            int height = featureBuffer.Height;
            minValue = new double[numBands];
            maxValue = new double[numBands];

            float*[] featureValuesPtr = new float*[numBands];
            int offsetToNextPlane = width * height;

            for (var bandIdx = 0; bandIdx < numBands; bandIdx++)
            {
                featureValuesPtr[bandIdx] = (float*)((int*)featureBuffer.DataPtr.ToPointer() + offsetToNextPlane * bandIdx);
                // These sentinels survive unchanged if the region is empty, and the band is then
                // skipped below.
                minValue[bandIdx] = double.MaxValue;
                maxValue[bandIdx] = double.MinValue;
            }

            for (int y = 0; y < imageDataBounds.Height; y++)
            {
                for (int x = 0; x < imageDataBounds.Width; x++)
                {
                    for (int bandIdx = 0; bandIdx < numBands; bandIdx++)
                    {
                        minValue[bandIdx] = Math.Min((double)featureValuesPtr[bandIdx][y * width + x], minValue[bandIdx]);
                        maxValue[bandIdx] = Math.Max((double)featureValuesPtr[bandIdx][y * width + x], maxValue[bandIdx]);
                    }
                }
            }
            var numberOfBins = 1000;
            // A single histogram object is reused for every band; its frequencies are reset at the
            // start of each band.
            var histogram = new calnera.processing.data.Histogram()
            {
                NumberOfBins=numberOfBins,
                Frequencies=new long[numberOfBins]
            };
            for (var bandIdx = 0; bandIdx < numBands; bandIdx++)
            {
                // Constant bands, where minimum equals maximum, keep their exact extrema and get
                // no histogram, since its range would have zero width.
                if (minValue[bandIdx] >= maxValue[bandIdx]) continue;

                histogram.Minimum = minValue[bandIdx];
                histogram.Maximum = maxValue[bandIdx];
                for (int o = 0; o < numberOfBins; o++)
                    histogram.Frequencies[o] = 0;

                for (int y = 0; y < imageDataBounds.Height; y++)
                {
                    for (int x = 0; x < imageDataBounds.Width; x++)
                    {
                        int index = histogram.GetBin((double)featureValuesPtr[bandIdx][y * width + x]);
                        histogram.Frequencies[index]++;
                    }
                }
                // The quantiles replace the exact extrema in place, so the out arrays hold the
                // relaxed range when the method returns.
                minValue[bandIdx] = calnera.processing.data.HistogramThresholder.ComputeQuantile(0.025, histogram, new NullProgressMonitor());
                maxValue[bandIdx] = calnera.processing.data.HistogramThresholder.ComputeQuantile(0.975, histogram, new NullProgressMonitor());
            }
        }

        /// <summary>
        /// Copies the Width x Height region of one channel, starting at the buffer origin, row by
        /// row into a new float array. It returns that array pinned, so the handle must be freed
        /// with Free before the garbage collector can move or reclaim the array.
        /// </summary>
        private static unsafe GCHandle CreateSubBuffer(calnera.ImageAbstraction.ImageBuffer featureBuffer, Rectangle imageDataBounds, int channelToCopy)
        {
            float[] float32array = new float[imageDataBounds.Width * imageDataBounds.Height];
            float* valuePtr;
            {
                IntPtr ptr = featureBuffer.DataPtr;
                valuePtr = (float*)(((int*)ptr.ToPointer()) + channelToCopy * featureBuffer.Width * featureBuffer.Height);
            }

            fixed (float* tmp = float32array)
            {
                for (int y = 0; y < imageDataBounds.Height; y++)
                {
                    float* rowSrc = valuePtr + y * featureBuffer.Width;
                    float* rowDst = tmp + y * imageDataBounds.Width;
                    // Byte count is the row width times 4, the size of a float.
                    Buffer.MemoryCopy(rowSrc, rowDst, imageDataBounds.Width * 4, imageDataBounds.Width * 4);
                }
            }

            return GCHandle.Alloc(float32array, GCHandleType.Pinned);
        }

        /// <summary>
        /// Linear rescale from [min, max] to [0, 255] with clamping and truncation. For min 10 and
        /// max 20, the value 15 gives 127, 25 gives 255 and 5 gives 0.
        /// </summary>
        private static int ComputeColorComponent(double value, double min, double max)
        {
            double scaledComponent = (value - min) / (max - min);
            scaledComponent = Math.Max(0, Math.Min(1, scaledComponent));
            return (int)(scaledComponent * 255);
        }
    }
}
