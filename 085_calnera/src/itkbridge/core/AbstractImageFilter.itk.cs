using System;
using System.Runtime.InteropServices;
using calnera.itkadapter;
using calnera.ImageAbstraction;
using calnera.browser.filter;
using calnera.processing.data;
using calnera.processing.execution;

namespace calnera.itkbridge.core {
	internal abstract partial class AbstractImageFilter {

		/// <summary>Runs the filter when source and output are the same region.</summary>
		private void runInplace(IProgressMonitor monitor) {
			process(monitor);
		}

		/// <summary>Runs the filter from the source region into a different output region.</summary>
		private void runOrninary(IProgressMonitor monitor) {
			process(monitor);
		}

		/// <summary>
		/// Each channel of the source plane is read whole, filtered by ProcessingITK through the
		/// filter reference, and written to the output; the filter's sizes are in pixels.
		/// </summary>
		private unsafe void process(IProgressMonitor monitor) {
			FilterRegion source = m_sources[0], output = m_outputs[0];
			PixelType pixelType = source.Source.PixelType;
			ItkFilterReference* reference = createFilterReference(pixelType, 2);
			try {
				ItkFilterCall call = ItkFilterReference.Get(reference);
				var bounds = new BlockBounds { X1 = 0, X2 = source.Bounds.Width - 1, Y1 = 0, Y2 = source.Bounds.Height - 1, PixelSizeX = call.PixelSizeX, PixelSizeY = call.PixelSizeY, PixelSizeZ = 1 };
				int count = source.Bounds.Width * source.Bounds.Height;
				for (int i = 0; i < source.Channels.Count; i++) {
					int sourceChannel = source.Channels[i], outputChannel = output.Channels[i];
					Array input = newBuffer(pixelType, count), result = newBuffer(pixelType, count);
					int bytes = Buffer.ByteLength(input);
					GCHandle pinIn = GCHandle.Alloc(input, GCHandleType.Pinned), pinOut = GCHandle.Alloc(result, GCHandleType.Pinned);
					try {
						source.Source.Read(source.Source.BoundingRectangle, source.Bounds, pinIn.AddrOfPinnedObject(), bytes, source.Frame, source.Plane, sourceChannel);
						if (call.AdapterFilter != null)
							call.FilterPlane(pinIn.AddrOfPinnedObject(), pinOut.AddrOfPinnedObject(), pixelType, source.Bounds.Width, source.Bounds.Height);
						else
							ProcessingExecutor.ProcessImageToImage(call.ProcessingId, call.SettingsFor(input),
								new ProcessingBlock { Buffer = input, Type = pixelType, Bounds = bounds },
								new ProcessingBlock { Buffer = result, Type = pixelType, Bounds = bounds }, monitor);
						output.Source.Write(pinOut.AddrOfPinnedObject(), bytes, output.Bounds, output.Frame, output.Plane, outputChannel);
					} finally {
						pinIn.Free();
						pinOut.Free();
					}
				}
			} finally {
				ItkFilterReference.Free(reference);
			}
			((INotifyRegionModified)this).RegionModified(output.Bounds.X, output.Bounds.Y, output.Bounds.Width, output.Bounds.Height);
		}

		/// <summary>
		/// Filters one tile of a tiling strategy: the source buffer of the channel through
		/// ProcessingITK into the output buffer (both of the same size).
		/// </summary>
		public unsafe void filterTile(uint channelIndex, DataBufferArray sources, DataBufferArray outputs, IProgressMonitor monitor) {
			calnera.browser.DataBuffer* input = sources[0], output = outputs[0];
			PixelType pixelType = input->PixelType;
			ItkFilterReference* reference = createFilterReference(pixelType, 2);
			try {
				ItkFilterCall call = ItkFilterReference.Get(reference);
				var bounds = new BlockBounds { X1 = 0, X2 = input->Width - 1, Y1 = 0, Y2 = input->Height - 1, PixelSizeX = call.PixelSizeX, PixelSizeY = call.PixelSizeY, PixelSizeZ = 1 };
				int count = input->Width * input->Height;
				Array source = newBuffer(pixelType, count), result = newBuffer(pixelType, count);
				int bytes = Buffer.ByteLength(source);
				GCHandle pinIn = GCHandle.Alloc(source, GCHandleType.Pinned), pinOut = GCHandle.Alloc(result, GCHandleType.Pinned);
				try {
					Buffer.MemoryCopy((void*)input->Data, (void*)pinIn.AddrOfPinnedObject(), bytes, bytes);
					if (call.AdapterFilter != null)
						call.FilterPlane(pinIn.AddrOfPinnedObject(), pinOut.AddrOfPinnedObject(), pixelType, input->Width, input->Height);
					else
						ProcessingExecutor.ProcessImageToImage(call.ProcessingId, call.SettingsFor(source),
							new ProcessingBlock { Buffer = source, Type = pixelType, Bounds = bounds },
							new ProcessingBlock { Buffer = result, Type = pixelType, Bounds = bounds }, monitor);
					Buffer.MemoryCopy((void*)pinOut.AddrOfPinnedObject(), (void*)output->Data, output->Size, Math.Min(bytes, output->Size));
				} finally {
					pinIn.Free();
					pinOut.Free();
				}
			} finally {
				ItkFilterReference.Free(reference);
			}
		}

		private static Array newBuffer(PixelType pixelType, int count) {
			switch (pixelType) {
				case PixelType.UInt8: return new byte[count];
				case PixelType.UInt16: return new ushort[count];
				default: throw new NotSupportedException("The filter does not support pixel type " + pixelType + ".");
			}
		}
	}
}
