using System;
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.processing.itk
{
	internal partial class ItkImageEvalutationFilter
	{
		/// <summary>
		/// Evaluates only the voxels the mask sets; input and mask are pinned for the native call.
		/// </summary>
		protected unsafe ImageEvaluation ProcessBlock<PixelType>(ProcessingBlock input, BlockBounds regionToEvaluate, MaskProcessingBlock mask, int componentIndex, IProgressMonitor monitor) where PixelType : unmanaged
		{
			fixed (PixelType* itkInputBuffer = (PixelType[])input.Buffer)
			fixed (byte* itkMaskBuffer = mask.Buffer)
			{
				NativeMethods.ProcessingBlock itkInput = default;
				itkInput.bounds = TransformToITK(input.Bounds);
				itkInput.pixelType = (NativeMethods.VoxelType)input.Type;
				itkInput.buffer = itkInputBuffer;
				NativeMethods.ProcessingBlock itkMask = default;
				itkMask.bounds = TransformToITK(mask.Bounds);
				itkMask.pixelType = NativeMethods.VoxelType.UChar;
				itkMask.buffer = itkMaskBuffer;
				NativeMethods.BlockBounds itkRegionToEvaluate = TransformToITK(regionToEvaluate);
				IUnmanagedSettings settings = Settings[Math.Min(Settings.Length - 1, componentIndex)];
				IUnmanagedSettings result = ITKEvaluationsConverter.CreateResult(Id);
				using NativeMethods.ProgressCallback progressCallback = new NativeMethods.ProgressCallback(monitor);
				if (settings.Run((IntPtr settingsPtr) => result.Run((IntPtr resultPtr) => NativeMethods.ITKMaskedProcessImageEvaluation(Id, settingsPtr, ref itkInput, itkRegionToEvaluate, ref itkMask, resultPtr, progressCallback.Progress, progressCallback.Cancel))) > 0)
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
