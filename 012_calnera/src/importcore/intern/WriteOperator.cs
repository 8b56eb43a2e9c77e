/*
 * Copies pixel data for a list of PixelMapping entries from image readers into document writers,
 * one mapping at a time, with progress and cancellation reported through an IProgressMonitor. run
 * drives the loop. RunMapping opens the reader and writer, then copies channel settings, metadata
 * and well-plate placement. It then picks one of four copy routines by whether the source is
 * tiled, whether a transform is needed and whether the reader can return several channels at once.
 * Every routine writes through writeData, which also widens per-channel display ranges when
 * AutoColorRange is on. Per-channel ColorInfo records and the set of scopes whose metadata was
 * copied live on the instance, so they carry over between mappings and between run calls.
 */
using calnera.browser;
using calnera.browser.importexport;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Imaging; (absent namespace; nothing of it is used here)
using calnera.MediaHandler;
using PixelType = calnera.MediaHandler.PixelType;
using ImageBuffer = calnera.MediaHandler.ImageBuffer;
using importcore.interop;
using importcore.interop.transform;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace importcore.intern
{
	internal class WriteOperator
	{
		/// <summary>
		/// Disposable wrapper queued on the per-mapping cleanup list, so the locator's reader is
		/// released when run disposes that list, including when an exception escapes the mapping.
		/// </summary>
		private class ReaderRelease : IDisposable
		{
			private InputImageLocator m_reader;

			public ReaderRelease(InputImageLocator reader)
			{
				m_reader = reader;
			}

			public void Dispose()
			{
				if (m_reader != null)
				{
					m_reader.ReleaseReader();
					// Nulling the field makes a second Dispose a no-op, so ReleaseReader runs at
					// most once per wrapper.
					m_reader = null;
				}
			}
		}

		/// <summary>
		/// Running display range for one output channel, keyed by locator, scope and channel;
		/// GetCreateInfo finds or creates it.
		/// </summary>
		private class ColorInfo
		{
			public OutputImageLocator imageLocator;

			public int scopeId;

			public int channel;

			/// <summary>
			/// minvalue and maxvalue start at double.MaxValue and double.MinValue, so the first
			/// measured buffer always replaces both.
			/// </summary>
			public double minvalue;

			public double maxvalue;

			/// <summary>
			/// True once the reader supplied both bounds for this channel; updateMinMax then leaves
			/// the range alone and applyChannelSettings no longer re-reads the channel.
			/// </summary>
			public bool manualChange;
		}

		private enum BlendState
		{
			Default = 0,
			/// <summary>
			/// Default and Disabled share the value 0, so a zeroed field counts as Disabled.
			/// </summary>
			Disabled = 0,
			Enabled = 1,
			/// <summary>
			/// Set only by the constructor from Preferences.AlwaysDisableBlending; the Blending
			/// setter never leaves this state, and only ForceBlending does.
			/// </summary>
			ForceDisabled = 2
		}

		/// <summary>
		/// Searched linearly by GetCreateInfo and never cleared, so entries accumulate for the
		/// lifetime of the instance.
		/// </summary>
		private readonly List<ColorInfo> m_autoColorInfoList = new List<ColorInfo>();

		private BlendingTechnique m_blendTechnique;

		private BlendState m_blendState;

		/// <summary>
		/// Holds "resourcePath:scope" keys of output scopes whose metadata was already written, so
		/// importMetadata runs its body once per output scope.
		/// </summary>
		private readonly HashSet<string> m_scopeMetadata = new HashSet<string>();

		public bool AutoColorRange { get; set; }

		/// <summary>
		/// Reads true only in Enabled. Example: in ForceDisabled, setting true leaves the state
		/// unchanged and the getter still returns false.
		/// </summary>
		public bool Blending
		{
			get
			{
				return m_blendState == BlendState.Enabled;
			}
			set
			{
				if (m_blendState != BlendState.ForceDisabled)
				{
					m_blendState = (value ? BlendState.Enabled : BlendState.Disabled);
				}
			}
		}

		public bool IgnoreChannelSettings { get; set; }

		internal WriteOperator()
		{
			AutoColorRange = false;
			IgnoreChannelSettings = Preferences.IgnoreChannelSettings;
			m_blendState = (Preferences.AlwaysDisableBlending ? BlendState.ForceDisabled : BlendState.Disabled);
		}

		/// <summary>
		/// A null or empty list returns before BeginTask, so the monitor is not started. Each
		/// mapping gets its own cleanup list, disposed in finally whether RunMapping returns or
		/// throws; AbortImportExportException then leaves run.
		/// </summary>
		public void run(IList<PixelMapping> mappings, IProgressMonitor monitor)
		{
			if (mappings == null || mappings.Count == 0)
			{
				return;
			}
			monitor.BeginTask(mappings.Count);
			// The blend technique is created once per run, if blending is on at that moment, and
			// is shared by all mappings of the list.
			if (Blending)
			{
				m_blendTechnique = BlendingTechnique.CreateComplex();
			}
			foreach (PixelMapping mapping in mappings)
			{
				// Cancellation returns immediately; later mappings are skipped and monitor.Done is
				// not called on this path.
				if (monitor.IsCanceled)
				{
					return;
				}
				List<IDisposable> cleanup = new List<IDisposable>();
				try
				{
					RunMapping(cleanup, mapping, monitor);
				}
				finally
				{
					foreach (IDisposable item in cleanup)
					{
						item.Dispose();
					}
				}
				monitor.Worked();
			}
			if (m_blendTechnique != null)
			{
				BlendingTechnique.Dispose(m_blendTechnique);
				m_blendTechnique = null;
			}
			monitor.Done();
		}

		/// <summary>
		/// Sets Enabled directly, bypassing the ForceDisabled guard in the Blending setter.
		/// </summary>
		public void ForceBlending()
		{
			m_blendState = BlendState.Enabled;
		}

		/// <summary>
		/// Resources are added to cleanup instead of being disposed here; run disposes them after
		/// this method returns or throws.
		/// </summary>
		private void RunMapping(List<IDisposable> cleanup, PixelMapping mapping, IProgressMonitor monitor)
		{
			try
			{
				// Path.GetFileName can throw on a malformed path; the fallback shows the whole
				// path instead.
				monitor.Task = "reading file: " + Path.GetFileName(mapping.Input.ImageLocator.ResourcePath);
			}
			catch (Exception)
			{
				monitor.Task = "reading file: " + mapping.Input.ImageLocator.ResourcePath;
			}
			// Z and T are zero-based; the subtask shows them one-based, e.g. Z=2, T=0 gives
			// "plane: 3, time point: 1".
			if (mapping.Input.Z == 0 && mapping.Input.T == 0)
			{
				monitor.SubTask = string.Empty;
			}
			else
			{
				monitor.SubTask = $"plane: {mapping.Input.Z + 1}, time point: {mapping.Input.T + 1}";
			}
			IImageReader reader = mapping.Input.ImageLocator.GetReader();
			SisDocumentWriter writer = mapping.Output.ImageLocator.GetWriter();
			// Added before the null check, so the reader is released even when opening failed.
			cleanup.Add(new ReaderRelease(mapping.Input.ImageLocator));
			ErrorDescription errorDescription = null;
			// A missing reader goes through the error handler: Abort stops the whole run, and any
			// other answer skips this mapping. A missing writer skips the mapping silently.
			if (reader == null)
			{
				errorDescription = CreateImportError("Could not open file:" + mapping.Input.ImageLocator.ResourcePath);
				if (mapping.Definition.ErrorHandler.HandleError(errorDescription) == ErrorSolution.Abort)
				{
					throw new AbortImportExportException();
				}
				return;
			}
			if (writer == null)
			{
				return;
			}
			ImportScopeInfo scopeInfo = reader.GetScopeInfo(mapping.Input.Scope);
			// Zero width or height means the full scope size. The mapping is updated in place, so
			// the copy routines and any reuse of this mapping see the filled value.
			if (mapping.Input.Width == 0)
			{
				mapping.Input.Width = scopeInfo.width;
			}
			if (mapping.Input.Height == 0)
			{
				mapping.Input.Height = scopeInfo.height;
			}
			PixelType targetPixelType = mapping.Output.ImageLocator.GetScope(mapping.Output.Scope).PixelType;
			PixelType pixelType = scopeInfo.pixelType;
			try
			{
				// Settings, metadata and well setup are applied before any pixel is written.
				// applyChannelSettings must come first because it marks channels that writeData
				// then keeps out of auto range.
				applyChannelSettings(mapping, reader, writer);
				importMetadata(mapping, reader, writer);
				importWellSetup(mapping, reader, writer);
				// Tiled routines never apply mapping.Transform, so a mapping that needs a
				// transform takes an untiled path even for a tiled source. Multi-channel reads are
				// used only when the output has fewer than five channels.
				if (reader.IsTiled && !mapping.TransformRequired)
				{
					if (reader.SupportsMultiChannelRead && mapping.Output.Channels.Length < 5)
					{
						RunTiledMultiChannels(cleanup, mapping, reader, writer, pixelType, targetPixelType, monitor);
					}
					else
					{
						RunTiled(cleanup, mapping, reader, writer, pixelType, targetPixelType, monitor);
					}
				}
				else if (reader.SupportsMultiChannelRead && mapping.Output.Channels.Length < 5)
				{
					RunUntiledMultiChannels(cleanup, mapping, reader, writer, pixelType, targetPixelType, monitor);
				}
				else
				{
					RunUntiled(cleanup, mapping, reader, writer, pixelType, targetPixelType, monitor);
				}
			}
			catch (ImportExportException ex)
			{
				// Exceptions from any step become an ErrorDescription, so the handler sees
				// failures from settings, metadata and pixel copy alike; output written before the
				// failure stays in place.
				errorDescription = CreateImportError(ex.Message, ex.Details);
			}
			catch (Exception ex2)
			{
				errorDescription = CreateImportError(ex2.Message, ex2.StackTrace);
			}
			if (errorDescription != null)
			{
				// Abort becomes AbortImportExportException; any other answer logs at debug level
				// and lets run go on to the next mapping.
				if (mapping.Definition.ErrorHandler.HandleError(errorDescription) == ErrorSolution.Abort)
				{
					throw new AbortImportExportException();
				}
				LogManager.GetLogger(typeof(WriteOperator)).DebugFormat("RunMapping continued after applying error solution. Error: {0}, Exception: {1}", errorDescription.Message, errorDescription.Exception);
			}
		}

		/// <summary>
		/// Reads the source tile by tile, one channel per read. Each tile is cropped to the input
		/// rectangle, converted to the target pixel type if needed, and written at the output
		/// offset.
		/// </summary>
		private void RunTiled(List<IDisposable> cleanup, PixelMapping mapping, IImageReader reader, SisDocumentWriter writer, PixelType sourcePixelType, PixelType targetPixelType, IProgressMonitor monitor)
		{
			ILogger logger = LogManager.GetLogger(typeof(WriteOperator));
			Stopwatch stopwatch = new Stopwatch();
			// imageBuffer receives the raw tile, imageBuffer2 the cropped part and imageBuffer3
			// the converted pixels; all three are reused for every tile and disposed by run.
			ImageBuffer imageBuffer = ImageBuffer.CreateNative(sourcePixelType);
			ImageBuffer imageBuffer2 = ImageBuffer.CreateNative(sourcePixelType);
			ImageBuffer imageBuffer3 = ImageBuffer.CreateNative(targetPixelType);
			cleanup.Add(imageBuffer);
			cleanup.Add(imageBuffer2);
			cleanup.Add(imageBuffer3);
			Rectangle rectangle = new Rectangle(mapping.Input.X, mapping.Input.Y, mapping.Input.Width, mapping.Input.Height);
			// num and num2 shift from input to output coordinates. Example: Input.X=100 and
			// Output.X=1000 give num=900, so a region at x=100 is written at x=1000.
			int num = mapping.Output.X - mapping.Input.X;
			int num2 = mapping.Output.Y - mapping.Input.Y;
			WriteRegionParams writeRegionParams = new WriteRegionParams();
			writeRegionParams.scope = mapping.Output.Scope;
			writeRegionParams.tick = mapping.Output.T;
			writeRegionParams.plane = mapping.Output.Z;
			// Channels pair up by position; extra entries in the longer array are ignored.
			int num3 = Math.Min(mapping.Input.Channels.Length, mapping.Output.Channels.Length);
			ImageReaderRequest imageReaderRequest = new ImageReaderRequest();
			imageReaderRequest.plane = mapping.Input.Z;
			imageReaderRequest.tick = mapping.Input.T;
			imageReaderRequest.scope = mapping.Input.Scope;
			imageReaderRequest.channels = new int[1];
			// The per-mapping step is split into sub-steps, one reported per written tile.
			monitor = new SubProgressMonitor(monitor, 1.0);
			int num4 = 0;
			// First pass: for each channel, adds the product of the exclusive end tile indices to
			// the progress total used by the copy loop below.
			for (int i = 0; i < num3; i++)
			{
				int num5 = mapping.Input.Channels[i];
				_ = mapping.Output.Channels[i];
				imageReaderRequest.channels[0] = num5;
				TiledImageInfo tiledInfo = reader.GetTiledInfo(imageReaderRequest);
				// Exclusive end tile index along x. Example: X=100, Width=300, offset 0, tileWidth
				// 256 gives 400/256+1=2, and 400%256 is 144, so tiles 0 and 1 are used. With
				// Width=412, 512/256+1=3 but 512%256 is 0, so it drops to 2.
				int num6 = (mapping.Input.X - tiledInfo.tileGridXOffset + mapping.Input.Width) / tiledInfo.tileWidth + 1;
				if ((mapping.Input.X - tiledInfo.tileGridXOffset + mapping.Input.Width) % tiledInfo.tileWidth == 0)
				{
					num6--;
				}
				int num7 = (mapping.Input.Y - tiledInfo.tileGridYOffset + mapping.Input.Height) / tiledInfo.tileHeight + 1;
				if ((mapping.Input.Y - tiledInfo.tileGridYOffset + mapping.Input.Height) % tiledInfo.tileHeight == 0)
				{
					num7--;
				}
				num4 += num6 * num7;
			}
			monitor.BeginTask(num4);
			for (int j = 0; j < num3; j++)
			{
				int num8 = mapping.Input.Channels[j];
				int num9 = mapping.Output.Channels[j];
				imageReaderRequest.channels[0] = num8;
				TiledImageInfo tiledInfo2 = reader.GetTiledInfo(imageReaderRequest);
				// First tile column holding the input's left edge, e.g. X=300 with tileWidth 256
				// gives column 1.
				int num10 = (mapping.Input.X - tiledInfo2.tileGridXOffset) / tiledInfo2.tileWidth;
				int num11 = (mapping.Input.Y - tiledInfo2.tileGridYOffset) / tiledInfo2.tileHeight;
				int num12 = (mapping.Input.X - tiledInfo2.tileGridXOffset + mapping.Input.Width) / tiledInfo2.tileWidth + 1;
				if ((mapping.Input.X - tiledInfo2.tileGridXOffset + mapping.Input.Width) % tiledInfo2.tileWidth == 0)
				{
					num12--;
				}
				int num13 = (mapping.Input.Y - tiledInfo2.tileGridYOffset + mapping.Input.Height) / tiledInfo2.tileHeight + 1;
				if ((mapping.Input.Y - tiledInfo2.tileGridYOffset + mapping.Input.Height) % tiledInfo2.tileHeight == 0)
				{
					num13--;
				}
				for (int k = num11; k < num13; k++)
				{
					for (int l = num10; l < num12; l++)
					{
						if (monitor.IsCanceled)
						{
							return;
						}
						imageReaderRequest.tileX = l;
						imageReaderRequest.tileY = k;
						// Tile bounds in source coordinates; the intersection with the input
						// rectangle is the part to copy, and tiles that do not overlap are
						// skipped.
						Rectangle rectangle2 = new Rectangle(tiledInfo2.tileGridXOffset + l * tiledInfo2.tileWidth, tiledInfo2.tileGridYOffset + k * tiledInfo2.tileHeight, tiledInfo2.tileWidth, tiledInfo2.tileHeight);
						Rectangle rectangle3 = Rectangle.Intersect(rectangle2, rectangle);
						if (rectangle3.Width <= 0 || rectangle3.Height <= 0)
						{
							continue;
						}
						stopwatch.Restart();
						reader.ReadTile(tiledInfo2, imageReaderRequest, imageBuffer);
						logger.DebugFormat("ReadTile: {4}ms, file={0}, c={1}, z={2}, t={3}", mapping.Input.ImageLocator.ResourcePath, imageReaderRequest.channels[0], imageReaderRequest.plane, imageReaderRequest.tick, stopwatch.Elapsed.TotalMilliseconds);
						// An empty read skips the tile without counting progress.
						if (imageBuffer.BufferSize <= 0)
						{
							continue;
						}
						// For a partial tile, roi is the intersection relative to the tile origin.
						// Example: tileWidth 256 and intersection X=100 in tile 0 give roi.X=100;
						// in tile 1, starting at X=256, roi.X=0.
						if (rectangle3 != rectangle2)
						{
							Rectangle roi = new Rectangle((rectangle3.X - tiledInfo2.tileGridXOffset) % tiledInfo2.tileWidth, (rectangle3.Y - tiledInfo2.tileGridYOffset) % tiledInfo2.tileHeight, rectangle3.Width, rectangle3.Height);
							ImageBufferUtil.Crop(imageBuffer, roi, imageBuffer2);
							writeRegionParams.dataBuffer = imageBuffer2;
						}
						else
						{
							writeRegionParams.dataBuffer = imageBuffer;
						}
						// The test uses the type of the raw tile buffer; the conversion then reads
						// whichever buffer, cropped or full, was chosen above.
						if (imageBuffer.PixelType != targetPixelType)
						{
							ImageBufferUtil.Convert(writeRegionParams.dataBuffer, imageBuffer3);
							writeRegionParams.dataBuffer = imageBuffer3;
						}
						writeRegionParams.region = rectangle3;
						// region is the intersection in input coordinates, shifted into output
						// coordinates.
						writeRegionParams.region.Offset(num, num2);
						writeRegionParams.channel = num9;
						// Blending uses the output image found through the writer's scope index,
						// and runs before the region is written.
						if (Blending)
						{
							m_blendTechnique.blendRegion(writer.GetDocument().ImageContainer.GetImageAt(writer.GetScopeSISIndexToIEDIndex(writeRegionParams.scope)), writeRegionParams);
						}
						stopwatch.Restart();
						writeData(mapping, writer, writeRegionParams);
						logger.DebugFormat("WriteData: {4}ms, file={0}, c={1}, z={2}, t={3}", mapping.Input.ImageLocator.ResourcePath, imageReaderRequest.channels[0], imageReaderRequest.plane, imageReaderRequest.tick, stopwatch.Elapsed.TotalMilliseconds);
						monitor.Worked();
					}
				}
			}
		}

		/// <summary>
		/// Same tile walk as RunTiled, but one ReadTile returns every paired channel; each channel
		/// is then written separately through a channel view of that one buffer.
		/// </summary>
		private void RunTiledMultiChannels(List<IDisposable> cleanup, PixelMapping mapping, IImageReader reader, SisDocumentWriter writer, PixelType sourcePixelType, PixelType targetPixelType, IProgressMonitor monitor)
		{
			ILogger logger = LogManager.GetLogger(typeof(WriteOperator));
			Stopwatch stopwatch = new Stopwatch();
			ImageBuffer imageBuffer = ImageBuffer.CreateNative(sourcePixelType);
			ImageBuffer imageBuffer2 = ImageBuffer.CreateNative(sourcePixelType);
			ImageBuffer imageBuffer3 = ImageBuffer.CreateNative(targetPixelType);
			cleanup.Add(imageBuffer);
			cleanup.Add(imageBuffer2);
			cleanup.Add(imageBuffer3);
			Rectangle rectangle = new Rectangle(mapping.Input.X, mapping.Input.Y, mapping.Input.Width, mapping.Input.Height);
			int num = mapping.Output.X - mapping.Input.X;
			int num2 = mapping.Output.Y - mapping.Input.Y;
			WriteRegionParams writeRegionParams = new WriteRegionParams();
			writeRegionParams.scope = mapping.Output.Scope;
			writeRegionParams.tick = mapping.Output.T;
			writeRegionParams.plane = mapping.Output.Z;
			int num3 = Math.Min(mapping.Input.Channels.Length, mapping.Output.Channels.Length);
			ImageReaderRequest imageReaderRequest = new ImageReaderRequest();
			imageReaderRequest.plane = mapping.Input.Z;
			imageReaderRequest.tick = mapping.Input.T;
			imageReaderRequest.scope = mapping.Input.Scope;
			imageReaderRequest.channels = new int[num3];
			int[] array = new int[num3];
			for (int i = 0; i < num3; i++)
			{
				imageReaderRequest.channels[i] = mapping.Input.Channels[i];
				array[i] = mapping.Output.Channels[i];
			}
			// Tile geometry is requested once for all channels together, so every channel shares
			// the same grid.
			TiledImageInfo tiledInfo = reader.GetTiledInfo(imageReaderRequest);
			int num4 = (mapping.Input.X - tiledInfo.tileGridXOffset) / tiledInfo.tileWidth;
			int num5 = (mapping.Input.Y - tiledInfo.tileGridYOffset) / tiledInfo.tileHeight;
			int num6 = (mapping.Input.X - tiledInfo.tileGridXOffset + mapping.Input.Width) / tiledInfo.tileWidth + 1;
			if ((mapping.Input.X - tiledInfo.tileGridXOffset + mapping.Input.Width) % tiledInfo.tileWidth == 0)
			{
				num6--;
			}
			int num7 = (mapping.Input.Y - tiledInfo.tileGridYOffset + mapping.Input.Height) / tiledInfo.tileHeight + 1;
			if ((mapping.Input.Y - tiledInfo.tileGridYOffset + mapping.Input.Height) % tiledInfo.tileHeight == 0)
			{
				num7--;
			}
			monitor = new SubProgressMonitor(monitor, 1.0);
			// The progress total is the product of the exclusive end tile indices, with one step
			// reported per written tile.
			monitor.BeginTask(num6 * num7);
			for (int j = num5; j < num7; j++)
			{
				for (int k = num4; k < num6; k++)
				{
					if (monitor.IsCanceled)
					{
						return;
					}
					imageReaderRequest.tileX = k;
					imageReaderRequest.tileY = j;
					Rectangle rectangle2 = new Rectangle(tiledInfo.tileGridXOffset + k * tiledInfo.tileWidth, tiledInfo.tileGridYOffset + j * tiledInfo.tileHeight, tiledInfo.tileWidth, tiledInfo.tileHeight);
					Rectangle rectangle3 = Rectangle.Intersect(rectangle2, rectangle);
					if (rectangle3.Width <= 0 || rectangle3.Height <= 0)
					{
						continue;
					}
					stopwatch.Restart();
					reader.ReadTile(tiledInfo, imageReaderRequest, imageBuffer);
					logger.DebugFormat("ReadTile (multi channel): {5}ms, file={0}, c={1}-{2}, z={3}, t={4}", mapping.Input.ImageLocator.ResourcePath, imageReaderRequest.channels[0], imageReaderRequest.channels[num3 - 1], imageReaderRequest.plane, imageReaderRequest.tick, stopwatch.Elapsed.TotalMilliseconds);
					if (imageBuffer.BufferSize <= 0)
					{
						continue;
					}
					if (rectangle3 != rectangle2)
					{
						Rectangle roi = new Rectangle((rectangle3.X - tiledInfo.tileGridXOffset) % tiledInfo.tileWidth, (rectangle3.Y - tiledInfo.tileGridYOffset) % tiledInfo.tileHeight, rectangle3.Width, rectangle3.Height);
						ImageBufferUtil.Crop(imageBuffer, roi, imageBuffer2);
						writeRegionParams.dataBuffer = imageBuffer2;
					}
					else
					{
						writeRegionParams.dataBuffer = imageBuffer;
					}
					if (imageBuffer.PixelType != targetPixelType)
					{
						ImageBufferUtil.Convert(writeRegionParams.dataBuffer, imageBuffer3);
						writeRegionParams.dataBuffer = imageBuffer3;
					}
					// Kept so each channel view comes from the cropped or converted buffer,
					// because dataBuffer is overwritten with a view in the loop below.
					ImageBuffer dataBuffer = writeRegionParams.dataBuffer;
					writeRegionParams.region = rectangle3;
					writeRegionParams.region.Offset(num, num2);
					// Looked up once per tile and reused by blending for each channel.
					IImage5D imageAt = writer.GetDocument().ImageContainer.GetImageAt(writer.GetScopeSISIndexToIEDIndex(writeRegionParams.scope));
					stopwatch.Restart();
					int num8 = 0;
					int[] array2 = array;
					foreach (int num9 in array2)
					{
						if (monitor.IsCanceled)
						{
							return;
						}
						writeRegionParams.channel = num9;
						// num8 is the position in the read request, so view 0 holds
						// Input.Channels[0] and is written to Output.Channels[0], and so on.
						writeRegionParams.dataBuffer = dataBuffer.CreateChannelView(num8++);
						if (Blending)
						{
							m_blendTechnique.blendRegion(imageAt, writeRegionParams);
						}
						writeData(mapping, writer, writeRegionParams);
					}
					logger.DebugFormat("WriteData (multi channel): {5}ms, file={0}, c={1}-{2}, z={3}, t={4}", mapping.Input.ImageLocator.ResourcePath, imageReaderRequest.channels[0], imageReaderRequest.channels[num3 - 1], imageReaderRequest.plane, imageReaderRequest.tick, stopwatch.Elapsed.TotalMilliseconds);
					monitor.Worked();
				}
			}
		}

		/// <summary>
		/// Reads the whole input rectangle for one channel at a time, converts it if needed,
		/// optionally transforms or blends it, and writes one region per channel.
		/// </summary>
		private void RunUntiled(List<IDisposable> cleanup, PixelMapping mapping, IImageReader reader, SisDocumentWriter writer, PixelType sourcePixelType, PixelType targetPixelType, IProgressMonitor monitor)
		{
			ImageBuffer imageBuffer = ImageBuffer.CreateNative(sourcePixelType);
			ImageBuffer imageBuffer2 = ImageBuffer.CreateNative(targetPixelType);
			ImageBuffer imageBuffer3 = ImageBuffer.CreateNative(targetPixelType);
			cleanup.Add(imageBuffer);
			cleanup.Add(imageBuffer2);
			cleanup.Add(imageBuffer3);
			Rectangle rectangle = new Rectangle(mapping.Input.X, mapping.Input.Y, mapping.Input.Width, mapping.Input.Height);
			// The output rectangle keeps the input width and height; only the origin moves.
			Rectangle rectangle2 = new Rectangle(mapping.Output.X, mapping.Output.Y, mapping.Input.Width, mapping.Input.Height);
			WriteRegionParams writeRegionParams = new WriteRegionParams();
			writeRegionParams.region = rectangle2;
			writeRegionParams.scope = mapping.Output.Scope;
			writeRegionParams.tick = mapping.Output.T;
			writeRegionParams.plane = mapping.Output.Z;
			ImageReaderRequest imageReaderRequest = new ImageReaderRequest();
			imageReaderRequest.plane = mapping.Input.Z;
			imageReaderRequest.tick = mapping.Input.T;
			imageReaderRequest.scope = mapping.Input.Scope;
			// Unlike the tiled paths, the reader is asked for the whole rectangle in a single
			// call.
			imageReaderRequest.region = rectangle;
			imageReaderRequest.channels = new int[1];
			int num = Math.Min(mapping.Input.Channels.Length, mapping.Output.Channels.Length);
			for (int i = 0; i < num; i++)
			{
				// Cancellation stops before the next channel; channels already written stay.
				if (monitor.IsCanceled)
				{
					break;
				}
				int num2 = mapping.Input.Channels[i];
				int num3 = mapping.Output.Channels[i];
				imageReaderRequest.channels[0] = num2;
				reader.ReadRegion(imageReaderRequest, imageBuffer);
				if (imageBuffer.BufferSize <= 0)
				{
					continue;
				}
				ImageBuffer imageBuffer4;
				if (imageBuffer.PixelType != targetPixelType)
				{
					ImageBufferUtil.Convert(imageBuffer, imageBuffer2);
					imageBuffer4 = imageBuffer2;
				}
				else
				{
					imageBuffer4 = imageBuffer;
				}
				writeRegionParams.dataBuffer = imageBuffer4;
				writeRegionParams.channel = num3;
				// Reassigned on each pass so every channel starts from rectangle2, whatever an
				// earlier pass left in the shared parameters.
				writeRegionParams.region = rectangle2;
				// With a transform and blending, blendRegion receives the transform. Without
				// blending, AffineTransformWriter renders into imageBuffer3, which then replaces
				// the data to be written.
				if (mapping.TransformRequired)
				{
					IImage5D imageAt = writer.GetDocument().ImageContainer.GetImageAt(writer.GetScopeSISIndexToIEDIndex(writeRegionParams.scope));
					if (Blending)
					{
						m_blendTechnique.blendRegion(imageAt, writeRegionParams, mapping.Transform);
					}
					else
					{
						AffineTransformWriter.Run(imageAt, writeRegionParams, mapping.Transform, imageBuffer3, monitor);
						writeRegionParams.dataBuffer = imageBuffer3;
					}
				}
				else if (Blending)
				{
					IImage5D imageAt2 = writer.GetDocument().ImageContainer.GetImageAt(writer.GetScopeSISIndexToIEDIndex(writeRegionParams.scope));
					m_blendTechnique.blendRegion(imageAt2, writeRegionParams);
				}
				writeData(mapping, writer, writeRegionParams);
			}
		}

		/// <summary>
		/// One ReadRegion call returns every paired channel; each channel is then transformed or
		/// blended and written from a view of that buffer.
		/// </summary>
		private void RunUntiledMultiChannels(List<IDisposable> cleanup, PixelMapping mapping, IImageReader reader, SisDocumentWriter writer, PixelType sourcePixelType, PixelType targetPixelType, IProgressMonitor monitor)
		{
			ImageBuffer imageBuffer = ImageBuffer.CreateNative(sourcePixelType);
			ImageBuffer imageBuffer2 = ImageBuffer.CreateNative(targetPixelType);
			ImageBuffer imageBuffer3 = ImageBuffer.CreateNative(targetPixelType);
			cleanup.Add(imageBuffer);
			cleanup.Add(imageBuffer2);
			cleanup.Add(imageBuffer3);
			Rectangle rectangle = new Rectangle(mapping.Input.X, mapping.Input.Y, mapping.Input.Width, mapping.Input.Height);
			Rectangle rectangle2 = new Rectangle(mapping.Output.X, mapping.Output.Y, mapping.Input.Width, mapping.Input.Height);
			WriteRegionParams writeRegionParams = new WriteRegionParams();
			writeRegionParams.region = rectangle2;
			writeRegionParams.scope = mapping.Output.Scope;
			writeRegionParams.tick = mapping.Output.T;
			writeRegionParams.plane = mapping.Output.Z;
			int num = Math.Min(mapping.Input.Channels.Length, mapping.Output.Channels.Length);
			ImageReaderRequest imageReaderRequest = new ImageReaderRequest();
			imageReaderRequest.plane = mapping.Input.Z;
			imageReaderRequest.tick = mapping.Input.T;
			imageReaderRequest.scope = mapping.Input.Scope;
			imageReaderRequest.region = rectangle;
			imageReaderRequest.channels = new int[num];
			int[] array = new int[num];
			for (int i = 0; i < num; i++)
			{
				imageReaderRequest.channels[i] = mapping.Input.Channels[i];
				array[i] = mapping.Output.Channels[i];
			}
			if (monitor.IsCanceled)
			{
				return;
			}
			reader.ReadRegion(imageReaderRequest, imageBuffer);
			// An empty read skips the entire mapping without reporting an error.
			if (imageBuffer.BufferSize <= 0)
			{
				return;
			}
			if (imageBuffer.PixelType != targetPixelType)
			{
				ImageBufferUtil.Convert(imageBuffer, imageBuffer2);
				writeRegionParams.dataBuffer = imageBuffer2;
			}
			else
			{
				writeRegionParams.dataBuffer = imageBuffer;
			}
			// Saved because the loop replaces dataBuffer with a channel view or the transform
			// output; each view is created from this saved buffer.
			ImageBuffer dataBuffer = writeRegionParams.dataBuffer;
			writeRegionParams.region = rectangle2;
			IImage5D imageAt = writer.GetDocument().ImageContainer.GetImageAt(writer.GetScopeSISIndexToIEDIndex(writeRegionParams.scope));
			int num2 = 0;
			int[] array2 = array;
			foreach (int num3 in array2)
			{
				if (monitor.IsCanceled)
				{
					break;
				}
				writeRegionParams.channel = num3;
				// num2 counts in request order, pairing view i with Output.Channels[i].
				writeRegionParams.dataBuffer = dataBuffer.CreateChannelView(num2++);
				if (mapping.TransformRequired)
				{
					if (Blending)
					{
						m_blendTechnique.blendRegion(imageAt, writeRegionParams, mapping.Transform);
					}
					else
					{
						AffineTransformWriter.Run(imageAt, writeRegionParams, mapping.Transform, imageBuffer3, monitor);
						writeRegionParams.dataBuffer = imageBuffer3;
					}
				}
				else if (Blending)
				{
					m_blendTechnique.blendRegion(imageAt, writeRegionParams);
				}
				writeData(mapping, writer, writeRegionParams);
			}
		}

		/// <summary>
		/// Copies per-channel settings from the reader to the writer, once per output channel. This
		/// happens only when the mapping asks for Local or Global settings and
		/// IgnoreChannelSettings is off.
		/// </summary>
		private void applyChannelSettings(PixelMapping mapping, IImageReader reader, SisDocumentWriter writer)
		{
			if (IgnoreChannelSettings || (mapping.ApplyChannelSettings != ApplyChannelSettingsMode.Local && mapping.ApplyChannelSettings != ApplyChannelSettingsMode.Global))
			{
				return;
			}
			int num = Math.Min(mapping.Input.Channels.Length, mapping.Output.Channels.Length);
			ImageReaderRequest imageReaderRequest = new ImageReaderRequest();
			imageReaderRequest.channels = new int[1];
			for (int i = 0; i < num; i++)
			{
				int num2 = mapping.Input.Channels[i];
				int num3 = mapping.Output.Channels[i];
				ColorInfo createInfo = GetCreateInfo(mapping.Output.ImageLocator, mapping.Output.Scope, num3);
				// A channel whose ColorInfo is already marked manual was handled by an earlier
				// mapping and is skipped.
				if (!createInfo.manualChange)
				{
					imageReaderRequest.channels[0] = num2;
					imageReaderRequest.plane = mapping.Input.Z;
					imageReaderRequest.tick = mapping.Input.T;
					imageReaderRequest.scope = mapping.Input.Scope;
					ChannelInfo channelInfo = reader.GetChannelInfo(imageReaderRequest);
					if (channelInfo != null)
					{
						// When both bounds are present, pair index i is added to the output
						// scope's NonAutoColorChannels, which writeData checks before applying
						// auto range.
						if (channelInfo.Minimum.HasValue && channelInfo.Maximum.HasValue)
						{
							mapping.Output.ImageLocator.GetScope(mapping.Output.Scope).NonAutoColorChannels.Add(i);
						}
						writer.SetChannelInfo(channelInfo, mapping.Output.Scope, num3);
						// Marks the channel manual only when both bounds were given; otherwise the
						// next mapping to the same channel reads the info again.
						markAsManualChanged(createInfo, channelInfo);
					}
				}
			}
		}

		/// <summary>
		/// Writes the reader's file-level and scope-level metadata fields to the output scope and
		/// sets its dimension id, once per output scope per instance.
		/// </summary>
		private void importMetadata(PixelMapping mapping, IImageReader reader, SisDocumentWriter writer)
		{
			string resourcePath = mapping.Output.ImageLocator.ResourcePath;
			string str = ":";
			int scope = mapping.Output.Scope;
			string item = resourcePath + str + scope;
			// Add returns false for a key already seen, so later mappings to the same output scope
			// skip both the metadata and the dimension id.
			if (!m_scopeMetadata.Add(item))
			{
				return;
			}
			try
			{
				Metadata metadata = reader.GetMetadata();
				ScopeMetadata scopeMetadata = reader.GetScopeMetadata(mapping.Input.Scope);
				Metadata metadata2 = metadata;
				MetadataField[] fields = metadata.Fields;
				MetadataField[] fields2 = scopeMetadata.Fields;
				// From here, scope is reused as the write offset into the combined array.
				scope = 0;
				// The result holds file-level fields followed by scope fields. Example: 3 file
				// fields and 2 scope fields give an array of 5, with file fields at 0–2 and scope
				// fields at 3–4.
				MetadataField[] array = new MetadataField[fields.Length + fields2.Length];
				ReadOnlySpan<MetadataField> readOnlySpan = new ReadOnlySpan<MetadataField>(fields);
				readOnlySpan.CopyTo(new Span<MetadataField>(array).Slice(scope, readOnlySpan.Length));
				scope += readOnlySpan.Length;
				ReadOnlySpan<MetadataField> readOnlySpan2 = new ReadOnlySpan<MetadataField>(fields2);
				readOnlySpan2.CopyTo(new Span<MetadataField>(array).Slice(scope, readOnlySpan2.Length));
				scope += readOnlySpan2.Length;
				// metadata2 refers to the same object as metadata, so the fields are replaced on
				// the object passed to SetMetadata.
				metadata2.Fields = array;
				writer.SetMetadata(mapping.Output.Scope, metadata);
			}
			catch (Exception e)
			{
				// A metadata failure is only logged; the dimension id below is still written and
				// the mapping continues.
				LogManager.GetLogger(typeof(WriteOperator)).Error("Error extracting metadata from " + mapping.Input.ImageLocator.ResourcePath + ".", e);
			}
			ImportScopeInfo scopeInfo = reader.GetScopeInfo(mapping.Input.Scope);
			writer.SetDimensionId(mapping.Output.Scope, scopeInfo.dimensionId.ToString());
		}

		/// <summary>
		/// Places the output scope as a well in the document's well plate when the reader describes
		/// one, and raises the document's change event when a well is added.
		/// </summary>
		private void importWellSetup(PixelMapping mapping, IImageReader reader, SisDocumentWriter writer)
		{
			ILogger logger = LogManager.GetLogger(typeof(WriteOperator));
			if (!reader.HasWellSetup)
			{
				logger.Debug("Leaving importWellSetup - reader has no well setup.");
				return;
			}
			WellPlateInfo wellPlateInfo = reader.GetWellPlateInfo();
			if (wellPlateInfo == null)
			{
				logger.Debug("Leaving importWellSetup - no well plate info found in reader.");
				return;
			}
			WellSize size = new WellSize(wellPlateInfo.Rows, wellPlateInfo.Columns);
			WellLocation wellLocation = reader.GetWellLocation(mapping.Input.Scope);
			// Returns only when both the location and the plate size are missing; either one alone
			// lets the method continue.
			if (wellLocation == null && size.IsEmpty)
			{
				logger.Debug("Leaving importWellSetup - reader does not provide the required information.");
				return;
			}
			Document document = writer.GetDocument();
			IImageContainer imageContainer = document.ImageContainer;
			WritableWellPlateDescriptor writableWellPlateDescriptor;
			// An existing plate is cloned and given the reader's size, so the container keeps its
			// old descriptor until the new one is assigned below.
			if (imageContainer.WellPlate == null)
			{
				writableWellPlateDescriptor = new WritableWellPlateDescriptor(size);
			}
			else
			{
				writableWellPlateDescriptor = imageContainer.WellPlate.Clone();
				writableWellPlateDescriptor.Size = size;
			}
			string identifier = mapping.Output.ImageLocator.GetScope(mapping.Output.Scope)?.Identifier;
			// The descriptor is stored back only inside this branch. With no location, no
			// identifier or an identifier already placed, the container is left unchanged.
			if (wellLocation != null && identifier != null && writableWellPlateDescriptor.GetWell(identifier) == null)
			{
				// Empty strings are passed on as null.
				string projectionType = (string.IsNullOrEmpty(wellLocation.ProjectionType) ? null : wellLocation.ProjectionType);
				string imageType = (string.IsNullOrEmpty(wellLocation.ImageType) ? null : wellLocation.ImageType);
				WellPos position = new WellPos(wellLocation.Row, wellLocation.Column, wellLocation.FieldIndex, imageType, projectionType);
				// Bumps the field index until the position is free. Example: if fields 0 and 1 are
				// taken, the well is stored as field 2.
				while (writableWellPlateDescriptor.GetWell(position) != null)
				{
					position.Field++;
				}
				WellDescriptor wd = new WellDescriptor(position, identifier, wellLocation.WellName, wellLocation.FieldName, wellLocation.PlateId);
				writableWellPlateDescriptor.SetWell(wd);
				imageContainer.WellPlate = writableWellPlateDescriptor;
				document.RaiseWellPlateChanged();
			}
		}

		/// <summary>
		/// Writes one region. For Uint16 or Float32 data with AutoColorRange on, it then widens
		/// that channel's display range from the written pixels.
		/// </summary>
		private void writeData(PixelMapping mapping, SisDocumentWriter writer, WriteRegionParams writeParams)
		{
			writer.WriteRegion(writeParams);
			if (!AutoColorRange || (writeParams.dataBuffer.PixelType != PixelType.Uint16 && writeParams.dataBuffer.PixelType != PixelType.Float32))
			{
				return;
			}
			IEDScope scope = mapping.Output.ImageLocator.GetScope(mapping.Output.Scope);
			// Channels listed in NonAutoColorChannels keep their range unless
			// IgnoreChannelSettings is on.
			if (!IgnoreChannelSettings && scope != null && scope.NonAutoColorChannels.Contains(writeParams.channel))
			{
				return;
			}
			ColorInfo createInfo = GetCreateInfo(mapping.Output.ImageLocator, writeParams.scope, writeParams.channel);
			// SetColorRange is called only when the range actually widened.
			if (updateMinMax(createInfo, writeParams.dataBuffer))
			{
				writer.SetColorRange(writeParams.scope, writeParams.channel, createInfo.minvalue, createInfo.maxvalue);
			}
		}

		/// <summary>
		/// Locators are compared with ==; the first call for a given key creates and stores a
		/// record.
		/// </summary>
		private ColorInfo GetCreateInfo(OutputImageLocator imageLocator, int scopeId, int channel)
		{
			foreach (ColorInfo autoColorInfo in m_autoColorInfoList)
			{
				if (autoColorInfo.imageLocator == imageLocator && autoColorInfo.scopeId == scopeId && autoColorInfo.channel == channel)
				{
					return autoColorInfo;
				}
			}
			ColorInfo colorInfo = new ColorInfo();
			colorInfo.imageLocator = imageLocator;
			colorInfo.scopeId = scopeId;
			colorInfo.channel = channel;
			colorInfo.minvalue = double.MaxValue;
			colorInfo.maxvalue = double.MinValue;
			colorInfo.manualChange = false;
			m_autoColorInfoList.Add(colorInfo);
			return colorInfo;
		}

		/// <summary>
		/// Scans length 16-bit samples. Starting values 65535 and 0 mean a zero length would report
		/// min 65535 and max 0, which updateMinMax avoids by checking the count first.
		/// </summary>
		private static unsafe void CalcMinMax(ushort* buffer, long length, out double minValue, out double maxValue)
		{
			ushort num = 65535;
			ushort num2 = 0;
			for (long i = 0L; i < length; i++)
			{
				ushort num3 = buffer[i];
				num = Math.Min(num, num3);
				num2 = Math.Max(num2, num3);
			}
			minValue = num;
			maxValue = num2;
		}

		/// <summary>
		/// Float version, starting from float.MaxValue and float.MinValue.
		/// </summary>
		private static unsafe void CalcMinMax(float* buffer, long length, out double minValue, out double maxValue)
		{
			float num = float.MaxValue;
			float num2 = float.MinValue;
			for (long i = 0L; i < length; i++)
			{
				float num3 = buffer[i];
				num = Math.Min(num, num3);
				num2 = Math.Max(num2, num3);
			}
			minValue = num;
			maxValue = num2;
		}

		/// <summary>
		/// Returns true when the buffer widened the stored range. Example: stored 100–4000 and
		/// buffer 50–3000 give min 50 and max 4000, and the result is true.
		/// </summary>
		private unsafe bool updateMinMax(ColorInfo info, ImageBuffer imageBuffer)
		{
			// Manual channels and empty buffers never change the range.
			if (info.manualChange || imageBuffer.TotalSampleCount == 0L)
			{
				return false;
			}
			double minValue;
			double maxValue;
			switch (imageBuffer.PixelType)
			{
			case PixelType.Uint16:
				// Reads TotalSampleCount elements directly from DataPtr.
				CalcMinMax((ushort*)imageBuffer.DataPtr.ToPointer(), imageBuffer.TotalSampleCount, out minValue, out maxValue);
				break;
			case PixelType.Float32:
				CalcMinMax((float*)imageBuffer.DataPtr.ToPointer(), imageBuffer.TotalSampleCount, out minValue, out maxValue);
				break;
			// Other pixel types leave the range unchanged; writeData already limits calls to these
			// two types.
			default:
				return false;
			}
			bool result = false;
			if (minValue < info.minvalue)
			{
				info.minvalue = minValue;
				result = true;
			}
			if (maxValue > info.maxvalue)
			{
				info.maxvalue = maxValue;
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Copies the reader's bounds into the record, which then fixes the range against auto
		/// range.
		/// </summary>
		private void markAsManualChanged(ColorInfo colorInfo, ChannelInfo channelInfo)
		{
			if (channelInfo != null && channelInfo.Minimum.HasValue && channelInfo.Maximum.HasValue)
			{
				colorInfo.manualChange = true;
				colorInfo.minvalue = channelInfo.Minimum.Value;
				colorInfo.maxvalue = channelInfo.Maximum.Value;
			}
		}

		/// <summary>
		/// Builds the error description handed to the mapping's error handler, offering Abort or
		/// Continue with Continue as the default.
		/// </summary>
		private static ErrorDescription CreateImportError(string message, string details = null)
		{
			return new ErrorDescription
			{
				MainInstruction = "Import Error",
				Message = message,
				Details = details,
				Solutions = new ErrorSolution[2]
				{
					ErrorSolution.Abort,
					ErrorSolution.Continue
				},
				DefaultSolution = ErrorSolution.Continue
			};
		}
	}
}
