using System;
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.processing.itk
{
	internal partial class ItkBinaryImageEvalutationFilter
	{
		/// <summary>
		/// Pins both inputs and evaluates the region natively; a missing second input is passed as
		/// an empty block.
		/// </summary>
		protected unsafe ImageEvaluation ProcessBlock<PixelType>(ProcessingBlock input1, ProcessingBlock input2, BlockBounds regionToEvaluate, int componentIndex, IProgressMonitor monitor) where PixelType : unmanaged
		{
			fixed (PixelType* input1Ptr = (PixelType[])input1.Buffer)
			fixed (PixelType* input2Ptr = (PixelType[])input2?.Buffer)
			{
				NativeMethods.ProcessingBlock itkInput1 = default;
				itkInput1.bounds = TransformToITK(input1.Bounds);
				itkInput1.pixelType = (NativeMethods.VoxelType)input1.Type;
				itkInput1.buffer = input1Ptr;
				NativeMethods.ProcessingBlock itkInput2 = default;
				if (input2 != null)
				{
					itkInput2.bounds = TransformToITK(input2.Bounds);
					itkInput2.pixelType = (NativeMethods.VoxelType)input2.Type;
					itkInput2.buffer = input2Ptr;
				}
				NativeMethods.BlockBounds itkRegionToEvaluate = TransformToITK(regionToEvaluate);
				IUnmanagedSettings settings = Settings[Math.Min(Settings.Length - 1, componentIndex)];
				IUnmanagedSettings result = ITKEvaluationsConverter.CreateResult(Id);
				using NativeMethods.ProgressCallback progressCallback = new NativeMethods.ProgressCallback(monitor);
				if (settings.Run((IntPtr settingsPtr) => result.Run((IntPtr resultPtr) => NativeMethods.ITKProcessBinaryImageEvaluation(Id, settingsPtr, ref itkInput1, ref itkInput2, itkRegionToEvaluate, resultPtr, progressCallback.Progress, progressCallback.Cancel))) > 0)
				{
					throw new Exception($"Error while evaluating block: {Id}");
				}
				ImageEvaluation evaluateResult = ITKEvaluationsConverter.EvaluateResult(Id, result);
				ITKEvaluationsConverter.DeleteResult(Id, result);
				return evaluateResult;
			}
		}
	}
}
