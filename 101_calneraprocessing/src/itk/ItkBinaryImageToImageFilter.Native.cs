using System;
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.processing.itk
{
	internal partial class ItkBinaryImageToImageFilter
	{
		/// <summary>
		/// Pins both inputs and the output and runs the native filter. A missing second input (a
		/// constant operand) is passed as an empty block.
		/// </summary>
		unsafe void ProcessBlock<PixelType>(ProcessingBlock input1, ProcessingBlock input2, ProcessingBlock output, int componentIndex, IProgressMonitor monitor)
			where PixelType : unmanaged
		{
			fixed (PixelType* input1Ptr = (PixelType[])input1.Buffer)
			fixed (PixelType* input2Ptr = (PixelType[])input2?.Buffer)
			fixed (PixelType* outputPtr = (PixelType[])output.Buffer)
			{
				NativeMethods.ProcessingBlock itkInput1 = ToITK(input1, input1Ptr);
				NativeMethods.ProcessingBlock itkInput2 = input2 == null ? default : ToITK(input2, input2Ptr);
				NativeMethods.ProcessingBlock itkOutput = ToITK(output, outputPtr);

				using (var progressCallback = new NativeMethods.ProgressCallback(monitor))
				{
					if (Settings[Math.Min(Settings.Length - 1, componentIndex)].Run(settingsPtr => NativeMethods.ITKProcessBinaryImageToImage
						(this.Id, settingsPtr, ref itkInput1, ref itkInput2, ref itkOutput, progressCallback.Progress, progressCallback.Cancel)) != 0)
					{
						throw new Exception($"Error while filtering block: {this.Id}");
					}
				}
			}
		}

		/// <summary>
		/// Same as ProcessBlock, writing the float intermediate layers of the filter.
		/// </summary>
		unsafe void ProcessBlockWithIntermediateSteps<PixelType>(ProcessingBlock input1, ProcessingBlock input2, IntermediateBlock output, IProgressMonitor monitor)
			where PixelType : unmanaged
		{
			fixed (PixelType* input1Ptr = (PixelType[])input1.Buffer)
			fixed (PixelType* input2Ptr = (PixelType[])input2?.Buffer)
			fixed (float* outputPtr = output.Buffers)
			{
				NativeMethods.ProcessingBlock itkInput1 = ToITK(input1, input1Ptr);
				NativeMethods.ProcessingBlock itkInput2 = input2 == null ? default : ToITK(input2, input2Ptr);

				NativeMethods.IntermediateBlock itkOutput;
				itkOutput.bounds = TransformToITK(output.Bounds);
				itkOutput.layerCount = output.Buffers.GetLength(0);
				itkOutput.layerSize = output.Buffers.GetLength(1);
				itkOutput.data = outputPtr;

				using (var progressCallback = new NativeMethods.ProgressCallback(monitor))
				{
					if (Settings[0].Run(settingsPtr => NativeMethods.ITKProcessBinaryImageToImageWithIntermediateSteps
						(this.Id, settingsPtr, ref itkInput1, ref itkInput2, ref itkOutput, progressCallback.Progress, progressCallback.Cancel)) != 0)
					{
						throw new Exception($"Error while filtering block: {this.Id}");
					}
				}
			}
		}

		unsafe NativeMethods.ProcessingBlock ToITK(ProcessingBlock block, void* buffer)
		{
			NativeMethods.ProcessingBlock itkBlock;
			itkBlock.bounds = TransformToITK(block.Bounds);
			itkBlock.pixelType = (NativeMethods.VoxelType)block.Type;
			itkBlock.buffer = buffer;
			return itkBlock;
		}
	}
}
