/*
 * Runs a native ITK image-to-image filter on one block of pixels. The public entry points check
 * buffers against their bounds and split compound pixel types such as RGB into scalar components.
 * They then dispatch on the pixel type to a generic method that pins the managed arrays, describes
 * them to the native side and calls it with progress and cancel callbacks. Per-call settings come
 * from the inherited Settings array, and a non-zero native return code is turned into an exception
 * naming the filter Id.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.processing.itk
{
    class ItkImageToImageFilter : ItkProcessingObject, ImageToImageFilter
    {
        /// <summary>
        /// Selects which native filter is run. It is passed with every native call and can only be
        /// set when the object is created.
        /// </summary>
        public ItkImageToImageFilterIds Id { get; init; }

        unsafe public virtual void ProcessBlock(ProcessingBlock input, ProcessingBlock output, IProgressMonitor monitor)
        {
            if (input == null || input.Buffer == null)
                throw new ArgumentNullException(nameof(input));
            if (output == null || output.Buffer == null)
                throw new ArgumentNullException(nameof(output));
            if (monitor == null)
                throw new ArgumentNullException(nameof(monitor));
            if (input.Type != output.Type)
                throw new ArgumentException("differing pixel types");
            // The buffers may be longer than the block volume but not shorter. These checks
            // compare element counts, not bytes.
            if (input.Buffer.Length < input.Bounds.SizeX * input.Bounds.SizeY * input.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", "input1 buffer");
            if (output.Buffer.Length < output.Bounds.SizeX * output.Bounds.SizeY * output.Bounds.SizeZ)
                throw new ArgumentException("Invalid array length", "output buffer");

            // For compound pixels each component is filtered separately. It is copied out into a
            // scalar buffer, filtered with the settings at the same component index, and written
            // back into the compound output. The two scratch buffers are reused for every
            // component, and the monitor gets one unit of work per component.
            if (input.Type.Info() is ICompoundPixelTypeInformation info) // case RGB and RGBA
            {
                monitor.BeginTask(info.ComponentCount);
                ProcessingBlock cInput = new ProcessingBlock()
                {
                    Bounds = input.Bounds,
                    Type = info.ComponentType,
                    Buffer = info.ComponentType.Info().CreateArray(input.Buffer.Length)
                };
                ProcessingBlock cOutput = new ProcessingBlock()
                {
                    Bounds = output.Bounds,
                    Type = info.ComponentType,
                    Buffer = info.ComponentType.Info().CreateArray(output.Buffer.Length)
                };
                for (int c = 0; c < info.ComponentCount; ++c)
                {
                    info.ExtractComponent(input.Buffer, cInput.Buffer, info.GetComponent(c));
                    // Component c uses Settings[c], so Settings needs at least ComponentCount
                    // entries for compound inputs; scalar inputs only use Settings[0].
                    ProcessBlock(cInput, cOutput, c, new SubProgressMonitor(monitor, 1.0));
                    info.SetComponent(output.Buffer, cOutput.Buffer, info.GetComponent(c));
                }
            }
            else
            {
                ProcessBlock(input, output, 0, monitor);
            }
        }

        void ProcessBlock(ProcessingBlock input, ProcessingBlock output, int componentIndex, IProgressMonitor monitor)
        {
            // Maps the runtime pixel type to the matching element type. The array cast in the
            // generic method throws if the buffer's element type differs.
            switch (input.Type)
            {
                case PixelType.UInt8:
                    ProcessBlock<byte>(input, output, componentIndex, monitor);
                    break;
                case PixelType.UInt16:
                    ProcessBlock<ushort>(input, output, componentIndex, monitor);
                    break;
                case PixelType.UInt32:
                    ProcessBlock<uint>(input, output, componentIndex, monitor);
                    break;
                case PixelType.Float32:
                    ProcessBlock<float>(input, output, componentIndex, monitor);
                    break;
                default:
                    throw new ArgumentException("Invalid pixel type", "input type");
            }
        }

        unsafe void ProcessBlock<PixelType>(ProcessingBlock input, ProcessingBlock output, int componentIndex, IProgressMonitor monitor)
            where PixelType : unmanaged
        {
            // Both arrays stay pinned while the native code runs, so the raw pointers in the
            // native descriptors remain valid until the call returns.
            fixed (PixelType* inputPtr = (PixelType[])input.Buffer)
            {
                fixed (PixelType* outputPtr = (PixelType[])output.Buffer)
                {
                    NativeMethods.ProcessingBlock itkInput;
                    itkInput.bounds = TransformToITK(input.Bounds);
                    itkInput.pixelType = (NativeMethods.VoxelType)input.Type;
                    itkInput.buffer = inputPtr;

                    NativeMethods.ProcessingBlock itkOutput;
                    itkOutput.bounds = TransformToITK(output.Bounds);
                    itkOutput.pixelType = (NativeMethods.VoxelType)output.Type;
                    itkOutput.buffer = outputPtr;

                    // The callback wrapper is disposed once the native call has returned, whether
                    // it succeeded or the exception below is thrown.
                    using (var progressCallback = new NativeMethods.ProgressCallback(monitor))
                    {
                        // Run hands the settings pointer to the lambda and passes back its result;
                        // any non-zero value is treated as failure.
                        if (Settings[componentIndex].Run(settingsPtr => NativeMethods.ITKProcessImageToImage
                        (this.Id, settingsPtr, ref itkInput, ref itkOutput, progressCallback.Progress, progressCallback.Cancel)) != 0)
                        {
                            throw new Exception($"Error while filtering block: {this.Id}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Here the output is a stack of float layers. There must be at least one layer, otherwise
        /// ArgumentNullException is thrown, and the second dimension of Buffers must hold the
        /// output block volume.
        /// </summary>
        public virtual void ProcessBlockWithIntermediateSteps(ProcessingBlock input, IntermediateBlock output, IProgressMonitor monitor)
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

            // For compound pixels only the first component is extracted, and the recursive call
            // processes that scalar copy into the layered output.
            if (input.Type.Info() is ICompoundPixelTypeInformation info) // case RGB and RGBA
            {
                ProcessingBlock cInput = new ProcessingBlock()
                {
                    Bounds = input.Bounds,
                    Type = info.ComponentType,
                    Buffer = info.ComponentType.Info().CreateArray(input.Buffer.Length)
                };
                info.ExtractComponent(input.Buffer, cInput.Buffer, info.GetComponent(0));

                ProcessBlockWithIntermediateSteps(cInput, output, monitor);
            }
            else
            {
                switch (input.Type)
                {
                    case PixelType.UInt8:
                        ProcessBlockWithIntermediateSteps<byte>(input, output, monitor);
                        break;
                    case PixelType.UInt16:
                        ProcessBlockWithIntermediateSteps<ushort>(input, output, monitor);
                        break;
                    case PixelType.UInt32:
                        ProcessBlockWithIntermediateSteps<uint>(input, output, monitor);
                        break;
                    case PixelType.Float32:
                        ProcessBlockWithIntermediateSteps<float>(input, output, monitor);
                        break;
                    default:
                        throw new ArgumentException("Invalid pixel type", "input type");
                }
            }
        }

        unsafe void ProcessBlockWithIntermediateSteps<PixelType>(ProcessingBlock input, IntermediateBlock output, IProgressMonitor monitor)
            where PixelType : unmanaged
        {
            fixed (PixelType* inputPtr = (PixelType[])input.Buffer)
            {
                // Pinning the two-dimensional float array yields a pointer to its first element.
                // The layers follow each other in row-major order, each layerSize floats long,
                // which is how layerCount and layerSize describe it to native code.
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

                    using (var progressCallback = new NativeMethods.ProgressCallback(monitor))
                    {
                        // Intermediate output always uses the first settings entry.
                        if (Settings[0].Run(settingsPtr => NativeMethods.ITKProcessImageToImageWithIntermediateSteps
                        (this.Id, settingsPtr, ref itkInput, ref itkOutput, progressCallback.Progress, progressCallback.Cancel)) != 0)
                        {
                            throw new Exception($"Error while filtering block: {this.Id}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Supplies the image-to-image native query used by the base class's DetermineProperties.
        /// </summary>
        protected override int DetermineProperties(IntPtr settings, ref NativeMethods.ProcessingProperties props) => NativeMethods.ITKDetermineImageToImageProperties(Id, settings, ref props);
    }
}
