/*
 * Holds per-pixel classifier feature values in unmanaged memory, one block per feature per
 * channel, and reorders them for a learner. The constructor allocates every block from the given
 * sample counts. GetFeatureBuffer exposes one block as an ImageBuffer view for a feature to fill,
 * and GetFeaturesAsArray or CopyFeatureBufferChunk read all blocks back in block order. Dispose
 * frees the blocks, after which neither the views nor the read methods may be used.
 */
using System.Collections.Generic;
using System;
using calnera.ImageAbstraction;
using System.Runtime.InteropServices;

namespace calnera.analysis.classifier
{
    // simple interlop class to handle multiple feature sample counts.
    // since operation uses arrays of the same size it is not sufficient to directly use the sample dimension
    // and handle just an array of ImageBuffers.
    public class FeatureMultiBuffer : IDisposable
    {
        /// <summary>
        /// One unmanaged block per entry of sampleCounts, indexed as channel * featuresPerChannel +
        /// feature.
        /// </summary>
        nint[] data;
        private int width;
        private int height;
        private int depth;
        private int channels;
        private int featuresPerChannel;
        /// <summary>
        /// The caller's list repeated once per channel; for example, [1, 3] with 2 channels becomes
        /// [1, 3, 1, 3].
        /// </summary>
        private System.Collections.Generic.List<int> sampleCounts;
        /// <summary>
        /// Sum of the expanded sampleCounts, 8 in the example above.
        /// </summary>
        private int totalSamples;

        public FeatureMultiBuffer(int width, int height, int depth, List<int> sampleCounts, int channels)
        {
            this.data = new IntPtr[sampleCounts.Count * channels];
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.channels = channels;
            this.featuresPerChannel = sampleCounts.Count;

            //each feature should range over all samples on all channels -> store sample counts 1 for each channel
            this.sampleCounts = new System.Collections.Generic.List<int>();
            for (int iChannel = 0; iChannel < this.channels; ++iChannel)
            {
                for (int i = 0; i < sampleCounts.Count; ++i)
                {
                    this.sampleCounts.Add(sampleCounts[i]);
                }
            }

            totalSamples = 0;
            // Byte size of one float sample plane, e.g. 100x100x10 gives 400000 bytes; this int
            // product is computed in 64 bits to hold very large volumes.
            var pixelCount = (long)width * height * depth * (int)IplUtil.BytesPerPixel(PixelType.FGray32);
            for (int i = 0; i < this.sampleCounts.Count; ++i)
            {
                // Each block holds its feature's samples as consecutive float planes of width *
                // height * depth values each.
                data[i] = Marshal.AllocHGlobal(new IntPtr(pixelCount * this.sampleCounts[i] ));
                totalSamples += this.sampleCounts[i];
            }
        }

        public int Depth
        {
            get
            {
                return depth;
            }
        }

        public int SampleCount
        {
            get
            {
                return totalSamples;
            }
        }

        public long PixelCount
        {
            get
            {
                return (long)width * (long)height * depth;
            }
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public int Channels
        {
            get { return channels; }
        }

        public int SamplesPerChannel
        {
            // Total samples spread evenly over channels; for example, 8 / 2 = 4.
            get { return SampleCount / Channels; }
        }

        public int FeaturesPerChannel
        {
            get { return featuresPerChannel; }
        }

        public ImageBuffer GetFeatureBuffer(int featureIndex)
        {
            // The upper bound equals the length of data, so any block index is accepted.
            if (featureIndex < 0 || featureIndex >= featuresPerChannel * channels)
            {
                throw new ArgumentOutOfRangeException("Feature index is out of range.");
            }

            // The view points into memory this object owns and frees in Dispose, and has one
            // channel per sample of that feature.
            return ImageBuffer.CreateView(PixelType.FGray32, data[featureIndex], width, height, depth, sampleCounts[featureIndex]);
        }

        public ImageBuffer GetIlastikFeatureBuffer(int feature, int channel)
        {
            throw new NotImplementedException("Use FeatureMultiBufferVigraWrapper instead for old ilastik trainings.");
        }

        public unsafe float[,] GetFeaturesAsArray()
        {
            // One row per sample and one column per pixel, with rows ordered by block and then by
            // sample within the block.
            var samples = new float[totalSamples, this.PixelCount];

            var sampleIndex = 0;

            for (int i = 0; i < sampleCounts.Count; ++i)
            {
                float* pData = (float*)data[i];
                for (int j = 0; j < sampleCounts[i]; j++)
                {
                    // Sample j of a block starts j * PixelCount floats into the block.
                    long offset = j * PixelCount;
                    for (long k = 0; k < PixelCount; ++k)
                    {
                        samples[sampleIndex, k] = pData[k + offset];
                    }
                    sampleIndex++;
                }
            }

            return samples;
        }

        public unsafe void CopyFeatureBufferChunk(float[] featureArray, int offset, int chunkSize)
        {
            // The array is pixel-major: chunkSize rows of totalSamples values each, so 8 samples
            // with a chunkSize of 4 need exactly 32 floats.
            if ( featureArray.Length != totalSamples * chunkSize)
            {
                throw new ArgumentException("featureArray has wrong dimensions");
            }

            // Counts floats here, whereas the constructor's pixelCount counts bytes.
            var pixelCount = width * height * depth;

            for (int i = 0; i < chunkSize; i++)
            {
                var rowOffset = totalSamples * i;
                // offset is a flat pixel index into every sample plane; row i of the chunk reads
                // pixel offset + i.
                int pixelOffset = offset + i;
                for (int j = 0, accIndex = 0; j < sampleCounts.Count; j++)
                { 
                    float* pData = (float*)data[j];
                    for (int k = 0; k < sampleCounts[j]; k++)
                    {
                        // Gathers every sample for this pixel in block order. With counts [1, 3,
                        // 1, 3], row slot 0 comes from block 0 and slots 1 to 3 come from the
                        // three planes of block 1.
                        featureArray[rowOffset + accIndex] = pData[pixelCount * k + pixelOffset];
                        accIndex++;
                    }
                }
            }
        }

        public void Dispose()
        {
            // Each freed pointer is zeroed and data is set to null, so a second Dispose call does
            // nothing.
            if (data != null)
            {
                for (int i = 0; i < sampleCounts.Count; ++i)
                {
                    if (data[i] != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(data[i]);
                        data[i] = IntPtr.Zero;
                    } 
                }

                data = null;
            }
        }

    }
}
