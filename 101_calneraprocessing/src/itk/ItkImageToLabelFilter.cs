/*
 * Runs a native ITK filter that turns one block of scalar pixels into a block of uint labels and
 * reports how many objects it found. The public methods validate the blocks and dispatch on pixel
 * type. The generic methods pin the arrays, describe them to native code and collect the object
 * count through a ref argument. Compound pixel types are not split here and fall to the
 * invalid-type branch, and every native call uses Settings[0].
 */
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.processing.itk
{
    class ItkImageToLabelFilter : ItkProcessingObject, ImageToLabelFilter
    {
        /// <summary>
        /// Chooses the native labeling filter, which is passed with every native call and with the
        /// property query.
        /// </summary>
        public ItkImageToLabelFilterIds Id;

        unsafe public virtual void ProcessBlock(ProcessingBlock input, LabelProcessingBlock output, out long objectCount, IProgressMonitor monitor)
        {
            if (input == null || input.Buffer == null)
                throw new ArgumentNullException(nameof(input));
            if (output == null || output.Buffer == null)
                throw new ArgumentNullException(nameof(output));
            if (monitor == null)
                throw new ArgumentNullException(nameof(monitor));
            if (input.Buffer.Length < input.Bounds.SizeX * input.Bounds.SizeY * input.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", "input1 buffer");
            // Lengths are element counts: the label buffer needs at least SizeX*SizeY*SizeZ uint
            // entries.
            if (output.Buffer.Length < output.Bounds.SizeX * output.Bounds.SizeY * output.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", "output buffer");

            // Only the four scalar types are accepted; anything else, RGB included, throws
            // ArgumentException before any native work.
            switch (input.Type)
            {
                case PixelType.UInt8:
                    ProcessBlock<byte>(input, output, out objectCount, monitor);
                    break;
                case PixelType.UInt16:
                    ProcessBlock<ushort>(input, output, out objectCount, monitor);
                    break;
                case PixelType.UInt32:
                    ProcessBlock<uint>(input, output, out objectCount, monitor);
                    break;
                case PixelType.Float32:
                    ProcessBlock<float>(input, output, out objectCount, monitor);
                    break;
                default:
                    throw new ArgumentException("Invalid pixel type", "input type");
            }
        }

        unsafe void ProcessBlock<PixelType>(ProcessingBlock input, LabelProcessingBlock output, out long objectCount, IProgressMonitor monitor)
            where PixelType : unmanaged
        {
            fixed (PixelType* inputPtr = (PixelType[])input.Buffer)
            {
                // The label array is pinned as uint and described to native code as
                // VoxelType.ULong, whatever the input type.
                fixed (uint* outputPtr = output.Buffer)
                {
                    NativeMethods.ProcessingBlock itkInput;
                    itkInput.bounds = TransformToITK(input.Bounds);
                    itkInput.pixelType = (NativeMethods.VoxelType)input.Type;
                    itkInput.buffer = inputPtr;

                    NativeMethods.ProcessingBlock itkOutput;
                    itkOutput.bounds = TransformToITK(output.Bounds);
                    itkOutput.pixelType = NativeMethods.VoxelType.ULong;
                    itkOutput.buffer = outputPtr;

                    // Native code writes the object count through this local. The count reaches
                    // objectCount only after the call has returned zero; otherwise the exception
                    // is thrown before the copy.
                    long count = 0;
                    using (NativeMethods.ProgressCallback progressCallback = new NativeMethods.ProgressCallback(monitor))
                    {
                        if (Settings[0].Run(settingsPtr => NativeMethods.ITKProcessImageToLabel
                            (this.Id, settingsPtr, ref itkInput, ref itkOutput, ref count, progressCallback.Progress, progressCallback.Cancel)) != 0)
                        {
                            throw new Exception($"Error while labeling block: {this.Id}");
                        }
                        objectCount = count;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the filter's intermediate float layers instead of labels while still returning
        /// the object count. An output with no layers is rejected with ArgumentNullException.
        /// </summary>
        public virtual void ProcessBlockWithIntermediateSteps(ProcessingBlock input, IntermediateBlock output, out long objectCount, IProgressMonitor monitor)
        {
            if (input == null || input.Buffer == null)
                throw new ArgumentNullException(nameof(input));
            if (output == null || output.Buffers == null || output.Buffers.GetLength(0) == 0)
                throw new ArgumentNullException(nameof(output));
            if (monitor == null)
                throw new ArgumentNullException(nameof(monitor));
            if (input.Buffer.Length < input.Bounds.SizeX * input.Bounds.SizeY * input.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", "input1 buffer");
            if (output.Buffers.GetLength(1) < output.Bounds.SizeX * output.Bounds.SizeY * output.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", "output buffer");

            switch (input.Type)
            {
                case PixelType.UInt8:
                    ProcessBlockWithIntermediateSteps<byte>(input, output, out objectCount, monitor);
                    break;
                case PixelType.UInt16:
                    ProcessBlockWithIntermediateSteps<ushort>(input, output, out objectCount, monitor);
                    break;
                case PixelType.UInt32:
                    ProcessBlockWithIntermediateSteps<uint>(input, output, out objectCount, monitor);
                    break;
                case PixelType.Float32:
                    ProcessBlockWithIntermediateSteps<float>(input, output, out objectCount, monitor);
                    break;
                default:
                    throw new ArgumentException("Invalid pixel type", "input type");
            }
        }

        unsafe void ProcessBlockWithIntermediateSteps<PixelType>(ProcessingBlock input, IntermediateBlock output, out long objectCount, IProgressMonitor monitor)
            where PixelType : unmanaged
        {
            fixed (PixelType* inputPtr = (PixelType[])input.Buffer)
            {
                // The layered float array is pinned as one contiguous block, and layerCount and
                // layerSize give native code its two dimensions.
                fixed (float* outputPtr = output.Buffers)
                {
                    NativeMethods.ProcessingBlock itkInput;
                    itkInput.bounds = TransformToITK(input.Bounds);
                    itkInput.pixelType = (NativeMethods.VoxelType)input.Type;
                    itkInput.buffer = inputPtr;

                    NativeMethods.IntermediateBlock itkOutput;
                    itkOutput.bounds = TransformToITK(output.Bounds);
                    itkOutput.layerCount = output.Buffers.GetLength(0);
                    itkOutput.layerSize = output.Buffers.GetLength(1);
                    itkOutput.data = outputPtr;

                    long count = 0;
                    using (NativeMethods.ProgressCallback progressCallback = new NativeMethods.ProgressCallback(monitor))
                    {
                        // Same contract as ProcessBlock: zero means success, and only then is the
                        // count copied out.
                        if (Settings[0].Run(settingsPtr => NativeMethods.ITKProcessImageToLabelWithIntermediateSteps(
                            this.Id, settingsPtr, ref itkInput, ref itkOutput, ref count, progressCallback.Progress, progressCallback.Cancel)) != 0)
                        {
                            throw new Exception($"Error while labeling block: {this.Id}");
                        }
                        objectCount = count;
                    }
                }
            }
        }

        /// <summary>
        /// Answers the base class's property query with the image-to-label native entry point for
        /// this Id.
        /// </summary>
        protected override int DetermineProperties(IntPtr settings, ref NativeMethods.ProcessingProperties props) => NativeMethods.ITKDetermineImageToLabelProperties(Id, settings, ref props);
    }
}
