/*
 * Runs a two-input image filter on blocks, either writing one output block or filling an
 * intermediate block with several result buffers. Both public methods check nulls and buffer
 * sizes. The plain variant also requires input and output pixel types to agree. Compound pixel
 * types are handled by copying components into scalar scratch blocks and filtering those. The
 * plain variant does this for every component and writes each result back into the matching output
 * component. Scalar types go through a switch to the typed generic method, and DetermineProperties
 * forwards Id and the settings pointer to the native layer.
 */
using System;
using calnera.ImageAbstraction;
using calnera.processing.data;
namespace calnera.processing.itk
{
	internal partial class ItkBinaryImageToImageFilter : ItkProcessingObject, BinaryImageToImageFilter, ProcessingObject
	{
		/// <summary>
		/// Chooses the native filter that DetermineProperties reports on.
		/// </summary>
		public ItkBinaryImageToImageFilterIds Id;

		public virtual void ProcessBlock(ProcessingBlock input1, ProcessingBlock input2, ProcessingBlock output, IProgressMonitor monitor)
		{
			if (input1 == null || input1.Buffer == null)
			{
				throw new ArgumentNullException("input1");
			}

			if (output == null || output.Buffer == null)
			{
				throw new ArgumentNullException("output");
			}

			if (monitor == null)
			{
				throw new ArgumentNullException("monitor");
			}

			// Both inputs must share the output's pixel type so that one type argument serves all
			// three buffers; input2 is compared only when present.
			if (input1.Type != output.Type || (input2 != null && input2.Type != output.Type))
			{
				throw new ArgumentException("differing pixel types");
			}

			if (input1.Buffer.Length < input1.Bounds.SizeX * input1.Bounds.SizeY * input1.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "input1 buffer");
			}

			if (input2 != null && input2.Buffer.Length < input2.Bounds.SizeX * input2.Bounds.SizeY * input2.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "input2 buffer");
			}

			// The output is sized by its own bounds, e.g. 10x10x2 needs at least 200 elements.
			if (output.Buffer.Length < output.Bounds.SizeX * output.Bounds.SizeY * output.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "output buffer");
			}

			if (input1.Type.Info() is ICompoundPixelTypeInformation compoundInfo)
			{
				// One progress unit per component, each consumed by a SubProgressMonitor worth
				// 1.0.
				monitor.BeginTask(compoundInfo.ComponentCount);
				ProcessingBlock input1_comp = new ProcessingBlock
				{
					Bounds = input1.Bounds,
					Type = compoundInfo.ComponentType,
					Buffer = compoundInfo.ComponentType.Info().CreateArray(input1.Buffer.Length)
				};
				// A null input2 stays null through the loop, so the one-input case also works for
				// compound pixel types.
				ProcessingBlock input2_comp = ((input2 == null) ? null : new ProcessingBlock
				{
					Bounds = input2.Bounds,
					Type = compoundInfo.ComponentType,
					Buffer = compoundInfo.ComponentType.Info().CreateArray(input2.Buffer.Length)
				});
				// This scratch block receives one component's result before SetComponent copies it
				// into the output buffer.
				ProcessingBlock output_comp = new ProcessingBlock
				{
					Bounds = output.Bounds,
					Type = compoundInfo.ComponentType,
					Buffer = compoundInfo.ComponentType.Info().CreateArray(output.Buffer.Length)
				};
				for (int componentIndex = 0; componentIndex < compoundInfo.ComponentCount; componentIndex++)
				{
					compoundInfo.ExtractComponent(input1.Buffer, input1_comp.Buffer, compoundInfo.GetComponent(componentIndex));
					if (input2 != null)
					{
						compoundInfo.ExtractComponent(input2.Buffer, input2_comp.Buffer, compoundInfo.GetComponent(componentIndex));
					}
					// The filter must finish before SetComponent runs, because output_comp is
					// reused and overwritten on the next pass.
					ProcessBlock(input1_comp, input2_comp, output_comp, componentIndex, new SubProgressMonitor(monitor, 1.0));
					compoundInfo.SetComponent(output.Buffer, output_comp.Buffer, compoundInfo.GetComponent(componentIndex));
				}

				return;
			}

			// A scalar block is filtered straight into output as component 0 with the caller's
			// monitor.
			ProcessBlock(input1, input2, output, 0, monitor);
		}

		private void ProcessBlock(ProcessingBlock input1, ProcessingBlock input2, ProcessingBlock output, int componentIndex, IProgressMonitor monitor)
		{
			switch (input1.Type)
			{
				case PixelType.UInt8:
					ProcessBlock<byte>(input1, input2, output, componentIndex, monitor);
					break;
				case PixelType.UInt16:
					ProcessBlock<ushort>(input1, input2, output, componentIndex, monitor);
					break;
				case PixelType.UInt32:
					ProcessBlock<uint>(input1, input2, output, componentIndex, monitor);
					break;
				case PixelType.Float:
					ProcessBlock<float>(input1, input2, output, componentIndex, monitor);
					break;
				default:
					throw new ArgumentException("Invalid pixel type", "input type");
			}
		}

		public virtual void ProcessBlockWithIntermediateSteps(ProcessingBlock input1, ProcessingBlock input2, IntermediateBlock output, IProgressMonitor monitor)
		{
			if (input1 == null || input1.Buffer == null)
			{
				throw new ArgumentNullException("input");
			}

			// Buffers is a two-dimensional array: dimension 0 counts the intermediate steps and
			// must not be empty, and dimension 1 holds one step's voxels.
			if (output == null || output.Buffers == null || output.Buffers.GetLength(0) == 0)
			{
				throw new ArgumentNullException("output");
			}

			if (monitor == null)
			{
				throw new ArgumentNullException("monitor");
			}

			if (input1.Buffer.Length < input1.Bounds.SizeX * input1.Bounds.SizeY * input1.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "input1 buffer");
			}

			if (input2 != null && input2.Buffer.Length < input2.Bounds.SizeX * input2.Bounds.SizeY * input2.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "input2 buffer");
			}

			// Every row of Buffers must cover the block, e.g. 10x10x1 bounds need GetLength(1) of
			// at least 100.
			if (output.Buffers.GetLength(1) < output.Bounds.SizeX * output.Bounds.SizeY * output.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "output buffer");
			}

			// No BeginTask here; the monitor goes to the recursive call unchanged.
			if (input1.Type.Info() is ICompoundPixelTypeInformation compoundInfo)
			{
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
				// Only component 0 is extracted, so for compound input the intermediate steps come
				// from the first component alone.
				compoundInfo.ExtractComponent(input1.Buffer, input1_comp.Buffer, compoundInfo.GetComponent(0));
				if (input2 != null)
				{
					compoundInfo.ExtractComponent(input2.Buffer, input2_comp.Buffer, compoundInfo.GetComponent(0));
				}
				// Going back through the public method repeats the checks on the scalar blocks,
				// which then reach the switch below when the component type is not itself
				// compound.
				ProcessBlockWithIntermediateSteps(input1_comp, input2_comp, output, monitor);
				return;
			}
			switch (input1.Type)
			{
				case PixelType.UInt8:
					ProcessBlockWithIntermediateSteps<byte>(input1, input2, output, monitor);
					break;
				case PixelType.UInt16:
					ProcessBlockWithIntermediateSteps<ushort>(input1, input2, output, monitor);
					break;
				case PixelType.UInt32:
					ProcessBlockWithIntermediateSteps<uint>(input1, input2, output, monitor);
					break;
				case PixelType.Float:
					ProcessBlockWithIntermediateSteps<float>(input1, input2, output, monitor);
					break;
				default:
					throw new ArgumentException("Invalid pixel type", "input type");
			}
		}

		/// <summary>
		/// Returns the native status code for the filter chosen by Id and fills props through the
		/// reference.
		/// </summary>
		protected override int DetermineProperties(IntPtr settings, ref NativeMethods.ProcessingProperties props)
		{
			return NativeMethods.ITKDetermineBinaryImageToImageProperties(Id, settings, ref props);
		}
	}
}
