/*
 * Evaluates one or two image blocks over a region and returns one evaluation per pixel component.
 * The public ProcessBlock checks its arguments. For a compound pixel type it copies each component
 * into scalar scratch blocks and evaluates them one by one under a shared progress task. A scalar
 * block is evaluated once. A private overload maps the pixel type to a typed generic call, and
 * DetermineProperties asks the native layer about the filter chosen by Id.
 */
using System;
using calnera.ImageAbstraction;
using calnera.processing.data;
namespace calnera.processing.itk
{
	internal partial class ItkBinaryImageEvalutationFilter : ItkProcessingObject, BinaryImageEvaluationFilter, ProcessingObject
	{
		/// <summary>
		/// Selects the native evaluation filter; being init-only, it is fixed once the object is
		/// built.
		/// </summary>
		public ItkBinaryImageEvaluationFilterIds Id { get; init; }

		public ImageEvaluation[] ProcessBlock(ProcessingBlock input1, ProcessingBlock input2, BlockBounds regionToEvaluate, IProgressMonitor monitor)
		{
			if (input1 == null || input1.Buffer == null)
			{
				throw new ArgumentNullException("input1");
			}

			if (monitor == null)
			{
				throw new ArgumentNullException("monitor");
			}

			// The buffer must hold at least SizeX*SizeY*SizeZ elements, e.g. 8x8x4 bounds need
			// 256; a longer buffer is accepted.
			if (input1.Buffer.Length < input1.Bounds.SizeX * input1.Bounds.SizeY * input1.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "input buffer");
			}

			// input2 is optional: when null it skips this check and null is passed on through
			// every call below.
			if (input2 != null && input2.Buffer.Length < input2.Bounds.SizeX * input2.Bounds.SizeY * input2.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "input buffer");
			}

			if (input1.Type.Info() is ICompoundPixelTypeInformation compoundInfo)
			{
				// One progress unit per component, each consumed by a SubProgressMonitor worth 1.0
				// in the loop.
				monitor.BeginTask(compoundInfo.ComponentCount);
				// The scratch blocks are allocated once and overwritten by ExtractComponent on
				// every pass of the loop.
				ProcessingBlock input1_comp = new ProcessingBlock
				{
					Bounds = input1.Bounds,
					Type = compoundInfo.ComponentType,
					Buffer = compoundInfo.ComponentType.Info().CreateArray(input1.Buffer.Length)
				};
				ProcessingBlock input2_comp = ((input2 == null) ? null : new ProcessingBlock
				{
					Bounds = input2.Bounds,
					Type = compoundInfo.ComponentType,
					Buffer = compoundInfo.ComponentType.Info().CreateArray(input2.Buffer.Length)
				});
				ImageEvaluation[] imageEvaluations = new ImageEvaluation[compoundInfo.ComponentCount];
				for (int componentIndex = 0; componentIndex < compoundInfo.ComponentCount; componentIndex++)
				{
					compoundInfo.ExtractComponent(input1.Buffer, input1_comp.Buffer, compoundInfo.GetComponent(componentIndex));
					if (input2 != null)
					{
						compoundInfo.ExtractComponent(input2.Buffer, input2_comp.Buffer, compoundInfo.GetComponent(componentIndex));
					}
					imageEvaluations[componentIndex] = ProcessBlock(input1_comp, input2_comp, regionToEvaluate, componentIndex, new SubProgressMonitor(monitor, 1.0));
				}
				return imageEvaluations;
			}
			// A scalar block yields a one-element array, evaluated as component 0 with the
			// caller's monitor directly.
			return new ImageEvaluation[1]
			{
				ProcessBlock(input1, input2, regionToEvaluate, 0, monitor)
			};
		}

		/// <summary>
		/// Only UInt8, UInt16, UInt32 and Float are dispatched; any other pixel type reaching here
		/// throws.
		/// </summary>
		private ImageEvaluation ProcessBlock(ProcessingBlock input1, ProcessingBlock input2, BlockBounds regionToEvaluate, int componentIndex, IProgressMonitor monitor)
		{
			switch (input1.Type)
			{
				case PixelType.UInt8:
					return ProcessBlock<byte>(input1, input2, regionToEvaluate, componentIndex, monitor);
				case PixelType.UInt16:
					return ProcessBlock<ushort>(input1, input2, regionToEvaluate, componentIndex, monitor);
				case PixelType.UInt32:
					return ProcessBlock<uint>(input1, input2, regionToEvaluate, componentIndex, monitor);
				case PixelType.Float:
					return ProcessBlock<float>(input1, input2, regionToEvaluate, componentIndex, monitor);
				default:
					throw new ArgumentException("Invalid pixel type", "input type");
			}
		}

		protected override int DetermineProperties(IntPtr settings, ref NativeMethods.ProcessingProperties props)
		{
			return NativeMethods.ITKDetermineBinaryImageEvaluationProperties(Id, settings, ref props);
		}
	}
}
