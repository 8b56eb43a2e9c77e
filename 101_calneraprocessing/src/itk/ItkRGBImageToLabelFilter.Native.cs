using System;
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.processing.itk
{
    partial class ItkRGBImageToLabelFilter
    {
        /// <summary>
        /// Pins the packed RGB input and the label output and runs the native segmentation.
        /// </summary>
        unsafe void ProcessBlockCore(RGBProcessingBlock input, LabelProcessingBlock output, out long objectCount, IProgressMonitor monitor)
        {
            fixed (uint* inputPtr = input.Buffer)
            {
                fixed (uint* outputPtr = output.Buffer)
                {
                    NativeMethods.ProcessingBlock itkInput;
                    itkInput.bounds = TransformToITK(input.Bounds);
                    itkInput.pixelType = NativeMethods.VoxelType.ULong;
                    itkInput.buffer = inputPtr;

                    NativeMethods.ProcessingBlock itkOutput;
                    itkOutput.bounds = TransformToITK(output.Bounds);
                    itkOutput.pixelType = NativeMethods.VoxelType.ULong;
                    itkOutput.buffer = outputPtr;

                    long count = 0;
                    using (NativeMethods.ProgressCallback progressCallback = new NativeMethods.ProgressCallback(monitor))
                    {
                        if (Settings[0].Run(settingsPtr => NativeMethods.ITKProcessRGBImageToLabel
                            (this.Id, settingsPtr, ref itkInput, ref itkOutput, ref count, progressCallback.Progress, progressCallback.Cancel)) != 0)
                        {
                            throw new Exception($"Error while labeling block: {this.Id}");
                        }
                    }
                    objectCount = count;
                }
            }
        }
    }
}
