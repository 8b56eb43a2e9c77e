/*
 * Evaluates a single image block over a region, optionally restricted by a mask, and returns one
 * evaluation per pixel component. Each public ProcessBlock checks its arguments and splits
 * compound pixels into scalar component blocks under a shared progress task. For each component it
 * calls a private overload that switches on the pixel type to the generic ProcessBlock. The
 * generic method pins the buffer, describes it to the native evaluation and picks that component's
 * settings. It then converts the native result object into an ImageEvaluation.
 */
using System;
using calnera.ImageAbstraction;
using calnera.processing.data;
namespace calnera.processing.itk
{
	internal partial class ItkImageEvalutationFilter : ItkProcessingObject, ImageEvaluationFilter, ProcessingObject
	{
		/// <summary>
		/// Chooses the native evaluation; read by DetermineProperties, by the result converter and
		/// by the native call.
		/// </summary>
		public ItkImageEvaluationFilterIds Id;

		public virtual ImageEvaluation[] ProcessBlock(ProcessingBlock input, BlockBounds regionToEvaluate, IProgressMonitor monitor)
		{
			if (input == null || input.Buffer == null)
			{
				throw new ArgumentNullException("input");
			}

			if (monitor == null)
			{
				throw new ArgumentNullException("monitor");
			}

			// The buffer must hold at least SizeX*SizeY*SizeZ elements, e.g. 4x4x4 bounds need 64;
			// a longer buffer is accepted.
			if (input.Buffer.Length < input.Bounds.SizeX * input.Bounds.SizeY * input.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "input buffer");
			}

			if (input.Type.Info() is ICompoundPixelTypeInformation compoundInfo)
			{
				// One progress unit per component, each consumed by a SubProgressMonitor worth
				// 1.0.
				monitor.BeginTask(compoundInfo.ComponentCount);
				// Allocated once; ExtractComponent overwrites it for every component.
				ProcessingBlock input_comp = new ProcessingBlock
				{
					Bounds = input.Bounds,
					Type = compoundInfo.ComponentType,
					Buffer = compoundInfo.ComponentType.Info().CreateArray(input.Buffer.Length)
				};
				ImageEvaluation[] imageEvaluations = new ImageEvaluation[compoundInfo.ComponentCount];
				for (int componentIndex = 0; componentIndex < compoundInfo.ComponentCount; componentIndex++)
				{
					compoundInfo.ExtractComponent(input.Buffer, input_comp.Buffer, compoundInfo.GetComponent(componentIndex));
					// Each result is stored at its component index, so the returned array lines up
					// with the components.
					imageEvaluations[componentIndex] = ProcessBlock(input_comp, regionToEvaluate, componentIndex, new SubProgressMonitor(monitor, 1.0));
				}
				return imageEvaluations;
			}
			// A scalar block yields a one-element array, evaluated as component 0 with the
			// caller's monitor.
			return new ImageEvaluation[1]
			{
				ProcessBlock(input, regionToEvaluate, 0, monitor)
			};
		}

		private ImageEvaluation ProcessBlock(ProcessingBlock input, BlockBounds regionToEvaluate, int componentIndex, IProgressMonitor monitor)
		{
			switch (input.Type)
			{
				case PixelType.UInt8:
					return ProcessBlock<byte>(input, regionToEvaluate, componentIndex, monitor);
				case PixelType.UInt16:
					return ProcessBlock<ushort>(input, regionToEvaluate, componentIndex, monitor);
				case PixelType.UInt32:
					return ProcessBlock<uint>(input, regionToEvaluate, componentIndex, monitor);
				case PixelType.Float:
					return ProcessBlock<float>(input, regionToEvaluate, componentIndex, monitor);
				default:
					throw new ArgumentException("Invalid pixel type", "input type");
			}
		}

		public virtual ImageEvaluation[] ProcessBlock(ProcessingBlock input, BlockBounds regionToEvaluate, MaskProcessingBlock mask, IProgressMonitor monitor)
		{
			if (input == null || input.Buffer == null)
			{
				throw new ArgumentNullException("input");
			}

			if (mask == null || mask.Buffer == null)
			{
				throw new ArgumentNullException("mask");
			}

			if (monitor == null)
			{
				throw new ArgumentNullException("monitor");
			}

			if (input.Buffer.Length < input.Bounds.SizeX * input.Bounds.SizeY * input.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "input buffer");
			}

			// The mask is checked only against its own bounds; its bounds are not compared with
			// the input's here.
			if (mask.Buffer.Length < mask.Bounds.SizeX * mask.Bounds.SizeY * mask.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "mask buffer");
			}

			if (input.Type.Info() is ICompoundPixelTypeInformation compoundInfo)
			{
				monitor.BeginTask(compoundInfo.ComponentCount);
				ProcessingBlock input_comp = new ProcessingBlock
				{
					Bounds = input.Bounds,
					Type = compoundInfo.ComponentType,
					Buffer = compoundInfo.ComponentType.Info().CreateArray(input.Buffer.Length)
				};
				ImageEvaluation[] imageEvaluations = new ImageEvaluation[compoundInfo.ComponentCount];
				for (int componentIndex = 0; componentIndex < compoundInfo.ComponentCount; componentIndex++)
				{
					compoundInfo.ExtractComponent(input.Buffer, input_comp.Buffer, compoundInfo.GetComponent(componentIndex));
					// The same mask block is passed unchanged to every component.
					imageEvaluations[componentIndex] = ProcessBlock(input_comp, regionToEvaluate, mask, componentIndex, new SubProgressMonitor(monitor, 1.0));
				}
				return imageEvaluations;
			}
			return new ImageEvaluation[1]
			{
				ProcessBlock(input, regionToEvaluate, mask, 0, monitor)
			};
		}

		private ImageEvaluation ProcessBlock(ProcessingBlock input, BlockBounds regionToEvaluate, MaskProcessingBlock mask, int componentIndex, IProgressMonitor monitor)
		{
			switch (input.Type)
			{
				case PixelType.UInt8:
					return ProcessBlock<byte>(input, regionToEvaluate, mask, componentIndex, monitor);
				case PixelType.UInt16:
					return ProcessBlock<ushort>(input, regionToEvaluate, mask, componentIndex, monitor);
				case PixelType.UInt32:
					return ProcessBlock<uint>(input, regionToEvaluate, mask, componentIndex, monitor);
				case PixelType.Float:
					return ProcessBlock<float>(input, regionToEvaluate, mask, componentIndex, monitor);
				default:
					throw new ArgumentException("Invalid pixel type", "input type");
			}
		}

		protected override int DetermineProperties(IntPtr settings, ref NativeMethods.ProcessingProperties props)
		{
			return NativeMethods.ITKDetermineImageEvaluationProperties(Id, settings, ref props);
		}

		/// <summary>
		/// Pins the managed buffer so the native code gets a stable pointer, which stays valid only
		/// inside the fixed block, so the native call must finish there.
		/// </summary>
		protected unsafe ImageEvaluation ProcessBlock<PixelType>(ProcessingBlock input, BlockBounds regionToEvaluate, int componentIndex, IProgressMonitor monitor) where PixelType : unmanaged
		{
			// The cast requires the buffer's element type to match the type argument picked by the
			// private switch; a mismatch throws InvalidCastException.
			fixed (PixelType* itkInputBuffer = (PixelType[])input.Buffer)
			{
				NativeMethods.ProcessingBlock itkInput = default;
				itkInput.bounds = TransformToITK(input.Bounds);
				itkInput.pixelType = (NativeMethods.VoxelType)input.Type;
				itkInput.buffer = itkInputBuffer;
				NativeMethods.BlockBounds itkRegionToEvaluate = TransformToITK(regionToEvaluate);
				// Components beyond the last settings entry reuse the last one: with two entries,
				// component 3 takes Settings[1].
				IUnmanagedSettings settings = Settings[Math.Min(Settings.Length - 1, componentIndex)];
				// A fresh result object for each call; DeleteResult releases it after its values
				// are read.
				IUnmanagedSettings result = ITKEvaluationsConverter.CreateResult(Id);
				using NativeMethods.ProgressCallback progressCallback = new NativeMethods.ProgressCallback(monitor);
				// Settings and result hand out their native pointers only inside Run, so the
				// native evaluation is nested in both; a status above zero is treated as failure.
				if (settings.Run((IntPtr settingsPtr) => result.Run((IntPtr resultPtr) => NativeMethods.ITKProcessImageEvaluation(Id, settingsPtr, ref itkInput, itkRegionToEvaluate, resultPtr, progressCallback.Progress, progressCallback.Cancel))) > 0)
				{
					throw new Exception($"Error while evaluating block: {Id}");
				}
				// The values must be read here, before DeleteResult releases the result.
				ImageEvaluation evaluateResult = ITKEvaluationsConverter.EvaluateResult(Id, result);
				ITKEvaluationsConverter.DeleteResult(Id, result);
				return evaluateResult;
			}
		}
	}
}
