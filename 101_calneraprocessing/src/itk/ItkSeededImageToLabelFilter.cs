/*
 * Runs a native ITK region labeling that starts from a seed label block and a scalar intensity
 * block. It produces either a uint label block or a stack of float intermediate layers, plus the
 * number of objects found. The public methods check all three blocks, then dispatch on the input
 * pixel type to generic methods that pin every array, describe each one to native code and call it
 * with progress and cancel callbacks. Every native call uses Settings[0], and a non-zero return
 * code becomes an exception naming the filter Id.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.processing.itk
{
    class ItkSeededImageToLabelFilter : ItkProcessingObject, SeededImageToLabelFilter
    {
        /// <summary>
        /// Selects the native seeded filter, which is passed with each processing call and with the
        /// property query.
        /// </summary>
        public ItkSeededImageToLabelFilterIds Id;

        /// <summary>
        /// Seeds and output are both uint label blocks, while the input may be any of the four
        /// scalar types. Each buffer only has to be at least as long as its own block volume.
        /// </summary>
        unsafe public virtual void ProcessBlock(ProcessingBlock input, LabelProcessingBlock seeds, LabelProcessingBlock output, out long objectCount, IProgressMonitor monitor)
        {
            if (input == null || input.Buffer == null)
                throw new ArgumentNullException(nameof(input));
            if (seeds == null || seeds.Buffer == null)
                throw new ArgumentNullException(nameof(seeds));
            if (output == null || output.Buffer == null)
                throw new ArgumentNullException(nameof(output));
            if (monitor == null)
                throw new ArgumentNullException(nameof(monitor));
            // Each buffer is checked against its own bounds only, so this method itself places no
            // size relation between the three blocks.
            if (input.Buffer.Length < input.Bounds.SizeX * input.Bounds.SizeY * input.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", nameof(input) + " buffer");
            if (seeds.Buffer.Length < seeds.Bounds.SizeX * seeds.Bounds.SizeY * seeds.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", "seeds buffer");
            if (output.Buffer.Length < output.Bounds.SizeX * output.Bounds.SizeY * output.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", "output buffer");

            // Only the input type drives the dispatch; seeds are always handled as uint.
            switch (input.Type)
            {
                case PixelType.UInt8:
                    ProcessBlock<byte>(input, seeds, output, out objectCount, monitor);
                    break;
                case PixelType.UInt16:
                    ProcessBlock<ushort>(input, seeds, output, out objectCount, monitor);
                    break;
                case PixelType.UInt32:
                    ProcessBlock<uint>(input, seeds, output, out objectCount, monitor);
                    break;
                case PixelType.Float32:
                    ProcessBlock<float>(input, seeds, output, out objectCount, monitor);
                    break;
                default:
                    throw new ArgumentException("Invalid pixel type", "input type");
            }
        }

        unsafe void ProcessBlock<PixelType>(ProcessingBlock input, LabelProcessingBlock seeds, LabelProcessingBlock output, out long objectCount, IProgressMonitor monitor)
            where PixelType : unmanaged
        {
            // The three arrays are pinned in nested fixed blocks so that all raw pointers stay
            // valid for the whole native call.
            fixed (PixelType* inputPtr = (PixelType[])input.Buffer)
            {
                fixed (uint* seedsPtr = seeds.Buffer)
                {
                    fixed (uint* outputPtr = output.Buffer)
                    {
                        NativeMethods.ProcessingBlock itkInput;
                        itkInput.bounds = TransformToITK(input.Bounds);
                        itkInput.pixelType = (NativeMethods.VoxelType)input.Type;
                        itkInput.buffer = inputPtr;

                        // Seeds are described with the same VoxelType.ULong tag as the output
                        // labels, matching their uint storage.
                        NativeMethods.ProcessingBlock itkSeeds;
                        itkSeeds.bounds = TransformToITK(seeds.Bounds);
                        itkSeeds.pixelType = NativeMethods.VoxelType.ULong;
                        itkSeeds.buffer = seedsPtr;

                        NativeMethods.ProcessingBlock itkOutput;
                        itkOutput.bounds = TransformToITK(output.Bounds);
                        itkOutput.pixelType = NativeMethods.VoxelType.ULong;
                        itkOutput.buffer = outputPtr;

                        // The native count lands in this local and is copied into objectCount
                        // after the callback wrapper has been disposed. On failure the exception
                        // skips that copy.
                        long count = 0;
                        using (NativeMethods.ProgressCallback progressCallback = new NativeMethods.ProgressCallback(monitor))
                        {
                            if (Settings[0].Run(settingsPtr => NativeMethods.ITKProcessSeededImageToLabel
                                (this.Id, settingsPtr, ref itkInput, ref itkSeeds, ref itkOutput, ref count, progressCallback.Progress, progressCallback.Cancel)) != 0)
                            {
                                throw new Exception($"Error while labeling block: {this.Id}");
                            }
                        }
                        objectCount = count;
                    }
                }
            }
        }

        /// <summary>
        /// Same checks as ProcessBlock, except that the output is a layered float array. It needs
        /// at least one layer, and each layer must hold at least the output block volume.
        /// </summary>
        unsafe public virtual void ProcessBlockWithIntermediateSteps(ProcessingBlock input, LabelProcessingBlock seeds, IntermediateBlock output, out long objectCount, IProgressMonitor monitor)
        {
            if (input == null || input.Buffer == null)
                throw new ArgumentNullException(nameof(input));
            if (seeds == null || seeds.Buffer == null)
                throw new ArgumentNullException(nameof(seeds));
            if (output == null || output.Buffers == null || output.Buffers.GetLength(0) == 0)
                throw new ArgumentNullException(nameof(output));
            if (monitor == null)
                throw new ArgumentNullException(nameof(monitor));
            if (input.Buffer.Length < input.Bounds.SizeX * input.Bounds.SizeY * input.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", nameof(input) + " buffer");
            if (seeds.Buffer.Length < seeds.Bounds.SizeX * seeds.Bounds.SizeY * seeds.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", "seeds buffer");
            if (output.Buffers.GetLength(1) < output.Bounds.SizeX * output.Bounds.SizeY * output.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", "output buffer");

            switch (input.Type)
            {
                case PixelType.UInt8:
                    ProcessBlockWithIntermediateSteps<byte>(input, seeds, output, out objectCount, monitor);
                    break;
                case PixelType.UInt16:
                    ProcessBlockWithIntermediateSteps<ushort>(input, seeds, output, out objectCount, monitor);
                    break;
                case PixelType.UInt32:
                    ProcessBlockWithIntermediateSteps<uint>(input, seeds, output, out objectCount, monitor);
                    break;
                case PixelType.Float32:
                    ProcessBlockWithIntermediateSteps<float>(input, seeds, output, out objectCount, monitor);
                    break;
                default:
                    throw new ArgumentException("Invalid pixel type", "input type");
            }
        }

        unsafe void ProcessBlockWithIntermediateSteps<PixelType>(ProcessingBlock input, LabelProcessingBlock seeds, IntermediateBlock output, out long objectCount, IProgressMonitor monitor)
            where PixelType : unmanaged
        {
            fixed (PixelType* inputPtr = (PixelType[])input.Buffer)
            {
                fixed (uint* seedsPtr = seeds.Buffer)
                {
                    // Pinning the two-dimensional array gives a pointer to its first float. The
                    // layers are contiguous in row-major order: layerCount rows of layerSize
                    // values.
                    fixed (float* outputPtr = output.Buffers)
                    {
                        NativeMethods.ProcessingBlock itkInput;
                        itkInput.bounds = TransformToITK(input.Bounds);
                        itkInput.pixelType = (NativeMethods.VoxelType)input.Type;
                        itkInput.buffer = inputPtr;

                        NativeMethods.ProcessingBlock itkSeeds;
                        itkSeeds.bounds = TransformToITK(seeds.Bounds);
                        itkSeeds.pixelType = NativeMethods.VoxelType.ULong;
                        itkSeeds.buffer = seedsPtr;

                        NativeMethods.IntermediateBlock itkOutput;
                        itkOutput.bounds = TransformToITK(output.Bounds);
                        itkOutput.layerCount = output.Buffers.GetLength(0);
                        itkOutput.layerSize = output.Buffers.GetLength(1);
                        itkOutput.data = outputPtr;

                        long count = 0;
                        using (NativeMethods.ProgressCallback progressCallback = new NativeMethods.ProgressCallback(monitor))
                        {
                            // A non-zero result from the native call, passed back through Run,
                            // raises the exception below.
                            if (Settings[0].Run(settingsPtr => NativeMethods.ITKProcessSeededImageToLabelWithIntermediateSteps(
                                this.Id, settingsPtr, ref itkInput, ref itkSeeds, ref itkOutput, ref count, progressCallback.Progress, progressCallback.Cancel)) != 0)
                            {
                                throw new Exception($"Error while labeling block: {this.Id}");
                            }
                        }
                        objectCount = count;
                    }
                }
            }
        }

        /// <summary>
        /// Answers the base class's property query through the seeded native entry point for this
        /// Id.
        /// </summary>
        protected override int DetermineProperties(IntPtr settings, ref NativeMethods.ProcessingProperties props) => NativeMethods.ITKDetermineSeededImageToLabelProperties(Id, settings, ref props);
    }
}
