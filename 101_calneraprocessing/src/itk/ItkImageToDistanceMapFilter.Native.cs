using System;
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.processing.itk
{
	internal partial class ItkImageToDistanceMapFilter
	{
		/// <summary>
		/// Pins the input and the float distance buffer and runs the native distance map.
		/// </summary>
		unsafe void ProcessBlock<PixelType>(ProcessingBlock input, DistanceMapProcessingBlock output, IProgressMonitor monitor)
			where PixelType : unmanaged
		{
			fixed (PixelType* inputPtr = (PixelType[])input.Buffer)
			{
				fixed (float* outputPtr = output.Buffer)
				{
					NativeMethods.ProcessingBlock itkInput;
					itkInput.bounds = TransformToITK(input.Bounds);
					itkInput.pixelType = (NativeMethods.VoxelType)input.Type;
					itkInput.buffer = inputPtr;

					NativeMethods.ProcessingBlock itkOutput;
					itkOutput.bounds = TransformToITK(output.Bounds);
					itkOutput.pixelType = NativeMethods.VoxelType.Float;
					itkOutput.buffer = outputPtr;

					using (var progressCallback = new NativeMethods.ProgressCallback(monitor))
					{
						if (Settings[0].Run(settingsPtr => NativeMethods.ITKProcessImageToDistanceMap
							(this.Id, settingsPtr, ref itkInput, ref itkOutput, progressCallback.Progress, progressCallback.Cancel)) != 0)
						{
							throw new Exception($"Error while computing distance map: {this.Id}");
						}
					}
				}
			}
		}
	}
}
