/*
 * Turns an image block into a distance map block. The public ProcessBlock checks arguments and
 * buffer sizes, then switches on the input pixel type to a typed generic call. It has no compound
 * handling, so compound input falls to the default case and throws. DetermineProperties asks the
 * native layer for the properties of the filter chosen by Id.
 */
using System;
using calnera.ImageAbstraction;
using calnera.processing.data;
namespace calnera.processing.itk
{
	internal partial class ItkImageToDistanceMapFilter : ItkProcessingObject, ImageToDistanceMapFilter, ProcessingObject
	{
		public ItkImageToDistanceMapFilterIds Id;

		public virtual void ProcessBlock(ProcessingBlock input, DistanceMapProcessingBlock output, IProgressMonitor monitor)
		{
			if (input == null || input.Buffer == null)
			{
				throw new ArgumentNullException("input");
			}

			if (output == null || output.Buffer == null)
			{
				throw new ArgumentNullException("output");
			}

			if (monitor == null)
			{
				throw new ArgumentNullException("monitor");
			}

			// The input must hold at least SizeX*SizeY*SizeZ elements.
			if (input.Buffer.Length < input.Bounds.SizeX * input.Bounds.SizeY * input.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "input1 buffer");
			}

			// The output is sized by its own bounds, e.g. 16x16x8 needs 2048 elements; its element
			// type is not checked here.
			if (output.Buffer.Length < output.Bounds.SizeX * output.Bounds.SizeY * output.Bounds.SizeZ)
			{
				throw new ArgumentException("Invalid array length", "output buffer");
			}

			switch (input.Type)
			{
				case PixelType.UInt8:
					ProcessBlock<byte>(input, output, monitor);
					break;
				case PixelType.UInt16:
					ProcessBlock<ushort>(input, output, monitor);
					break;
				case PixelType.UInt32:
					ProcessBlock<uint>(input, output, monitor);
					break;
				case PixelType.Float:
					ProcessBlock<float>(input, output, monitor);
					break;
				default:
					throw new ArgumentException("Invalid pixel type", "input type");
			}
		}

		protected override int DetermineProperties(IntPtr settings, ref NativeMethods.ProcessingProperties props)
		{
			return NativeMethods.ITKDetermineImageToDistanceMapProperties(Id, settings, ref props);
		}
	}
}
