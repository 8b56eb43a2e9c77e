using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging.Codecs;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Unmanaged;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Imaging
{
	/// <summary>
	/// Data format for a C3D image.
	/// </summary>
	[DebuggerDisplay("{DebuggerInfo}")]
	public class ImageSubBlock : IDisposable, IImage, IMakeSpace
	{
		//============================================================
		// CONSTANTS
		//============================================================
		#region Constants

		/// <summary>
		/// Our own logging mechanism.
		/// </summary>
		private readonly static Microsoft.Extensions.Logging.ILogger Log = new Logger(typeof(ImageSubBlock));

		/// <summary>
		/// The chunk cap is smaller in 32-bit processes, where a single large mapping is harder to
		/// fit into the address space.
		/// </summary>
		private const bool ClipToMaximumChunkSize = true;
		private readonly static int MaximumChunkSize = Environment.Is64BitProcess ? 500000000 : 30000000;

		#endregion Constants
		//============================================================
		// GLOBALS
		//============================================================
		#region Globals

		private readonly static CachedNestedQuery<IApplicationServiceProvider, IImageSubBlockSwapOutService> swapOutServiceQuery =
			new CachedNestedQuery<IApplicationServiceProvider, IImageSubBlockSwapOutService>(
				() => ApplicationServiceProvider.Instance,
				asp => asp?.TryGetService<IImageSubBlockSwapOutService>() ?? NullSwapOutService.Instance);

		private static BitmapSource invalidBitmap;
		private static int sharedCommunicationId;
		private static int sharedUniqueId;
		private readonly IImageSubBlockSwapOutService swapOutService;

		#endregion Globals
		//============================================================
		// PRIVATE FIELDS
		//============================================================
		#region Private Fields

		[SuppressMessage("Microsoft.Performance", "CA1823", Justification = "Might be necessary in the future.")]
		private object decoderParameters;

		[SuppressMessage("Microsoft.Performance", "CA1823", Justification = "Might be necessary in the future.")]
		private object decoderAdditionalData;

		[Nullable]
		private ImageSubBlockMetadata metadata;
		[Nullable]
		private BinaryData imageData;
		private bool isDataLoaded;
		[Nullable]
		private BinaryData attachment;
		private int accessCount;
		private bool isInitializingSubBlockMetadata;
		private PropertyStore transientPropertyStore;
		private object imageDataLock = new object();

		#endregion Private Fields
		//============================================================
		// CONSTRUCTORS
		//============================================================
		#region Constructors

		public ImageSubBlock()
			: this(swapOutServiceQuery.GetResult())
		{
		}

		public ImageSubBlock(ISubBlockDecoder newDecoder, object newDecoderParameters)
			: this()
		{
			this.Decoder = newDecoder;
			this.decoderParameters = newDecoderParameters;
		}

		public ImageSubBlock(IReadOnlyDictionary<string, object> propertyBag)
			: this()
		{
			this.InitializeTransientPropertyBag(propertyBag);
		}

		public ImageSubBlock(PixelType pixelType, int sizeX, int sizeY)
			: this(pixelType, sizeX, sizeY, (IReadOnlyDictionary<string, object>)null)
		{
		}

		public ImageSubBlock(PixelType pixelType, int sizeX, int sizeY, IReadOnlyDictionary<string, object> propertyBag)
			: this()
		{
			this.Initialize(pixelType, new SubsetBounds(sizeX, sizeY));
			this.InitializeTransientPropertyBag(propertyBag);
		}

		public ImageSubBlock(PixelType pixelType, SubsetBounds bounds)
			: this(pixelType, bounds, (IReadOnlyDictionary<string, object>)null)
		{
		}

		public ImageSubBlock(PixelType pixelType, SubsetBounds bounds, IReadOnlyDictionary<string, object> propertyBag)
			: this()
		{
			this.Initialize(pixelType, bounds, bounds);
			this.InitializeTransientPropertyBag(propertyBag);
		}

		public ImageSubBlock(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds)
			: this(pixelType, bounds, pixelBounds, (IReadOnlyDictionary<string, object>)null)
		{
		}

		public ImageSubBlock(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds, IReadOnlyDictionary<string, object> propertyBag)
			: this()
		{
			this.Initialize(pixelType, bounds, pixelBounds);
			this.InitializeTransientPropertyBag(propertyBag);
		}

		public ImageSubBlock(string crossProcessChannelName)
			: this(crossProcessChannelName, (IReadOnlyDictionary<string, object>)null)
		{
		}

		public ImageSubBlock(string crossProcessChannelName, IReadOnlyDictionary<string, object> propertyBag)
			: this()
		{
			this.CrossProcessChannelName = crossProcessChannelName;
			this.InitializeTransientPropertyBag(propertyBag);
		}

		#endregion Constructors
		//============================================================
		// FRIEND METHODS
		//============================================================
		#region Friend Methods

		/// <summary>
		/// Only store this encoded (calls <see cref="ISubBlockDecoder.InitializeSubBlockData"/> if <see cref="Decoder"/>
		/// is set, otherwise store as-is, which may also not be encoded, of course).
		/// </summary>
		[Nullable]
		internal BinaryData CreateAndLoadEncodedData()
		{
			if (IsDisposedCheck())
			{
				return null;
			}

			lock (imageDataLock)
			{
				// A temporary block is used so that the decoder's KeepEncoded output does not
				// replace this block's decoded pixels.
				ImageSubBlock isb = new ImageSubBlock();

				try
				{
					isb.Initialize(this.PixelType, Bounds, PixelBounds);
					isb.metadata = this.metadata?.Clone();
					isb.IsMetadataLoaded = this.IsMetadataLoaded;

					if (this.Decoder != null)
					{
						// The temporary block's imageData and isDataLoaded are assigned by the
						// decoder.
						this.Decoder.InitializeSubBlockData(isb, this.decoderParameters, DecoderAdditionalData.KeepEncoded, out isb.isDataLoaded);
					}
					else
					{
						// An empty or null source gives null, so an empty block returns no data.
						isb.imageData = Clone(this.imageData);
					}

					BinaryData clone = isb.imageData;

					// Null the image data so it is not disposed
					isb.imageData = null;

					return clone;
				}
				finally
				{
					// Always disposes, which also unregisters the temporary block from the
					// swap-out service that its constructor registered with.
					isb?.Dispose();
				}
			}
		}

		/// <summary>
		/// Try to unload (<see cref="ISubBlockDecoder.InitializeSubBlockData"/> and <see cref="ISubBlockDecoder.InitializeSubBlockMetadata"/>)
		/// and make available again for lazy loading.
		/// </summary>
		internal void TryUnload()
		{
			BinaryData id = this.imageData;

			if (id == null)
			{
				return;
			}

			// Data in use is never unloaded. Without a decoder the data is the only copy, so it is
			// kept as well.
			if (this.accessCount > 0)
			{
				return;
			}

			if (this.Decoder != null)
			{
				this.TryDisposeImageData();
			}
		}

		internal void SetMetadataLoaded()
		{
			this.IsMetadataLoaded = true;
		}

		internal void ResetDecoder(ISubBlockDecoder currentDecoder)
		{
			// Only the decoder that is being released can clear itself, so a decoder assigned
			// later by Reset is left intact.
			if (ReferenceEquals(this.Decoder, currentDecoder))
			{
				this.Decoder = null;
				this.decoderParameters = null;
			}
		}

		internal void PreSaveMetadata()
		{
			// Keeps the attachment's format and name in the metadata schema before saving.
			// PostLoadMetadata copies them back after loading.
			if (this.attachment != null)
			{
				this.Metadata.AttachmentSchema.DataFormat = this.Attachment.DataFormat;
				this.Metadata.AttachmentSchema.Name = this.Attachment.Name;
			}
		}

		internal void PostLoadMetadata()
		{
			if (this.attachment != null)
			{
				this.Attachment.DataFormat = this.Metadata.AttachmentSchema.DataFormat;
				this.Attachment.Name = this.Metadata.AttachmentSchema.Name;
			}
		}

		internal void Invalidate()
		{
			lock (this.imageDataLock)
			{
				// Dropping the decoder stops any later lazy load from this block.
				this.Decoder = null;
				this.decoderParameters = null;
				this.IsInvalid = true;
			} // lock (imageDataLock)
		}

		/// <summary>
		/// Translates coordinates of bounds to memory area.
		/// </summary>
		/// <param name="bounds"></param>
		/// <returns></returns>
		internal Int32Rect GetMemoryRect(SubsetBounds bounds)
		{
			int startX, sizeX;
			if (bounds != null && bounds.Contains(ImageDimension.X))
			{
				// Relative to this block's own origin. A request starting before the block gives a
				// negative start, and the intersection tests below rely on that.
				startX = bounds.StartX - this.Bounds.StartX;
				sizeX = bounds.SizeX;
			}
			else
			{
				startX = 0;
				sizeX = this.Bounds.SizeX;
			}

			int startY, sizeY;
			if (bounds != null && bounds.Contains(ImageDimension.Y))
			{
				startY = bounds.StartY - this.Bounds.StartY;
				sizeY = bounds.SizeY;
			}
			else
			{
				startY = 0;
				sizeY = this.Bounds.SizeY;
			}

			// Does not intersect:
			if (startX + sizeX < 0)
			{
				return Int32Rect.Empty;
			}
			if (startX > this.Bounds.SizeX)
			{
				return Int32Rect.Empty;
			}
			if (startY + sizeY < 0)
			{
				return Int32Rect.Empty;
			}
			if (startY > this.Bounds.SizeY)
			{
				return Int32Rect.Empty;
			}

			// Converts sizes from image coordinates to stored pixels and rounds to nearest. With
			// Bounds.SizeX 1000 and PixelBounds.SizeX 250, a width of 200 becomes 200 * 0.25 + 0.5
			// = 50.5, which truncates to 50.
			sizeX = (int)(sizeX * (double)this.PixelBounds.SizeX / this.Bounds.SizeX + 0.5);
			sizeY = (int)(sizeY * (double)this.PixelBounds.SizeY / this.Bounds.SizeY + 0.5);

			// A request narrower than one stored pixel of a downscaled block still maps to one
			// pixel, never to zero.
			sizeX = sizeX > 0 ? sizeX : 1;
			sizeY = sizeY > 0 ? sizeY : 1;

			// Starts are truncated, not rounded. A start offset of 403 on a 1000 to 250 block maps
			// to pixel 100.
			startX = (int)(startX * (double)this.PixelBounds.SizeX / this.Bounds.SizeX);
			startY = (int)(startY * (double)this.PixelBounds.SizeY / this.Bounds.SizeY);

			return new Int32Rect(startX, startY, sizeX, sizeY);
		}
		#endregion Friend Methods
		//============================================================
		// PRIVATE METHODS
		//============================================================
		#region Private Methods

		private static ValueTuple<BitmapSource, PixelType> PrepareBitmapCopy(BitmapSource bitmapSource)
		{
			PixelFormat targetPixelFormat = PixelHelper.GetRequiredConversionFormat(bitmapSource.Format);
			PixelType hostPixelType;
			if (bitmapSource.Format != targetPixelFormat)
			{
				var displacement = new FormatConvertedBitmap(bitmapSource, targetPixelFormat, null, 0.0);
				bitmapSource = displacement;
			}

			hostPixelType = PixelHelper.GetPixelTypeFromPixelFormat(targetPixelFormat);
			return ValueTuple.Create(bitmapSource, hostPixelType);
		}

		private static BinaryData Clone(BinaryData id)
		{
			if (id == null || id.Length == 0)
			{
				return null;
			}
			else
			{
				return id.Clone();
			}
		}

		private static bool Is2dBitmap(SubsetBounds bounds)
		{
			int nonMdim = 0;
			// Dimension M is ignored. Any other dimension counts only when its size exceeds 1, so
			// a block is 2D while at most two such dimensions exist.
			foreach (var range in bounds)
			{
				if (range.Dimension != ImageDimension.M)
				{
					if (range.Size > 1)
					{
						nonMdim++;
						if (nonMdim > 2)
						{
							return false;
						}
					}
				}
			}

			return true;
		}
		#endregion Private Methods
		//============================================================
		// STATIC METHODS
		//============================================================
		#region Static Methods

		private static unsafe void ConvertBgr48ToRgb48(void* bitmap, int width, int height, int stride)
		{
			if (width == 0 || height == 0)
			{
				return;
			}

			// Each Bgr48 pixel is 6 bytes. Rows may be padded but never shorter than this.
			if (stride < width * 6)
			{
				throw new ArgumentOutOfRangeException(nameof(stride), "Stride must be at least 6 times the width of the bitmap.");
			}

			for (int y = 0; y < height; y++)
			{
				// Rows are addressed by stride, so any padding between rows is skipped.
				Bgr48Pixel* p = (Bgr48Pixel*)((byte*)bitmap + stride * y);
				for (int x = 0; x < width; x++)
				{
					// Swaps the outer channels in place. The same loop converts both BGR to RGB
					// and RGB to BGR.
					ushort blue = (*p).Red;
					(*p).Red = (*p).Blue;
					(*p).Blue = blue;
					p++;
				}
			}
		}

		/// <summary>
		/// Converts the given subblocks into a bitmap source of them. Restricts the dimensions of bounds
		/// to X and Y if the given bounds only contain these dimensions.
		/// </summary>
		/// <param name="supportsFloat">
		/// If true, a 32-bit float bitmap source is returned, otherwise a 8-bit unsigned char bitmap source is returned.
		/// </param>
		/// <param name="alreadyCreateSource">
		/// If true, the BitmapSource is already created when calling the method (default and useful for background creation).
		/// Otherwise, the method has to be invoked again to create the actual bitmap.
		/// </param>
		private unsafe Func<BitmapSource> GetBitmapSourceOrBuilder(SubsetBounds bounds, DataMapping dataMapping, double zoom, bool supports16Bit, bool supportsFloat, bool alreadyCreateSource)
		{
			if (IsDisposedCheck())
			{
				return () => InvalidBitmap;
			}

			SubsetBounds newBounds;

			// Restrict bounds to X,Y:
			if (bounds != null)
			{
				// Works on a clone so the caller's bounds stay unchanged. The clone is only used
				// for the bitmap size, while the copy below still receives the original bounds.
				newBounds = bounds.Clone();
				if (!newBounds.Contains(ImageDimension.X))
				{
					newBounds.SizeX = this.Bounds.SizeX;
				}
				if (!newBounds.Contains(ImageDimension.Y))
				{
					newBounds.SizeY = this.Bounds.SizeY;
				}
			}
			else
			{
				newBounds = this.Bounds;
			}

			// The bitmap size follows the zoom in image coordinates. For example, zoom 0.5 on a
			// width of 1000 gives 500. Any fractional part is truncated.
			int bitmapWidth = (int)(zoom * newBounds.SizeX);
			int bitmapHeight = (int)(zoom * newBounds.SizeY);

			// Minimum size 1x1 if the bounds are too small after zooming out.
			bitmapWidth = Math.Max(bitmapWidth, 1);
			bitmapHeight = Math.Max(bitmapHeight, 1);

			// Chooses the display format. 16-bit and float sources fall back to 8-bit unless the
			// caller supports them, and any type not listed becomes Bgr24.
			PixelType pixelType = this.PixelType switch
			{
				// Grayscale (1 channel)
				PixelType.Gray8 => PixelType.Gray8,
				PixelType.Gray16 => supports16Bit ? PixelType.Gray16 : PixelType.Gray8,
				PixelType.Gray32Float => supportsFloat ? PixelType.Gray32Float : PixelType.Gray8,

				// Color (3 channels)
				PixelType.Bgr48 => supports16Bit ? PixelType.Bgr48 : PixelType.Bgr24,
				PixelType.Bgra32 => PixelType.Bgra32,

				// Everything else
				_ => PixelType.Bgr24,
			};

			PixelFormat bitmapPixelFormat = PixelHelper.GetPixelFormatFromPixelType(pixelType);
			// Rows are packed with no padding, so the buffer is exactly stride times height.
			int bitmapStride = PixelHelper.GetBytesPerPixel(pixelType) * bitmapWidth;

			Int32Rect rect = new Int32Rect(0, 0, bitmapWidth, bitmapHeight);

			int bitmapSize = bitmapStride * bitmapHeight;
			using (GlobalUnmanagedMemory gumPixels = new GlobalUnmanagedMemory(bitmapSize))
			{
				IntPtr bitmap = gumPixels.GetPtr();
				bool result = this.CopyPixelsToBuffer(bounds, Int32Rect.Empty, bitmap, bitmapSize, bitmapStride, pixelType, rect, Int32Rect.Empty, dataMapping, BoundsOrigin.Absolute);
				// The copy fills the buffer as Bgr48, while the bitmap is created with the format
				// that GetPixelFormatFromPixelType returns. The channels are swapped before the
				// bitmap is built, so red and blue end up in the order that format expects.
				if (pixelType == PixelType.Bgr48)
				{
					ConvertBgr48ToRgb48(bitmap.ToPointer(), bitmapWidth, bitmapHeight, bitmapStride);
				}

				if (!result)
				{
					return () => InvalidBitmap;
				}

				// The unmanaged buffer is freed when the using block ends. The bitmap is therefore
				// created here, or the pixels are first copied into a managed array the builder
				// can keep.
				if (alreadyCreateSource)
				{
					BitmapSource bitmapSource = BitmapSource.Create(bitmapWidth, bitmapHeight, 96, 96, bitmapPixelFormat, null, bitmap, bitmapSize, bitmapStride);
					// Frozen so the bitmap can be handed to other threads, such as the UI thread.
					bitmapSource.Freeze();
					return () => bitmapSource;
				}

				// Copied to a managed array because the builder may run after the unmanaged buffer
				// has been freed.
				var bmpData = new byte[bitmapSize];
				Marshal.Copy(bitmap, bmpData, 0, bitmapSize);

				return () =>
				{
					BitmapSource bitmapSource = BitmapSource.Create(bitmapWidth, bitmapHeight, 96, 96, bitmapPixelFormat, null, bmpData, bitmapStride);
					bitmapSource.Freeze();
					return bitmapSource;
				};
			}
		}

		private Exception CheckPreconditionsForGetAsBitmapSource()
		{
			if (IsDisposedCheck())
			{
				return new ObjectDisposedException(ToString());
			}

			// These are the pixel types that InternalGetAsBitmapSource passes straight through to
			// a bitmap format.
			switch (this.PixelType)
			{
				case PixelType.Gray8:
				case PixelType.Gray16:
				case PixelType.Gray32Float:
				case PixelType.Bgr24:
				case PixelType.Bgr48:
				case PixelType.Bgra32:
					break;
				default:
					return new NotSupportedException($"Pixeltype '{this.PixelType.ToString()}' is not supported.");
			}

			// Only restrict X and Y:
			if (!Is2dBitmap(this.PixelBounds))
			{
				return new NotSupportedException("Multi-dimensional subblocks are not supported.");
			}

			// Check for empty subblocks
			if (this.PixelBounds.SizeX == 0 || this.PixelBounds.SizeY == 0)
			{
				return new NotSupportedException("Empty subblocks are not supported.");
			}

			return null;
		} // private Exception CheckPreconditionsForGetAsBitmapSource ()

		private unsafe Func<BitmapSource> InternalGetAsBitmapSource()
		{
			Exception exception = this.CheckPreconditionsForGetAsBitmapSource();

			if (exception != null)
			{
				throw exception;
			}

			// Pass PixelBounds instead of Bounds to get all pixels of the subblock.
			int bitmapWidth = this.PixelBounds.SizeX;
			int bitmapHeight = this.PixelBounds.SizeY;

			PixelFormat bitmapPixelFormat = PixelHelper.GetPixelFormatFromPixelType(this.PixelType);
			int bitmapStride = PixelHelper.GetBytesPerPixel(this.PixelType) * bitmapWidth;

			var bitmap = new byte[bitmapStride * bitmapHeight];
			this.CopyPixelsToArray(null, Int32Rect.Empty, bitmap, bitmapStride, 0, this.PixelType, new Int32Rect(0, 0, bitmapWidth, bitmapHeight), Int32Rect.Empty, null, BoundsOrigin.Absolute);

			if (this.PixelType == PixelType.Bgr48)
			{
				fixed (byte* p = &(bitmap[0]))
				{
					// The array is pinned for the swap. The bitmap is built from the array later,
					// inside the builder.
					ConvertBgr48ToRgb48(p, bitmapWidth, bitmapHeight, bitmapStride);
				}
			}

			return () =>
				{
					var bitmapSource = BitmapSource.Create(bitmapWidth, bitmapHeight, 96, 96, bitmapPixelFormat, null, bitmap, bitmapStride);
					bitmapSource.Freeze();
					return bitmapSource;
				};
		} // private Func<BitmapSource> InternalGetAsBitmapSource ()

		#endregion Static Methods
		//============================================================
		// INSTANCE METHODS
		//============================================================
		#region Instance Methods

		/// <summary>
		/// Returns the index of the subunit (first dimension) which encapsulates the given subblock index (no modulo).
		/// </summary>
		private int GetSubUnitIndex(SubsetBounds bounds)
		{
			// A null frame means this block's own bounds, which gives index 0.
			if (bounds == null)
			{
				bounds = this.Bounds;
			}

			int cumulative = 0;
			int multi = 1;

			foreach (var dim in this.Bounds.GetContainedDimensions(false))
			{
				var rangeFrame = bounds.GetRange(dim);
				var rangeReference = this.Bounds.GetRange(dim);

				if (rangeReference != null && rangeReference.Size > 1)
				{
					// Builds a mixed-radix index over every contained dimension whose reference
					// size exceeds 1. Earlier dimensions vary fastest. For example, with C of size
					// 3 and Z of size 4, a frame at C offset 1 and Z offset 2 gives 1 + 2 * 3 = 7.
					// Dimensions of size 1 add nothing and do not grow the multiplier.
					int effective = rangeFrame.Start - rangeReference.Start;

					cumulative += effective * multi;
					multi *= rangeReference.Size;
				}
			}
			return cumulative;
		}

		private bool InternalCopyPixelsToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, CancellationToken cancel)
		{
			if (this.IsDisposedCheck() || this.Stride <= 0)
			{
				return false;
			}

			var bounds2 = SubsetBounds.GetEffectiveBounds(this.Bounds, bounds, origin);

			// Here, we take the general bounds into account. If the defined subblock bounds as a whole
			// are out of the image's bounds, we do not necessarily want to CLIP for performance reasons,
			// but rather rely on the narrowed bounds and clipping also happens afterwards, here.
			if (bounds2 == null)
			{
				return false;
			}

			if (!bounds2.IntersectsWith(this.Bounds))
			{
				return false;
			}

			// Fetch full rectangle of image into memory:

			// This is the rectangle within the source memory bitmap of our subblock that matches the source bounds
			Int32Rect sourceSpecifiedRectAsMemoryRect = this.GetMemoryRect(bounds2);

			// This is the actual memory rect, that is the complete area of pixels of our subblock in memory
			Int32Rect thisRect = new Int32Rect(0, 0, this.PixelBounds.SizeX, this.PixelBounds.SizeY);

			// This is the actual stride that our subblock is using in memory
			int thisStride = this.Stride;

			// sourceRect is a sub-area (cut-off) of this memory!
			Int32Rect sourceRect = sourceSpecifiedRectAsMemoryRect.IsEmpty ? thisRect : sourceSpecifiedRectAsMemoryRect;

			// Get the right subunit (subblock):
			int subBlockOffset = GetSubUnitIndex(bounds2);

			// Clipping:
			if (rect.IsEmpty)
			{
				// An empty target rectangle means the target has the size of the effective bounds
				// and starts at (0,0).
				rect = new Int32Rect(0, 0, bounds2.SizeX, bounds2.SizeY);
			}

			if (!sourceClipRect.IsEmpty)
			{
				// The source clip is always confined to the source rectangle, so it can never
				// reach outside the stored pixels.
				sourceClipRect = sourceRect.Intersect(sourceClipRect);
			}
			else
			{
				sourceClipRect = sourceRect;
			}

			int destinationBytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
			// Derives the destination extent from the buffer itself. A stride of 3000 for Gray16
			// gives 1500 pixels per row, and a buffer of 3000000 bytes gives 1000 rows. A caller
			// clip rectangle is then limited to this area.
			Int32Rect destinationRect = new Int32Rect(0, 0, stride / destinationBytesPerPixel, bufferSize / stride);

			if (!clipRect.IsEmpty)
			{
				clipRect = destinationRect.Intersect(clipRect);
			}
			else
			{
				clipRect = destinationRect;
			}

			// take a sub-area as rectangle to copy!

			if (sourceRect.Y > this.PixelBounds.SizeY)
			{
				return false;
			}
			if (sourceRect.Y + sourceRect.Height < 0)
			{
				return false;
			}

			// Counts the bytes from the first requested row to the end of the plane. For example,
			// with 1000 rows of 3000 bytes starting at row 200, this is 800 * 3000 = 2400000. A
			// negative sourceRect.Y would exceed the plane, so the next line caps it at the full
			// plane size.
			long howMuchToCopyInBytes = ((long)(this.PixelBounds.SizeY - sourceRect.Y) * thisStride);
			howMuchToCopyInBytes = Math.Min(howMuchToCopyInBytes, (long)this.PixelBounds.SizeY * thisStride);
			if (howMuchToCopyInBytes <= 0)
			{
				return false;
			}

			// Negative row starts are clamped to 0 because memory cannot be read before the plane.
			int bandOffsetY = Math.Max(0, sourceRect.Y);
			long originalDataOffset = (long)bandOffsetY * thisStride;
			// Skips whole planes to reach the selected subunit. For subunit 2 of a block with 1000
			// rows of 3000 bytes, this adds 2 * 1000 * 3000 = 6000000 bytes.
			long bandOffset = subBlockOffset * (long)PixelBounds.SizeY * thisStride;
			originalDataOffset += bandOffset;

			IntPtr destinationPointer = buffer;

			// make chunks from this always and not what chunk size was passed by parameter
			int rasterMaximumChunkSize = (int)Math.Min(int.MaxValue, howMuchToCopyInBytes);

			// Rounds the chunk cap down to whole rows so every chunk holds complete lines. With a
			// stride of 3000 bytes on a 64-bit process, 500000000 / 3000 * 3000 = 499998000 bytes,
			// which is 166666 rows. The 4096-byte floor applies only when a single row is wider
			// than the cap.
			int optimiumChunkSize = MaximumChunkSize / thisStride * thisStride;
			optimiumChunkSize = Math.Max(4096, optimiumChunkSize);
			rasterMaximumChunkSize = Math.Min(rasterMaximumChunkSize, optimiumChunkSize);

			// Makes sure the data is decoded or allocated before chunking. Without it, a
			// decoder-backed block that is not yet loaded would report failure.
			BinaryData currentImaheData = BeginImageDataAccess();
			if(currentImaheData == null)
			{
				return false;
			}

			bool result = DoMemoryOperation(
				(parameter, data, size) =>
				{
					// Chunks are whole multiples of the stride, so this division is exact and
					// gives the number of rows in this chunk.
					int bandHeight = size / thisStride;

					long offset = (long)bandOffsetY * thisStride;

					Int32Rect chunkRect = new Int32Rect(0, bandOffsetY, this.PixelBounds.SizeX, bandHeight);

					// clip it to zero..boundary. Should not happen, but does
					chunkRect = chunkRect.Intersect(thisRect);

					// Band specific clipping:
					chunkRect = chunkRect.Intersect(sourceClipRect);

					// Correct pointer:
					IntPtr sourcePointer = data - (nint)offset;
					if (chunkRect.Height > 0)
					{
						PixelConverter.CopyPixels(
							sourcePointer, // source pointer to memory
							thisStride,    // source byte stride
							sourceRect,    // source memory area rectangle
							this.PixelType,// source pixel type

							chunkRect,     // corrected band
							destinationPointer, // ptr to destination memory
							stride,        // destination byte stride
							rect,          // original rectangle starting (0,0)
							pixelType,     // destination pixel type
							clipRect,      // clipping rendered destination bitmap

							dataMapping,
							cancel);
					}

					// Moves on to the first row of the next chunk. This relies on chunks being
					// handed to the callback in ascending offset order.
					bandOffsetY += bandHeight;
				},
				null,
				originalDataOffset,
				howMuchToCopyInBytes,
				rasterMaximumChunkSize,
				MemoryAccessFlags.Read);

			return result;
		} // private bool InternalCopyPixelsToBuffer ( ... )

		private bool InternalCopyPixelsFromBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin, CancellationToken cancel)
		{
			if (this.IsDisposedCheck())
			{
				return false;
			}

			var bounds2 = SubsetBounds.GetEffectiveBounds(this.Bounds, bounds, origin);

			if (bounds2 == null)
			{
				return false;
			}

			if (!bounds2.IntersectsWith(this.Bounds))
			{
				return false;
			}

			// Fetch full rectangle of image into memory:

			// This is the rectangle within the source memory bitmap of our subblock that matches the source bounds
			Int32Rect sourceSpecifiedRectAsMemoryRect = this.GetMemoryRect(bounds2);

			// This is the actual memory rect, that is the complete area of pixels of our subblock in memory
			Int32Rect thisRect = new Int32Rect(0, 0, this.PixelBounds.SizeX, this.PixelBounds.SizeY);

			// This is the actual stride that our subblock is using in memory
			int thisStride = this.Stride;

			int subBlockOffset = this.GetSubUnitIndex(bounds2);

			// sourceRect is a sub-area (cut-off) of this memory!
			Int32Rect sourceRect = sourceSpecifiedRectAsMemoryRect.IsEmpty ? thisRect : sourceSpecifiedRectAsMemoryRect;

			// Clipping:
			if (rect.IsEmpty)
			{
				rect = new Int32Rect(0, 0, bounds2.SizeX, bounds2.SizeY);
			}
			if (!sourceClipRect.IsEmpty)
			{
				sourceClipRect = sourceRect.Intersect(sourceClipRect);
			}
			else
			{
				sourceClipRect = sourceRect;
			}

			int sourceBytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
			Int32Rect otherRect = new Int32Rect(0, 0, stride / sourceBytesPerPixel, bufferSize / stride);
			if (!clipRect.IsEmpty)
			{
				clipRect = otherRect.Intersect(clipRect);
			}
			else
			{
				clipRect = otherRect;
			}

			// take a sub-area as rectangle to copy!
			if (sourceRect.Y > this.PixelBounds.SizeY)
			{
				return false;
			}
			if (sourceRect.Y + sourceRect.Height < 0)
			{
				return false;
			}

			long howMuchToCopyInBytes = ((long)(this.PixelBounds.SizeY - sourceRect.Y) * thisStride);
			howMuchToCopyInBytes = Math.Min(howMuchToCopyInBytes, (long)this.PixelBounds.SizeY * thisStride);
			if (howMuchToCopyInBytes <= 0)
			{
				return false;
			}

			int bandOffsetY = Math.Max(0, sourceRect.Y);
			long originalDataOffset = (long)bandOffsetY * thisStride;
			long bandOffset = subBlockOffset * (long)PixelBounds.SizeY * thisStride;
			originalDataOffset += bandOffset;

			IntPtr sourcePointer = buffer;

			// make chunks with optimum size
			int rasterMaximumChunkSize = (int)Math.Min(int.MaxValue, howMuchToCopyInBytes);
			int optimiumChunkSize = MaximumChunkSize / thisStride * thisStride;
			optimiumChunkSize = Math.Max(4096, optimiumChunkSize);
			rasterMaximumChunkSize = Math.Min(rasterMaximumChunkSize, optimiumChunkSize);

			bool result = DoMemoryOperation(
				(parameter, data, size) =>
					{
						int bandHeight = size / thisStride;

						long offset = (long)bandOffsetY * thisStride;

						Int32Rect chunkRect = new Int32Rect(0, bandOffsetY, this.PixelBounds.SizeX, bandHeight);

						chunkRect = chunkRect.Intersect(thisRect);

						chunkRect = chunkRect.Intersect(sourceClipRect);

						IntPtr destinationPointer = data - (nint)offset;

						if (chunkRect.Height > 0)
						{
							PixelConverter.CopyPixels(
														sourcePointer, // ptr to source memory
														stride,        // source byte stride
														rect,          // original rectangle starting (0,0)
														pixelType,     // source pixel type
														clipRect,      // clipping rendered destination bitmap

														destinationPointer, // destination pointer to memory
														thisStride,    // destination byte stride
														sourceRect,    // destination memory area rectangle
														this.PixelType,// destination pixel type
														chunkRect,     // corrected band
														dataMapping: null,
														cancel);
						}

						bandOffsetY += bandHeight;
					},
				null,
				originalDataOffset,
				howMuchToCopyInBytes,
				rasterMaximumChunkSize,
				MemoryAccessFlags.Write);

			return result;
		}

		/// <summary>
		/// The temporary property store was initialized as part of creating the subblock instance.
		/// </summary>
		private void InitializeTransientPropertyBag(IReadOnlyDictionary<string, object> propertyBag)
		{
			if (propertyBag != null && propertyBag.Count > 0)
			{
				var property = new PropertyStore();
				foreach (var notROghEntry in propertyBag)
				{
					property.SetProperty(notROghEntry.Key, notROghEntry.Value);
				}
				this.transientPropertyStore = property;
			}
		}

		private bool IsDisposedCheck()
		{
			if (IsDisposed)
			{
				return true;
			}
			return false;
		}

		private void TryDisposeImageData()
		{
			bool tryDispose;
			BinaryData copy;

			// The data is detached under the lock, and the reference is released outside it.
			// Shallow clones share the same data, so it is only disposed when
			// DecreaseReferenceCount reports the last reference.
			lock (this.imageDataLock)
			{
				copy = this.imageData;
				// Data in use is never released. The check is repeated under the lock because
				// accessCount can change between a caller's test and this point.
				tryDispose = accessCount == 0 && copy != null;

				if (tryDispose)
				{
					imageData = null;
					isDataLoaded = false;
				}
			}

			if (tryDispose && copy.DecreaseReferenceCount())
			{
				copy.SafeDispose();
			}
		} // private void TryDisposeImageData()

		#endregion Instance Methods
		//============================================================
		// PROTECTED METHODS
		//============================================================
		#region Protected Methods

		protected virtual void Dispose (bool disposing)
		{
			// Disposal is silently skipped while Lock or a memory operation holds accessCount
			// above zero. IsDisposed then stays false, so a later Dispose call can still succeed.
			lock (this.imageDataLock)
			{
				if (!this.IsDisposed && this.accessCount == 0)
				{
					if (disposing)
					{
						// Unregisters from the swap-out service that the constructor registered
						// with. Without it, the service would keep calling MakeSpace on a dead
						// block.
						this.swapOutService.Remove(this);

						this.TryDisposeImageData();
						this.attachment = null;
						this.metadata = null;
					}

					// Set even when disposing is false, so a finalizer path also marks the block
					// disposed without touching managed members.
					this.IsDisposed = true;
				}
			}
		} // protected virtual void Dispose(bool disposing)
		#endregion Protected Methods
		//============================================================
		// PUBLIC PROPERTIES
		//============================================================
		#region Public Properties

		/// <summary>
		/// Returns the region of the image this sub block refers to (in equivalent 100 % image coordinates regardless of
		/// the pixel bounds and of the scale this subblock is stored accordingly.
		/// </summary>
		public SubsetBounds Bounds { [return: NotNull] get; private set; } = new SubsetBounds();

		/// <summary>
		/// Returns the actual pixels contained in the subblock. For custom
		/// scaled (zoomed out) subblocks, this may be a portion of the size of the <see cref="Bounds"/>.
		/// </summary>
		public SubsetBounds PixelBounds { [return: NotNull] get; private set; } = new SubsetBounds();

		public ImageSubBlock(IImageSubBlockSwapOutService swapOutService)
		{
			this.swapOutService = swapOutService ?? throw new ArgumentNullException(nameof(swapOutService));

			// Ids come from a shared, thread-safe counter, so every instance in the process gets a
			// distinct number.
			this.UniqueId = Interlocked.Increment(ref sharedUniqueId);
			this.LastWriteAccessTime = this.LastAccessTime = DateTime.UtcNow;

			// Every instance registers with the swap-out service when it is created. Dispose(true)
			// removes it again.
			swapOutService.Add(this);
		}

		public static string UniqueName
		{
			get
			{
				int id = Interlocked.Increment(ref sharedCommunicationId);
				int processId = Process.GetCurrentProcess().Id;
				// Combines the process id and a counter so channel names differ across processes
				// and across calls.
				string uniqueName = string.Format(CultureInfo.InvariantCulture, "ACQ {0}{1}", processId, id);
				return uniqueName;
			}
		} // public static string UniqueName { get; }

		public static BitmapSource InvalidBitmap
		{
			get
			{
				// Created once on first use. It is a 1x1 Bgra32 pixel, frozen so every caller and
				// thread can share it.
				if (invalidBitmap == null)
				{
					byte[] data = new byte[4] { 0, 0, 0, 40, };
					invalidBitmap = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, data, 4);
					invalidBitmap.Freeze();
				}
				return invalidBitmap;
			}
		}

		/// <summary>
		/// Gets the metadata to this subblock.
		/// </summary>
		public ImageSubBlockMetadata Metadata
		{
			get
			{
				if (this.metadata == null)
				{
					// Loading may let the decoder assign metadata. The field is therefore tested
					// again before a default instance is created.
					this.BeginImageMetadataAccess();

					if (this.metadata == null)
					{
						this.metadata = new ImageSubBlockMetadata(this);

						if (this.IsDisposed)
						{
							// A block that is already disposed still returns usable metadata. The
							// tag makes this state visible to readers.
							this.metadata.Tags["Disposed"] = "True";
						}
					}
				}

				return this.metadata;
			}
		}

		public bool IsInvalid { get; private set; }

		public int UniqueId { get; }

		public BinaryData Data => this.DataInternal;


		public BinaryData DataOrNull { [return: MaybeNull] get => this.imageData; }

		public bool IsMemoryAllocated
		{
			get
			{
				lock (this.imageDataLock)
				{
					return imageData != null && imageData.IsAllocated && !IsDisposed;
				}
			}
		}

		public bool IsMetadataLoaded { get; private set; }

		public bool IsDataLoaded => isDataLoaded;

		public bool IsShallowClone { get; private set; }

		public EventWaitHandle EventHandle
		{
			get
			{
				EventWaitHandle waitHandle = null;
				lock (this.imageDataLock)
				{
					if (imageData != null)
					{
						waitHandle = imageData.EventHandle;
					}
				}
				return waitHandle;
			}
		}

		public string CrossProcessChannelName { get; }

		public long TotalMemorySize => this.PixelBounds.GetTotalSize() * PixelHelper.GetBytesPerPixel(this.PixelType);

		/// <summary>
		/// The last time the data was written to.
		/// </summary>
		public DateTime LastWriteAccessTime { get; private set; }

		/// <summary>
		/// The last time the data was read from or written to.
		/// </summary>
		public DateTime LastAccessTime { get; private set; }

		public PixelType PixelType { get; private set; }

		public bool HasPixels => this.Stride > 0;

		public bool HasAttachment => attachment != null && attachment.Length > 0;

		/// <summary>
		/// Gets the number of bytes per actual subblock line.
		/// </summary>
		public int Stride
		{
			get
			{
				// A block with no dimensions has no pixels. Stride 0 then makes the copy methods
				// return false.
				if (this.PixelBounds.Dimensionality == 0)
				{
					return 0;
				}
				return this.PixelBounds.SizeX * PixelHelper.GetBytesPerPixel(this.PixelType);
			}
		}

		/// <summary>
		/// Returns the downscaling factor of the pixels in the subblock in relation to the real coordinates,
		/// so a pixel factor of 0.5 is downscaled to "width/2, height/2", "0.25" to "width/4, height/4" etc. pp.
		/// </summary>
		public double Scale
		{
			get
			{
				// The factor is taken from the longer stored axis. For example, 250 stored pixels
				// against 1000 image pixels gives 0.25.
				if (this.PixelBounds.SizeX > this.PixelBounds.SizeY)
				{
					return (double)this.PixelBounds.SizeX / (double)this.Bounds.SizeX;
				}
				return (double)this.PixelBounds.SizeY / (double)this.Bounds.SizeY;
			}
		}

		/// <summary>
		/// Returns true if this subblock has pixels stored in a pixel resolution that is smaller than the
		/// cropped and real size of the given subblock (in x or y dimension).
		/// </summary>
		public bool IsDownscaled => this.PixelBounds.SizeX < this.Bounds.SizeX || this.PixelBounds.SizeY < this.Bounds.SizeY;

		/// <summary>
		/// Returns true in case the scaling factor differs from 1 (which means that the picture
		/// is scaled up or down, independent from any cropping.
		/// </summary>
		public bool IsScaled
		{
			get
			{
				double xScaling = (double)this.PixelBounds.SizeX / (double)this.Bounds.SizeX;
				// A 1 percent tolerance, so rounding of stored sizes does not count as scaling.
				if (xScaling < 0.99 || xScaling > 1.01)
				{
					return true;
				}

				double yScaling = (double)this.PixelBounds.SizeY / (double)this.Bounds.SizeY;
				if (yScaling < 0.99 || yScaling > 1.01)
				{
					return true;
				}

				return false;
			} // get
		} // public bool IsScaled

		public bool IsDisposed { get; private set; }

		public bool IsDirty { get; private set; }

		public long DataSize
		{
			get
			{
				lock (this.imageDataLock)
				{
					long length = (imageData == null || !imageData.IsAllocated) ? 0 : imageData.Length;
					// With no allocated data, the size the pixels would need is reported instead
					// of 0. MemoryUsage reports 0 in that case.
					if (length == 0)
					{
						length = this.TotalMemorySize;
					}
					return length;
				}
			}
		}

		public int AttachmentSize => attachment != null && attachment.IsAllocated ? (int)attachment.Length : 0;

		public long MemoryUsage
		{
			get
			{
				lock (this.imageDataLock)
				{
					return (imageData == null || !imageData.IsAllocated) ? 0 : imageData.Length;
				}
			}
		}

		public string InformalDescription => this.DebuggerInfo;

		/// <summary>
		/// Gets a reference to the transient property store which exists for the lifetime of the <see cref="ImageSubBlock"/> object.
		/// Note that this property store is not secured in any way by this class. Properties added and removed to/from the property store
		/// may be made available only during separate phases in the workflow in which the image appears.
		/// This means that functionality using this property store cannot safely assume to find contents added or removed by another component of
		/// the system. Use this property store at your own risk.
		/// </summary>
		[Nullable]
		public IReadOnlyPropertyBag TransientPropertyStore => this.transientPropertyStore;

		public ISubBlockDecoder Decoder { get; private set; }

		public MemoryKind ImageMemoryKind { get; set; }

		[Nullable]
		public BinaryData Attachment
		{
			get
			{
				if (attachment == null)
				{
					attachment = new BinaryData();
				}

				return attachment;
			}
			set
			{
				this.attachment = value;
			}
		} // public BinaryData Attachment { get; set; }

		public PyramidType PyramidType { get; set; }

		public int ValidBitsPerPixel
		{
			get
			{
				this.BeginImageMetadataAccess();
				var validBits = this.Metadata.DataSchema.ValidBitsPerPixel;
				// A value of 0 or below falls back to the full bit depth of the pixel type.
				if (validBits <= 0) // 0 means: Not set, but the engine expects the "real" value
				{
					validBits = PixelHelper.GetBitsPerPixel(this.PixelType);
				}
				return validBits;
			}

			set
			{
				this.Metadata.DataSchema.ValidBitsPerPixel = value;
			}
		}

		public string OriginalCompressionMethod { get; internal set; }

		public string ActualCompressionMethod { get; set; }

		public ImageSubBlockAcquisitionStatus AcquisitionStatus { get; internal set; }

		/// <summary>
		/// Since there are different image types and func related histograms
		/// this object may be of different types, the consumer has to take care.
		/// </summary>
		[Nullable]
		public object HistogramCache { get; set; }

		/// <summary>
		/// Property must be accessible from CHCI and therefore public. Supposed to be only
		/// accessed in UI processes.
		/// Defines the minimum size of the metadata in the underlying shared memory.
		/// When saving the CZI subblock metadata it may not be bigger than the minimum
		/// if it should based be based on the original metadata size.
		/// </summary>
		public int MinimumMetadataSize { get; set; }

		long IMakeSpace.PhysicalMemoryUsageBytes
		{
			get
			{
				lock (this.imageDataLock)
				{
					return this.imageData?.PhysicalMemoryUsageBytes ?? 0;
				}
			}
		}

		internal DataMapping DataMapping
		{
			get
			{
				if (IsDisposedCheck())
				{
					return null;
				}

				var mapping = new DataMapping();
				var validBits = PixelHelper.GetComponentBitCount(this.PixelType);
				// The default mapping covers the full value range of the pixel type's component
				// bits.
				mapping.InitializeRange(validBits, PixelType, "");

				return mapping;
			}
		}

		internal long RequiredMemoryCapacity { get; set; }

		#endregion Public Properties
		//============================================================
		// PRIVATE PROPERTIES
		//============================================================
		#region Private Properties

		private BinaryData DataInternal
		{
			get
			{
				lock (this.imageDataLock)
				{
					if (imageData == null)
					{
						// Created empty and unallocated. BeginImageDataAccess allocates it on
						// first use.
						imageData = new BinaryData(this.ImageMemoryKind);
					}

					return this.imageData;
				}
			}
		}

		private string DebuggerInfo
		{
			get
			{
				string str = string.Empty;
				if (imageData == null)
				{
					str = "-";
				}
				else
				{
					if (imageData.UsesMemoryMappedFile)
					{
						str = "M";
					}
					if ((imageData.Memory is GlobalUnmanagedMemory) || (imageData.Memory is GlobalUnmanagedMemorySafeBuffer))
					{
						str = "U";
					}
					if (imageData.Memory is ArrayBasedMemoryUnit)
					{
						str = "A";
					}
					if ((imageData.Memory is FileMappingMemoryUnit) || (imageData.Memory is MemoryMappedFileSection))
					{
						str = "F";
					}
				}
				if (IsInvalid)
				{
					str += "!";
				}

				CultureInfo culture = CultureInfo.CurrentCulture;
				string message = "ImageSubBlock ({0}): {1} - {2} - 1/{4:F1} - {3} bytes, alloc:{5}";

				return string.Format(culture, message, GetHashCode(), this.PixelType, Bounds, this.GetStoredSizeInBytes(), 1.0 / this.Scale, str);
			}
		}
		#endregion Private Properties
		//============================================================
		// PUBLIC METHODS
		//============================================================
		#region Public Methods

		/// <summary>
		/// Creates an exact clone of the given subblock.
		/// </summary>
		/// <param name="imageSubBlock">
		/// The subblock to clone.
		/// </param>
		/// <returns>
		/// A cloned subblock.
		/// </returns>
		public static ImageSubBlock CopyFrom([MaybeNull] ImageSubBlock imageSubBlock)
		{
			if (imageSubBlock == null)
			{
				return null;
			}
			else
			{
				ImageSubBlock clone = new ImageSubBlock();
				clone.InitializeFrom(imageSubBlock, ImageSubBlockInitializeModes.All);
				return clone;
			}
		}

		/// <summary>
		/// True, if both subblocks have same size, otherwise false.
		/// Bot must not be disposed or an exception will be thrown.
		/// </summary>
		public bool HasSameScale(ImageSubBlock other)
		{
			return this.PixelBounds.SizeX == other.PixelBounds.SizeX && this.PixelBounds.SizeY == other.PixelBounds.SizeY;
		}

		public bool BeginAccess(Mutex mutex, TimeSpan timeout)
		{
			if (IsDisposedCheck())
			{
				return false;
			}

			lock (this.imageDataLock)
			{
				if (imageData != null)
				{
					return imageData.BeginAccess(mutex, timeout);
				}
			}
			return false;
		}

		public void EndAccess(Mutex mutex, bool raiseEvent)
		{
			if (IsDisposedCheck())
			{
				return;
			}

			lock (this.imageDataLock)
			{
				if (imageData != null)
				{
					imageData.EndAccess(mutex, raiseEvent);
				}
			}
		}

		public unsafe IPixel ReadPixel(SubsetBounds bounds)
		{
			if (IsDisposedCheck())
			{
				return null;
			}

			// Reduced to a single pixel at the start position. The bounds are cloned so the
			// caller's object is not changed.
			if (bounds.SizeX > 1 || bounds.SizeY > 1)
			{
				bounds = bounds.Clone();

				bounds.SizeX = 1;
				bounds.SizeY = 1;
			}

			// 128 bytes is larger than the widest pixel read below, which is six floats or 24
			// bytes.
			byte[] data = new byte[128];
			IPixel pixel = null;

			bool result = this.CopyPixelsToArray(bounds, Int32Rect.Empty, data, data.Length, 0, this.PixelType, new Int32Rect(0, 0, 1, 1), Int32Rect.Empty, null, BoundsOrigin.Absolute);

			if (!result)
			{
				// A failed copy reads as a zero Gray8 pixel, not null. Pixel types that are not
				// listed return null.
				pixel = new Gray8Pixel(0);
				return pixel;
			}

			fixed (byte* p = data)
			{
				switch (this.PixelType)
				{
					case PixelType.Gray8:
						pixel = new Gray8Pixel(*p);
						break;
					case PixelType.Bgr24:
						pixel = new Bgr24Pixel(*p, p[1], p[2]);
						break;
					case PixelType.Bgra32:
						pixel = new Bgra32Pixel(*p, p[1], p[2], p[3]);
						break;
					case PixelType.Gray16:
						pixel = new Gray16Pixel(*((ushort*)p));
						break;
					case PixelType.Bgr48:
						pixel = new Bgr48Pixel(*((ushort*)p), *((ushort*)(p + 2)), *((ushort*)(p + 4)));
						break;
					case PixelType.Gray32Float:
						pixel = new Gray32FloatPixel(*((float*)p));
						break;
					case PixelType.Bgr96Float:
						pixel = new Bgr96FloatPixel(*((float*)p), *((float*)(p + 4)), *((float*)(p + 8)));
						break;
					case PixelType.Gray64ComplexFloat:
						pixel = new Gray64ComplexFloatPixel(*((float*)p), *((float*)(p + 4)));
						break;
					case PixelType.Bgr192ComplexFloat:
						pixel = new Bgr192ComplexFloatPixel(*((float*)p), *((float*)(p + 4)), *((float*)(p + 8)), *((float*)(p + 12)), *((float*)(p + 16)), *((float*)(p + 20)));
						break;
				}
			}

			return pixel;
		}

		/// <summary>
		/// Returns the bounds of the image.
		/// </summary>
		/// <returns>
		/// Subset bounds with size of image.
		/// </returns>
		public SubsetBounds GetBounds()
		{
			return this.Bounds.Clone();
		}

		/// <summary>
		/// Converts the whole subblock to a bitmap source at a zoom of 1.0.
		/// </summary>
		/// <returns>
		/// A bitmap source of the image.
		/// </returns>
		public BitmapSource GetBitmapSource()
		{
			return GetBitmapSource(bounds: null, this.DataMapping, zoom: 1, supports16Bit: false, supportsFloat: false);
		} // public BitmapSource GetBitmapSource ()

		/// <summary>
		/// This method creates a clean hard copy of the subblock bitmap. It is always a hard copy that is passed.
		/// It also swallow 9 floating point pixels if such are passed.
		/// </summary>
		public BitmapSource GetBitmapSource(SubsetBounds bounds, DataMapping dataMapping, double zoom, bool supports16Bit, bool supportsFloat)
		{
			var bitmapSourceBuilder = GetBitmapSourceOrBuilder(bounds, dataMapping, zoom, supports16Bit, supportsFloat, alreadyCreateSource: true);
			var bitmapSource = bitmapSourceBuilder();

			return bitmapSource;
		} // public BitmapSource GetBitmapSource ( ... )

		/// <summary>
		/// This method creates a function that retrieves a clean hard copy of the subblock bitmap when called. It is always a hard copy that is passed.
		/// It also swallow 9 floating point pixels if such are passed.
		/// </summary>
		public Func<BitmapSource> GetBitmapSourceBuilder(SubsetBounds bounds, DataMapping dataMapping, double zoom, bool supports16Bit, bool supportsFloat)
		{
			return GetBitmapSourceOrBuilder(bounds, dataMapping, zoom, supports16Bit, supportsFloat, alreadyCreateSource: false);
		}

		/// <summary>
		/// Returns true, in case <see cref="GetAsBitmapSourceBuilder"/> or <see cref="GetAsBitmapSource"/> returns a BitmapSource,
		/// and false, if an exception would be thrown. So, this method is exactly in line with the methods getting the
		/// bitmap source of a subblock.
		/// </summary>
		public bool CanGetAsBitmapSource()
		{
			return this.CheckPreconditionsForGetAsBitmapSource() == null;
		}

		public Func<BitmapSource> GetAsBitmapSourceBuilder()
		{
			return this.InternalGetAsBitmapSource();
		}

		public BitmapSource GetAsBitmapSource()
		{
			return this.InternalGetAsBitmapSource()();
		}

		/// <summary>
		/// Locks all depending (shared memory internal) access mutexes for an undefined time.
		/// Always carefully unlock using an exception safe construct like <c>try(){}finally{}</c>.
		/// </summary>
		public void Lock()
		{
			lock (imageDataLock)
			{
				Interlocked.Increment(ref this.accessCount);
			}
		}

		/// <summary>
		/// Resets the latest lock count so the mutex can be released again.
		/// </summary>
		public void Unlock()
		{
			Interlocked.Decrement(ref this.accessCount);
		}

		public void SafeDisposeImageData()
		{
			this.TryDisposeImageData();
		}

		/// <summary>
		/// If uncompressed, calculates the size of the bounds, otherwise returns
		/// size of the data.
		/// </summary>
		/// <returns>
		/// Size in byte.
		/// </returns>
		public long GetSizeInBytes()
		{
			long size = PixelHelper.GetBytesPerPixel(this.PixelType);

			foreach (var dimRange in this.Bounds)
			{
				size *= dimRange.Size;
			}

			return size;
		}

		/// <summary>
		/// Stored size in byte of this subblock. If not present, calculates how much
		/// is needed at least.
		/// </summary>
		/// <returns>
		/// Size in byte.
		/// </returns>
		public long GetStoredSizeInBytes()
		{
			return this.PixelBounds.GetTotalSize() * PixelHelper.GetBytesPerPixel(this.PixelType);
		}

		/// <summary>
		/// Initializes a subblock if not scaled (2D only).
		/// </summary>
		/// <param name="pixelType">
		/// Defines how data is interpreted.
		/// </param>
		/// <param name="sizeX">
		/// Size in X.
		/// </param>
		/// <param name="sizeY">
		/// Size in Y.
		/// </param>
		public void Initialize(PixelType pixelType, int sizeX, int sizeY)
		{
			var bounds = new SubsetBounds(sizeX, sizeY);
			Initialize(pixelType, bounds, bounds);
		}

		/// <summary>
		/// Initializes a subblock if not scaled (2D only).
		/// </summary>
		/// <param name="pixelType">
		/// Defines how data is interpreted.
		/// </param>
		/// <param name="sizeX">
		/// Size in X.
		/// </param>
		/// <param name="sizeY">
		/// Size in Y.
		/// </param>
		public void Initialize(PixelType pixelType, int sizeX, int sizeY, bool restrictSharedMemorySizeToMinimum)
		{
			var bounds = new SubsetBounds(sizeX, sizeY);
			Initialize(pixelType, bounds, bounds, restrictSharedMemorySizeToMinimum);
		}

		/// <summary>
		/// Initializes a subblock if not scaled (n-Dim). This method is different to the other methods regarding conversion,
		/// since it only takes dimension X and Y from the specified bounds. All other dimensions are ignored.
		/// </summary>
		/// <param name="pixelType">
		/// Defines how data is interpreted.
		/// </param>
		/// <param name="bounds">
		/// Bounds representing X and Y only.
		/// </param>
		public void Initialize(PixelType pixelType, SubsetBounds bounds)
		{
			// Pixel bounds are passed as null, so they become a copy of the bounds, which means
			// the block is not scaled.
			this.Bounds = bounds.Clone();
			Initialize(pixelType, bounds, (SubsetBounds)null);
		}

		public void Reinitialize(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds)
		{
			if (this.IsDisposedCheck())
			{
				return;
			}

			// Store clone since otherwise not owned and also a layer might change its bounds
			this.Bounds = bounds == null ? new SubsetBounds() : bounds.Clone();
			this.PixelBounds = pixelBounds == null ? this.Bounds.Clone() : pixelBounds.Clone();
			// Pixel bounds are frozen, so callers cannot resize the stored pixels without
			// reinitializing.
			this.PixelBounds.Freeze();
			this.PixelType = pixelType;

			// Check whether the old image data memory can be reused
			long capacity = (this.imageData == null) ? 0 : this.imageData.Capacity;

			long sizeInBytes = this.GetStoredSizeInBytes();
			// Data that cannot grow is kept as it is. The size it would need is recorded in
			// RequiredMemoryCapacity instead.
			if (this.IsMemoryAllocated && sizeInBytes > capacity && !this.imageData.CanGrow)
			{
				// Not possible to use memory that exists and necessary capacity stored in RequiredMemoryCapacity
				this.RequiredMemoryCapacity = sizeInBytes;
			}
		} // public void Reinitialize (PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds)

		/// <summary>
		/// Initializes a subblock if not scaled (n-Dim)
		/// </summary>
		/// <param name="pixelType">
		/// Defines how data is interpreted.
		/// </param>
		/// <param name="bounds">
		/// Full bounds (all dimensions).
		/// </param>
		public void Initialize(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds) => Initialize(pixelType, bounds, pixelBounds, null, restrictSharedMemorySizeToMinimum: false);

		public void Initialize(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds, bool restrictSharedMemorySizeToMinimum) => Initialize(pixelType, bounds, pixelBounds, null, restrictSharedMemorySizeToMinimum);

		public void Initialize(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds, BinaryData data) => Initialize(pixelType, bounds, pixelBounds, data, restrictSharedMemorySizeToMinimum: false);

		public void Initialize(PixelType pixelType, SubsetBounds bounds, SubsetBounds pixelBounds, BinaryData data, bool restrictSharedMemorySizeToMinimum)
		{
			if (this.IsDisposedCheck())
			{
				return;
			}

			// Store clone since otherwise not owned and also a layer might change its bounds
			this.Bounds = bounds == null ? new SubsetBounds() : bounds.Clone();
			this.PixelBounds = pixelBounds == null ? this.Bounds.Clone() : pixelBounds.Clone();
			this.PixelBounds.Freeze();
			this.PixelType = pixelType;
			this.PyramidType = PyramidType.None;
			// Replaces the data reference without releasing the previous data.
			this.imageData = data;

			// A shared-memory channel is mapped straight away, so another process can attach
			// before any pixels are written.
			if (!string.IsNullOrEmpty(CrossProcessChannelName))
			{
				this.BeginImageDataAccess(restrictSharedMemorySizeToMinimum);
			}
		}

		/// <summary>
		/// Initializes this subblock instance and copies components specified from the given source subblock:
		/// <list type="bullet">
		/// <item>Metadata ("tags", dimensions etc.)</item>
		/// <item>Attachment</item>
		/// <item>Pixels (hard copy)</item>
		/// <item>Pyramid type</item>
		/// </list>
		/// </summary>
		/// <param name="imageSubBlock">
		/// The subblock that provides the content (metadata, attachment, pixels) to copy.
		/// </param>
		/// <param name="modes">
		/// One or more modes that specify how to initialize the subblock (pixels, metadata pr both)
		/// </param>
		public void InitializeFrom(ImageSubBlock imageSubBlock, ImageSubBlockInitializeModes modes)
		{
			this.InitializeFrom(imageSubBlock, modes, false, imageSubBlock.PixelType);
		} // public void InitializeFrom (ImageSubBlock imageSubBlock, ImageSubBlockInitializeModes modes)

		/// <summary>
		/// Initializes this subblock instance and copies components specified from the given other subblock.
		/// In addition, it overwrites the pixel type.
		/// See also <see cref="InitializeFrom(ImageSubBlock, ImageSubBlockInitializeModes)"/> for details.
		/// </summary>
		public void InitializeFrom(ImageSubBlock imageSubBlock, ImageSubBlockInitializeModes modes, PixelType externalPixelType)
		{
			this.InitializeFrom(imageSubBlock, modes, true, externalPixelType);
		} // public void InitializeFrom (ImageSubBlock imageSubBlock, ImageSubBlockInitializeModes modes, PixelType externalPixelType)

		/// <summary>
		/// Hidden final implementation method.
		/// See <see cref="InitializeFrom(ImageSubBlock, ImageSubBlockInitializeModes)"/> for details.
		/// </summary>
		public void InitializeFrom(ImageSubBlock imageSubBlock, ImageSubBlockInitializeModes modes, bool forceExternalPixelType, PixelType externalPixelType)
		{
			if (this.IsDisposedCheck())
			{
				return;
			}

			if (forceExternalPixelType)
			{
				// With a forced pixel type, pixels are not copied, because the byte layouts would
				// differ.
				this.Initialize(externalPixelType, imageSubBlock.Bounds, imageSubBlock.PixelBounds);
			}
			else
			{
				this.Initialize(imageSubBlock.PixelType, imageSubBlock.Bounds, imageSubBlock.PixelBounds);
			}

			this.PyramidType = imageSubBlock.PyramidType;

			if (!forceExternalPixelType && modes.HasFlag(ImageSubBlockInitializeModes.Pixels))
			{
				try
				{
					// Both blocks hold accessCount while copying, so neither one is unloaded or
					// disposed in the middle of the copy.
					imageSubBlock.Lock();
					this.Lock();

					BinaryData source = imageSubBlock.BeginImageDataAccess();
					BinaryData target = this.BeginImageDataAccess();
					source.CopyDataTo(target);

					imageSubBlock.SetReadAccess();
					this.SetWriteAccess();
				}
				finally
				{
					imageSubBlock.Unlock();
					this.Unlock();
				}
			}

			if (modes.HasFlag(ImageSubBlockInitializeModes.Metadata))
			{
				this.metadata = imageSubBlock.Metadata.Clone();
				// The cloned metadata is re-owned so that it refers to this block, not the source.
				this.metadata.SetOwner(this);
			}

			if (modes.HasFlag(ImageSubBlockInitializeModes.Mask))
			{
				var mask = imageSubBlock.GetBitonalMask();
				if (mask != null)
				{
					BinaryData containerData = BlobIntoChunkContainer.PutMaskIntoChunkContainer(mask);
					containerData.DataFormat = "CHUNKCONTAINER";
					Attachment = containerData;
				}
			}
		} // public void InitializeFrom (ImageSubBlock imageSubBlock, ImageSubBlockInitializeModes modes, bool forceExternalPixelType, PixelType externalPixelType)

		/// <summary>
		/// Transforms the image into a bitmap representation with maximum edge of 256 pixels.
		/// </summary>
		/// <returns>
		/// The resized bitmap source (always MaxDim <= 256).
		/// </returns>
		public BitmapSource GetThumbnail()
		{
			if (this.IsDisposedCheck())
			{
				return null;
			}

			// use the original image coords for resizing
			double x = this.Bounds.SizeX;
			double y = this.Bounds.SizeY;
			// The thumbnail is scaled to fit 256 on the longer side. For example, 1024 by 512
			// gives a scale of 0.25, which is 256 by 128.
			double xScale = 256.0 / x;
			double yScale = 256.0 / y;
			double scale = Math.Min(xScale, yScale);
			BitmapSource bitmapSource = this.GetBitmapSource(this.Bounds, dataMapping: null, scale, false, false);
			return bitmapSource;
		} // public BitmapSource GetThumbnail ()

		/// <summary>
		/// Initializes a subblock with a bitmap source.
		/// </summary>
		/// <param name="bitmapSource">
		/// The bitmap source which serves as data provider.
		/// </param>
		public void InitializeFromBitmapSource(BitmapSource bitmapSource)
		{
			if (this.IsDisposedCheck())
			{
				return;
			}

			(bitmapSource, var pixelType) = PrepareBitmapCopy(bitmapSource);

			// There is another consumer who wants to access the file mapping memory
			// (1) we track here the internal memory of subblock
			BinaryData mem = DataInternal;
			// (2) calls reinitialize on the pixels, this would destroy the internal memory because different size required
			this.Initialize(pixelType, bitmapSource.PixelWidth, bitmapSource.PixelHeight);
			// (3) restore internal memory (hard copy)
			this.SetData(mem);

			this.CopyPixelsFromBitmapSource(bitmapSource);
		} // public void InitializeFromBitmapSource (BitmapSource bitmapSource)

		/// <summary>
		/// Gets an accessor which managed the pixel data of the subblock at once.
		/// </summary>
		/// <returns>
		/// The accessor instance specific for subblock.
		/// </returns>
		public ImageAccessor CreateAccessor()
		{
			return new ImageAccessor(this, null);
		}

		public ImageAccessor CreateAccessor(SubsetBounds bounds)
		{
			if (bounds == null)
			{
				bounds = this.Bounds;
			}
			return new ImageAccessor(this, bounds);
		}

		public unsafe void CopyPixelsFromBitmapSource(BitmapSource bitmapSource)
		{
			if (this.IsDisposedCheck())
			{
				return;
			}

			(bitmapSource, var pixelType) = PrepareBitmapCopy(bitmapSource);

			// Rows are packed with bits rounded up to whole bytes, and no padding is assumed.
			long stride = bitmapSource.PixelWidth * ((bitmapSource.Format.BitsPerPixel + 7) / 8);
			long size = stride * bitmapSource.PixelHeight;

			// The unmanaged buffer and CopyPixels take int sizes, so larger bitmaps are rejected
			// before allocation.
			if (size > int.MaxValue)
			{
				throw new ArgumentOutOfRangeException(nameof(bitmapSource), "Bitmap too big. Copying is limited to 32bit size specifications. Use Tiling.");
			}

			int length = (int)stride;
			int dataSize = (int)size;

			//  Copy bitmap using WPF proprietary conversion
			using (GlobalUnmanagedMemory gum = new GlobalUnmanagedMemory(dataSize))
			{
				IntPtr data = gum.GetPtr();
				bitmapSource.CopyPixels(Int32Rect.Empty, data, dataSize, length);

				// The converted bitmap holds RGB order, while the block stores BGR, so red and
				// blue are swapped before copying in.
				if (bitmapSource.Format == PixelFormats.Rgb48 && pixelType == PixelType.Bgr48)
				{
					Bgr48Pixel* pixels = (Bgr48Pixel*)data;
					// The whole buffer is treated as consecutive 6-byte pixels. This holds because
					// rows are packed with no padding.
					int totalPixels = dataSize / 6;
					for (int i = 0; i < totalPixels; ++i)
					{
						ushort red = pixels[i].Red;
						pixels[i].Red = pixels[i].Blue;
						pixels[i].Blue = red;
					}
				}

				this.CopyPixelsFromBuffer(null, Int32Rect.Empty, data, dataSize, length, pixelType, new Int32Rect(0, 0, bitmapSource.PixelWidth, bitmapSource.PixelHeight), Int32Rect.Empty, BoundsOrigin.Absolute);
			}
		}

		public bool CopyPixelsToArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin)
		{
			return this.CopyPixelsToArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, dataMapping, origin, CancellationToken.None);
		}

		public bool CopyPixelsToArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, CancellationToken cancel)
		{
			if (this.IsDisposedCheck())
			{
				return false;
			}

			bool valid = false;
			ArrayHelper.DoPinnedOperation(
				pixels,
				offset,
				(_, buffer, bufferSize) =>
				{
					valid = this.CopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, cancel);
				},
				null);
			return valid;
		}

		[SecurityCritical]
		public bool CopyPixelsToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin)
		{
			return this.CopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, CancellationToken.None);
		}

		[SecurityCritical]
		public bool CopyPixelsToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, CancellationToken cancel)
		{
			return this.InternalCopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, cancel);
		}

		public bool CopyPixelsFromArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin)
		{
			return this.CopyPixelsFromArray(bounds, sourceClipRect, pixels, stride, offset, pixelType, rect, clipRect, origin, CancellationToken.None);
		}

		public bool CopyPixelsFromArray(SubsetBounds bounds, Int32Rect sourceClipRect, Array pixels, int stride, int offset, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin, CancellationToken cancel)
		{
			if (this.IsDisposedCheck())
			{
				return false;
			}

			bool valid = true;
			ArrayHelper.DoPinnedOperation(
				pixels,
				offset,
				(_, buffer, bufferSize) =>
				{
					valid = this.CopyPixelsFromBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, origin, cancel);
				},
				null);
			return valid;
		}

		public bool CopyPixelsFromBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin)
		{
			return this.CopyPixelsFromBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, origin, CancellationToken.None);
		}

		public bool CopyPixelsFromBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin, CancellationToken cancel)
		{
			bool ss2 = this.InternalCopyPixelsFromBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, origin, cancel);
			return ss2;
		}

		public void InvalidateDecodedData(object newDecoderData)
		{
			lock (this.imageDataLock)
			{
				this.BeginImageMetadataAccess();

				// The decoder data is replaced, and the pixels are marked as not loaded, so the
				// next access decodes again with the new data.
				this.decoderAdditionalData = newDecoderData;

				// ok, make it explicit: If this can be represented as raw xml, this is what we do
				IXStorage rawXDocument = newDecoderData as IXStorage;
				this.Metadata.DataSchema.RawDecoderParameters = rawXDocument;

				this.TryDisposeImageData();
				this.isDataLoaded = false;
				this.imageData = null;
			}
		} // public void InvalidateDecodedData (object newDecoderData)

		/// <summary>
		/// This function is used to Dispose the subblock and all its memory.
		/// However, the function might not have any effect if the subblock is currently in use.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize (this);
		} // public void Dispose ()

		public bool DoMemoryOperation(MemoryOperation op, object parameter, long offset, long count, int chunkSize, MemoryAccessFlags access)
		{
			// Holding accessCount above zero makes TryUnload, MakeSpace, TryDisposeImageData and
			// Dispose leave the data alone while the operation runs.
			Interlocked.Increment(ref this.accessCount);
			bool succeeded;
			try
			{
				BinaryData outOfLock = this.BeginImageDataAccess();
				if (outOfLock == null)
				{
					return false;
				}

				// Never lets an operation run past the stored pixels, even if the buffer capacity
				// is larger. For example, shared memory is allocated at no less than 100000000
				// bytes.
				count = Math.Min(count, this.GetStoredSizeInBytes());

				succeeded = outOfLock.DoMemoryOperation(op, parameter, offset, count, chunkSize, access);
			}
			finally
			{
				Interlocked.Decrement(ref this.accessCount);
			}

			// Access times and the dirty flag are only updated when the operation succeeded.
			if (succeeded)
			{
				if ((access & MemoryAccessFlags.Write) != 0)
				{
					this.SetWriteAccess();
				}
				if ((access & MemoryAccessFlags.Read) != 0)
				{
					this.SetReadAccess();
				}
			}

			return succeeded;
		}

		public void Fill(float red, float green, float blue)
		{
			this.DoMemoryOperation(
				(parameter, data, count) =>
					{
						PixelConverter.Fill(data, count, this.PixelType, red, green, blue);
					},
				null,
				0,
				this.GetStoredSizeInBytes(),
				MaximumChunkSize,
				MemoryAccessFlags.Write);
		}
		public void Fill(float value)
		{
			this.DoMemoryOperation(
				(parameter, data, count) =>
				{
					PixelConverter.Fill(data, count, this.PixelType, value);
				},
				null,
				0,
				this.GetStoredSizeInBytes(),
				MaximumChunkSize,
				MemoryAccessFlags.Write);
		}

		public void ReadPixelsFromStream(Stream stream)
		{
			this.ReadPixelsFromStream(stream, this.GetStoredSizeInBytes(), false);
		}

		public void ReadPixelsFromStream(Stream stream, long length)
		{
			this.ReadPixelsFromStream(stream, length, true);
		}

		/// <summary>
		/// Reads the bitmap from an i/o stream into memory.
		/// </summary>
		/// <param name="stream">
		/// Stream containing pixel data.
		/// </param>
		public void ReadPixelsFromStream(Stream stream, long length, bool setLastWriteAccessTime)
		{
			lock (this.imageDataLock)
			{
				BinaryData data = this.Data;
				data.ReadFromStream(stream, length);
			}

			if (setLastWriteAccessTime)
			{
				this.SetWriteAccess();
			}
		}

		/// <summary>
		/// Stores the memory into a stream, defined by its default location and size.
		/// </summary>
		/// <param name="stream">
		/// The output stream.
		/// </param>
		public void WritePixelsToStream(Stream stream)
		{
			// The read runs under the lock, so a concurrent unload cannot drop the data while it
			// is being written out.
			lock (this.imageDataLock)
			{
				BinaryData data = this.BeginImageDataAccess();
				data.WriteToStream(stream);
			}
		}

		/// <summary>
		/// Adds a bin count to the array of bins. This method is intended for histogram computing,
		/// for each channel, the method is called once.
		/// </summary>
		/// <param name="binsArray">
		/// Array of bins to add data to.
		/// It builds one set of counts for each component of the pixel type, e.g. for Bgr48, there is data copied for each of R, G, and B
		/// and each array entry needs count for Max + 1 entries, e.g. counters [r0, r1, ..., r65536] etc.
		/// </param>
		public void AccumulateHistogramBins(float[][] binsArray, CancellationToken cancel)
		{
			this.DoMemoryOperation(
				(parameter, data, count) =>
				{
					SimpleHistogrammer.Accumulate(data, count, this.PixelType, binsArray, cancel);
				},
				null,
				0,
				this.GetStoredSizeInBytes(),
				this.Stride * 1000,
				MemoryAccessFlags.Read);
		}

		public Mutex CreateAccessMutex()
		{
			lock (this.imageDataLock)
			{
				BinaryData data = this.BeginImageDataAccess();
				if (data != null)
				{
					return data.CreateAccessMutex();
				}
			}
			return null;
		}

		public BinaryData BeginImageDataAccess()
		{
			return this.BeginImageDataAccess(false);
		}

		public BinaryData BeginImageDataAccess(bool restrictSharedMemorySizeToMinimum)
		{
			if (IsDisposedCheck())
			{
				return null;
			}

			// The order matters here. Existing allocated data is returned first. Then a
			// shared-memory channel creates its mapping. Then a decoder fills the data. Only after
			// that is private memory allocated as the last resort.
			lock (this.imageDataLock)
			{
				if (imageData != null && imageData.IsAllocated)
				{
					return imageData;
				}

				// The plain stored size. For example, 1000 by 1000 Gray16 pixels is 2000000 bytes.
				long num = this.PixelBounds.GetTotalSize() * PixelHelper.GetBytesPerPixel(this.PixelType);

				if (!string.IsNullOrEmpty(CrossProcessChannelName))
				{
					string fileName = CrossProcessChannelName.ToLowerInvariant();
					string sharedName = fileName + ".zisshm";

					if (!restrictSharedMemorySizeToMinimum)
					{
						// Shared memory is reserved at a minimum of 100000000 bytes unless the
						// caller asks for the minimum. This lets the same mapping hold later,
						// larger images.
						num = Math.Max(100000000L, num);
					}
					imageData = new BinaryData(MemoryKind.SharedMemory, num, MemoryCreationModes.CreateShared | MemoryCreationModes.CleanOnRetrieval, fileName, sharedName);
				}

				if (imageData == null || imageData.Capacity == 0)
				{
					ISubBlockDecoder decoder = this.Decoder;
					// The decoder runs only once per load. isDataLoaded is cleared by
					// TryDisposeImageData and InvalidateDecodedData to allow a new decode.
					if (decoder != null && !this.IsDataLoaded)
					{
						decoder.InitializeSubBlockData(this, this.decoderParameters, decoderAdditionalData, out this.isDataLoaded);
						if (!this.IsDataLoaded)
						{
							// A failed decode returns null instead of allocating blank memory, so
							// callers can tell that data is missing from data that is black.
							return null;
						}

						this.IsMetadataLoaded = true;
						this.PostLoadMetadata();

						// There is the decoder data that is the master, the memory is a cached copy only
						this.IsDirty = false;

						this.SetReadAccess();
					}
				}

				if (imageData == null || !imageData.IsAllocated)
				{
					if (imageData == null)
					{
						imageData = new BinaryData(this.ImageMemoryKind, num, MemoryCreationModes.CreatePrivate | MemoryCreationModes.CleanOnRetrieval, null, null);
					}
					else
					{
						// Existing but unallocated data keeps its memory kind and is allocated in
						// place.
						imageData.Allocate(num); // uses same memory kind, slow
					}
					this.SetReadAccess();
				}

				return imageData;
			}
		} // public BinaryData BeginImageDataAccess ()

		/// <summary>
		/// Stream is at wrong position (last access through image).
		/// Touches the underlying metadata to get loaded if necessary.
		/// </summary>
		public virtual void UpdateMetadata()
		{
			this.IsMetadataLoaded = false;
			BeginImageMetadataAccess();
		}

		public void BeginImageMetadataAccess()
		{
			if (this.IsDisposed)
			{
				return;
			}

			// Checked outside the lock, so repeated metadata access does not contend with pixel
			// access.
			if (this.IsMetadataLoaded)
			{
				return;
			}

			lock (this.imageDataLock)
			{
				// The decoder may call back into Metadata or ValidBitsPerPixel while initializing.
				// This flag stops that from starting a second decode on the same thread. The lock
				// is re-entrant, so this flag is the only guard.
				if (this.isInitializingSubBlockMetadata)
				{
					// Avoid recursive initialization
					return;
				}

				this.isInitializingSubBlockMetadata = true;
				try
				{
					Decoder?.InitializeSubBlockMetadata(this, this.decoderParameters);
				}
				finally
				{
					this.isInitializingSubBlockMetadata = false;
				}
			}

			// Also set when there is no decoder, so blocks without a decoder never try to load
			// metadata again.
			this.IsMetadataLoaded = true;
		} // public void BeginImageMetadataAccess ()

		/// <summary>
		/// Unloads the subblock if possible.
		/// </summary>
		/// <returns>
		/// Returns the size that was unloaded, 0 otherwise.
		/// </returns>
		public long MakeSpace()
		{
			// The parameterless overload uses level 2, which allows swapping dirty data.
			return this.MakeSpace(2);
		}

		/// <summary>
		/// Reduces the memory usage of the object, by default by swapping out the data to disk or
		/// unloading the decoder memory.
		/// This function is thread safe.
		/// The function may have no effect if the object does not support the method invoked or if the object
		/// is currently in use.
		/// </summary>
		/// <returns>
		/// The total size in bytes that was swapped out. Can be 0.
		/// </returns>
		/// <param name="level">
		/// <paramref name="level"/> is the "aggressiveness" of the space to make. If, for example, the object has
		/// the choice to unload data, e.g. kept in memory, it may do this if the level is > 0, or not, when
		/// the level is 0.
		/// </param>
		public long MakeSpace(int level)
		{
			// A cheap check outside the lock lets a busy or pinned block return without
			// contention. Everything is tested again under the lock below.
			var copy = this.imageData;
			if (copy == null || copy.PreventSwapOut)
			{
				return 0;
			}

			if (this.accessCount > 0)
			{
				// no space to make, since its currently in use
				return 0;
			}

			lock (this.imageDataLock)
			{
				// Re-reads under the lock because TryDisposeImageData or InvalidateDecodedData may
				// have replaced the reference after the first read.
				copy = Volatile.Read(ref this.imageData);
				if (copy == null || copy.PreventSwapOut)
				{
					return 0;
				}

				if (this.accessCount > 0)
				{
					// no space to make, since its currently in use
					return 0;
				}

				bool tryUnload = false;
				bool trySwapOut = false;

				// Always prefer unload (unloading + not dirty):
				// If we have a decoder, we can unload the memory (decoder will take care)
				if (this.Decoder != null && !this.IsDirty)
				{
					tryUnload = true;
				}
				else if (level > 0 && this.IsDirty)
				{
					// else swap out memory if desired:
					trySwapOut = true;
				}

				if (!tryUnload && !trySwapOut)
				{
					return 0;
				}

				// Read before releasing, because DataSize falls back to the computed size once the
				// data is gone.
				long total = this.DataSize;

				if (trySwapOut)
				{
					copy.MakeSpace(level);
				}
				else
				{
					this.TryDisposeImageData();
				}

				return total;
			} // lock (imageDataLock)
		} // public long MakeSpace ( int level )

		public ImageSubBlock ShallowClone()
		{
			// The constructor registers the clone with the swap-out service on its own. It is
			// unregistered separately when it is disposed.
			var cloned = new ImageSubBlock();

			// Do not dispose
			cloned.IsShallowClone = true;

			// Clone settings
			cloned.Initialize(this.PixelType, this.Bounds, this.PixelBounds);

			// Share others
			cloned.imageData = this.DataInternal;
			// Pairs with the reference release in TryDisposeImageData. Each clone holds its own
			// count, so disposing one instance does not free pixels the other still uses.
			imageData.IncreaseReferenceCount();
			// The clone shares the lock object, so the original and the clone serialize every data
			// access against each other.
			cloned.imageDataLock = this.imageDataLock;
			cloned.metadata = this.metadata;
			cloned.attachment = this.attachment;
			cloned.PyramidType = this.PyramidType;
			cloned.Decoder = this.Decoder;
			cloned.decoderAdditionalData = this.decoderAdditionalData;
			cloned.decoderParameters = this.decoderParameters;
			cloned.isDataLoaded = this.isDataLoaded;
			cloned.IsMetadataLoaded = this.IsMetadataLoaded;
			cloned.LastAccessTime = this.LastAccessTime;
			cloned.ImageMemoryKind = this.ImageMemoryKind;

			return cloned;
		}

		/// <summary>
		/// Sets image data as is.
		/// This method shouldn't be used by third parties, since initializing data needs
		/// a consistent set of settings and data. Use only inside of ZEN.
		/// </summary>
		/// <param name="data">
		/// The data to set. If null, new memory is created with the correct size.
		/// </param>
		public void SetData(BinaryData data)
		{
			if (data == null)
			{
				// A null argument allocates fresh memory of exactly the stored size.
				data = new BinaryData(this.ImageMemoryKind);
				data.Allocate(this.GetStoredSizeInBytes());
			}

			this.imageData = data;
		}

		/// <summary>
		/// Resets internal state of this subblock to initial
		/// (metadata=null, decoded data=null pixels) and initializes it
		/// with decoder, parameters.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// Dependent on parameters.
		/// </exception>
		/// <exception cref="ObjectDisposedException">
		/// If this subblock is already disposed.
		/// </exception>
		/// <exception cref="TimeoutException">
		/// If disposal did not finish in timeout (blocked).
		/// </exception>
		/// <exception cref="OperationCanceledException">
		/// If token canceled wait for disposal (blocked).
		/// </exception>
		public void Reset(IExtendedSubBlockDecoder decoder, object decoderParameters, int timeoutMilliseconds, CancellationToken token)
		{
			if (decoder == null)
			{
				throw new ArgumentNullException(nameof(decoder));
			}
			if (decoderParameters == null)
			{
				throw new ArgumentNullException(nameof(decoderParameters));
			}

			// Waits while holding the lock. Unlock and the decrement at the end of
			// DoMemoryOperation do not take this lock, so the count can still drop to zero. Lock()
			// does take it, so no new lock can begin during the wait.
			lock (imageDataLock)
			{
				if (this.IsDisposed)
				{
					throw new ObjectDisposedException(this.ToString());
				}

				if (this.accessCount != 0)
				{
					// The wait also ends on cancellation. The throw on the following line then
					// turns that case into OperationCanceledException instead of a timeout.
					if (!SpinWait.SpinUntil(() => this.accessCount == 0 || token.IsCancellationRequested, timeoutMilliseconds))
					{
						throw new TimeoutException($"Timed out waiting for access to the subblock {this}.");
					}
				}
				token.ThrowIfCancellationRequested();

				// The new decoder is set before TryUnload, because TryUnload only releases data
				// when a decoder is present.
				this.Decoder = decoder;
				this.decoderParameters = decoderParameters;

				// TryUnload is a no-op while accessCount is above zero. Here the wait above has
				// already brought it to zero.
				this.TryUnload();
				this.decoderAdditionalData = null;
				this.attachment = null;
				this.metadata = null;
				this.IsMetadataLoaded = false;
				this.IsShallowClone = false;
				this.IsDirty = false;
				this.IsInvalid = false;
				this.ActualCompressionMethod = null;
				this.OriginalCompressionMethod = null;
				this.RequiredMemoryCapacity = 0;

				// Initialize again:
				decoder.InitializeSubBlock(this, decoderParameters);
			}
		}

		public void SetWriteAccess()
		{
			this.IsDirty = true;
			this.LastWriteAccessTime = this.LastAccessTime = DateTime.UtcNow;
		}

		/// <summary>
		/// Don't use this if you don't know what you're doing.
		/// </summary>
		public void SetReadAccess()
		{
			this.LastAccessTime = DateTime.UtcNow;
		}

		/// <summary>
		/// Touches the metadata to get loaded if necessary and calls decoder InitializeSubBlockMetadata.
		/// In particular this means the decoder member is also checked for being alive.
		/// It prevents accessing deleted memory.
		/// </summary>
		/// <remarks>
		/// Only use if you know what you're doing.
		/// </remarks>
		public void DangerousReloadMetadata()
		{
			if (IsDisposed)
			{
				return;
			}

			if (!this.IsMetadataLoaded)
			{
				return;
			}

			if (this.metadata == null)
			{
				return;
			}

			lock (this.imageDataLock)
			{
				if (Decoder != null)
				{
					Decoder.InitializeSubBlockMetadata(this, this.decoderParameters);
				}
			}
		}
		#endregion Public Methods
		//============================================================
		// INTERFACE IMPLEMENTATIONS
		//============================================================
		#region Interface Implementations
		#region Interface IMakeSpace

		long? IMakeSpace.MakeSpace(int level)
		{
			return MakeSpace(level);
		}
		#endregion Interface IMakeSpace
		#region Interface IImage
		[Nullable]
		public BitonalMask GetBitonalMask()
		{
			// Only an attachment of format CHUNKCONTAINER is read as a mask. Everything else gives
			// no mask.
			if (this.HasAttachment && !string.IsNullOrEmpty(this.Attachment.DataFormat) && string.CompareOrdinal(this.Attachment.DataFormat, "CHUNKCONTAINER") == 0)
			{
				var container = new ChunksOnBinaryData(this.Attachment);
				BitonalMask mask = BitonalMaskFactory.CreateFromChunks(container);
				return mask;
			}

			return null;
		}

		/// <summary>
		/// Copies pixels of one bitmap to another.
		/// The target in this case may be split rectangular, so that specified
		/// pixels may overlap several lines in the target bitmap.
		/// Please note that all parameters are absolute. Take care on the given buffer because bounds equal to subblock bounds.
		/// </summary>
		/// <param name="bounds">
		/// Bounds to use to decide what pixels to take.
		/// </param>
		/// <param name="buffer">
		/// The buffer
		/// </param>
		/// <param name="bufferMask">
		/// Optional mask part.
		/// </param>
		/// <param name="pixelType">
		/// The pixel type of the memory defined by <paramref name="buffer"/> (potentially to be converted).
		/// </param>
		/// <param name="rect">
		/// Target rectangle which contains full width of target memory.
		/// </param>
		/// <param name="maskBufferSize">
		/// Size of the bufferMask, in bytes.
		/// </param>
		/// <param name="maskStride">
		/// Stride of the mask (byte aligned, different to normal CZI).
		/// </param>
		/// <returns></returns>
		[SecurityCritical]
		public bool CopyPixelsAndMaskToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, IntPtr bufferMask, int maskBufferSize, int maskStride)
		{
			return this.CopyPixelsAndMaskToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, bufferMask, maskBufferSize, maskStride, CancellationToken.None);
		}

		[SecurityCritical]
		public bool CopyPixelsAndMaskToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, IntPtr bufferMask, int maskBufferSize, int maskStride, CancellationToken cancel)
		{
			return this.InternalCopyPixelsAndMaskToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, bufferMask, maskBufferSize, maskStride, cancel);
		}

		/// <summary>
		/// Copies pixels of one bitmap to another.
		/// The target in this case may be split rectangular, so that specified
		/// pixels may overlap several lines in the target bitmap.
		/// Please note that all parameters are absolute. Take care on the given buffer because bounds equal to subblock bounds.
		/// </summary>
		/// <param name="bounds">
		/// Bounds to use to decide what pixels to take.
		/// </param>
		/// <param name="buffer">
		/// The buffer
		/// </param>
		/// <param name="mask">
		/// Optional bitonal mask, the alpha values indicate validity of the pixel for
		/// 32bit pixel types.
		/// </param>
		/// <param name="pixelType">
		/// The pixel type of the memory defined by <paramref name="buffer"/> (potentially to be converted).
		/// </param>
		/// <param name="rect">
		/// Target rectangle which contains full width of target memory.
		/// </param>
		/// <returns></returns>
		[SecurityCritical]
		public unsafe bool CopyPixelsAndMaskToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, BitonalMask mask, CancellationToken cancel)
		{
			if (mask != null)
			{
				bool result = false;
				// The mask is turned into a byte bitmap and pinned, and the call then goes to the
				// pointer overload.
				mask.ModifyAsBitmapRepresentation((maskData, maskDataStride) =>
				{
					fixed (Byte* p = &(maskData[0]))
					{
						result = this.CopyPixelsAndMaskToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, new IntPtr(p), maskData.Length, maskDataStride, cancel);
					}
				});
				return result;
			}
			else
			{
				return this.CopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, cancel);
			}
		}

		private bool InternalCopyPixelsAndMaskToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, IntPtr bufferMask, int maskBufferSize, int maskStride, CancellationToken cancel)
		{
			bool result = this.InternalCopyPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, cancel);

			// The mask is copied even if the pixel copy failed. The result reflects only the pixel
			// copy.
			if (bufferMask != IntPtr.Zero)
			{
				this.InternalCopyMaskToBuffer(bounds, sourceClipRect, rect, clipRect, origin, bufferMask, maskBufferSize, maskStride);
			}

			return result;
		} // private bool InternalCopyPixelsAndMaskToBuffer ( ... )

		/// <summary>
		/// Copies the bitonal mask of the subblock into the given mask buffer, or marks all pixels as valid
		/// if the subblock has no mask.
		/// </summary>
		private unsafe bool InternalCopyMaskToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, Int32Rect rect, Int32Rect clipRect, BoundsOrigin origin, IntPtr bufferMask, int bufferMaskSize, int maskStride)
		{
			if (this.IsDisposedCheck() || this.Stride <= 0)
			{
				return false;
			}

			var bounds2 = SubsetBounds.GetEffectiveBounds(this.Bounds, bounds, origin);

			if (bounds2 == null)
			{
				return false;
			}

			if (!bounds2.IntersectsWith(this.Bounds))
			{
				return false;
			}

			// This is the rectangle within the source memory bitmap of our subblock that matches the source bounds
			Int32Rect sourceSpecifiedRectAsMemoryRect = this.GetMemoryRect(bounds2);

			// This is the actual memory rect, that is the complete area of pixels of our subblock in memory
			Int32Rect thisRect = new Int32Rect(0, 0, this.PixelBounds.SizeX, this.PixelBounds.SizeY);

			Int32Rect sourceRect = sourceSpecifiedRectAsMemoryRect.IsEmpty ? thisRect : sourceSpecifiedRectAsMemoryRect;

			// Clipping:
			if (rect.IsEmpty)
			{
				rect = new Int32Rect(0, 0, bounds2.SizeX, bounds2.SizeY);
			}

			if (!sourceClipRect.IsEmpty)
			{
				sourceClipRect = sourceRect.Intersect(sourceClipRect);
			}
			else
			{
				sourceClipRect = sourceRect;
			}

			// The mask holds eight pixels per byte
			Int32Rect maskRect = new Int32Rect(0, 0, maskStride * 8, bufferMaskSize / maskStride);

			if (!clipRect.IsEmpty)
			{
				clipRect = maskRect.Intersect(clipRect);
			}
			else
			{
				clipRect = maskRect;
			}

			if (sourceRect.Y > this.PixelBounds.SizeY)
			{
				return false;
			}
			if (sourceRect.Y + sourceRect.Height < 0)
			{
				return false;
			}

			Int32Rect chunkRect = new Int32Rect(0, 0, this.PixelBounds.SizeX, this.PixelBounds.SizeY);
			chunkRect = chunkRect.Intersect(thisRect);
			chunkRect = chunkRect.Intersect(sourceClipRect);

			BitonalMask mask = this.GetBitonalMask();
			if (mask != null)
			{
				mask.GetAsBitmapRepresentation(out byte[] maskData, out int maskDataStride);
				fixed (byte* p = &(maskData[0]))
				{
					PixelConverter.CopyBitonal(new IntPtr(p), maskDataStride, sourceRect, chunkRect, bufferMask, maskStride, rect, clipRect);
				}
				// Keeps the mask array reachable until the native copy has finished.
				GC.KeepAlive(maskData);
			}
			else
			{
				// No mask: all pixels are valid
				PixelConverter.FillBitonal(sourceRect, chunkRect, bufferMask, maskStride, rect, clipRect, true);
			}

			return true;
		} // private bool InternalCopyMaskToBuffer ( ... )

		/// <summary>
		/// Copies valid pixels of one bitmap to another, or set different value.
		/// The target in this case may be split rectangular, so that specified
		/// pixels may overlap several lines in the target bitmap.
		/// Please note that all parameters are absolute. Take care on the given buffer because bounds equal to subblock bounds.
		/// </summary>
		/// <param name="bounds">
		/// Bounds to use to decide what pixels to take.
		/// </param>
		/// <param name="buffer">
		/// The buffer
		/// </param>
		/// <param name="pixelType">
		/// The pixel type of the memory defined by <paramref name="buffer"/> (potentially to be converted).
		/// </param>
		/// <param name="rect">
		/// Target rectangle which contains full width of target memory.
		/// </param>
		/// <returns></returns>
		[SecurityCritical]
		public bool CopyValidPixelsToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, CancellationToken cancel)
		{
			return this.InternalCopyValidPixelsToBuffer(bounds, sourceClipRect, buffer, bufferSize, stride, pixelType, rect, clipRect, dataMapping, origin, cancel);
		}

		private bool InternalCopyValidPixelsToBuffer(SubsetBounds bounds, Int32Rect sourceClipRect, IntPtr buffer, int bufferSize, int stride, PixelType pixelType, Int32Rect rect, Int32Rect clipRect, DataMapping dataMapping, BoundsOrigin origin, CancellationToken cancel)
		{
			if (this.IsDisposedCheck() || this.Stride <= 0)
			{
				return false;
			}

			var bounds2 = SubsetBounds.GetEffectiveBounds(this.Bounds, bounds, origin);

			// Here, we take the general bounds into account. If the defined subblock bounds as a whole
			// are out of the image's bounds, we do not necessarily want to CLIP for performance reasons,
			// but rather rely on the narrowed bounds and clipping also happens afterwards, here.
			if (bounds2 == null)
			{
				return false;
			}

			if (!bounds2.IntersectsWith(this.Bounds))
			{
				return false;
			}

			// Fetch full rectangle of image into memory:

			// This is the rectangle within the source memory bitmap of our subblock that matches the source bounds
			Int32Rect sourceSpecifiedRectAsMemoryRect = this.GetMemoryRect(bounds2);

			// This is the actual memory rect, that is the complete area of pixels of our subblock in memory
			Int32Rect thisRect = new Int32Rect(0, 0, this.PixelBounds.SizeX, this.PixelBounds.SizeY);

			// This is the actual stride that our subblock is using in memory
			int thisStride = this.Stride;

			// sourceRect is a sub-area (cut-off) of this memory!
			Int32Rect sourceRect = sourceSpecifiedRectAsMemoryRect.IsEmpty ? thisRect : sourceSpecifiedRectAsMemoryRect;

			// Get the right subunit (subblock):
			int subBlockOffset = this.GetSubUnitIndex(bounds2);

			// Clipping:
			if (rect.IsEmpty)
			{
				rect = new Int32Rect(0, 0, bounds2.SizeX, bounds2.SizeY);
			}

			if (!sourceClipRect.IsEmpty)
			{
				sourceClipRect = sourceRect.Intersect(sourceClipRect);
			}
			else
			{
				sourceClipRect = sourceRect;
			}

			int destinationBytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);
			Int32Rect destinationRect = new Int32Rect(0, 0, stride / destinationBytesPerPixel, bufferSize / stride);

			if (!clipRect.IsEmpty)
			{
				clipRect = destinationRect.Intersect(clipRect);
			}
			else
			{
				clipRect = destinationRect;
			}

			// take a sub-area as rectangle to copy!

			if (sourceRect.Y > this.PixelBounds.SizeY)
			{
				return false;
			}
			if (sourceRect.Y + sourceRect.Height < 0)
			{
				return false;
			}

			long howMuchToCopyInBytes = ((long)(this.PixelBounds.SizeY - sourceRect.Y) * thisStride);
			howMuchToCopyInBytes = Math.Min(howMuchToCopyInBytes, (long)this.PixelBounds.SizeY * thisStride);
			if (howMuchToCopyInBytes <= 0)
			{
				return false;
			}

			int bandOffsetY = Math.Max(0, sourceRect.Y);
			long originalDataOffset = (long)bandOffsetY * thisStride;
			long bandOffset = subBlockOffset * (long)PixelBounds.SizeY * thisStride;
			originalDataOffset += bandOffset;

			IntPtr destinationPointer = buffer;

			// make chunks from this always and not what chunk size was passed by parameter
			int rasterMaximumChunkSize = (int)Math.Min(int.MaxValue, howMuchToCopyInBytes);

			int optimiumChunkSize = MaximumChunkSize / thisStride * thisStride;
			optimiumChunkSize = Math.Max(4096, optimiumChunkSize);
			rasterMaximumChunkSize = Math.Min(rasterMaximumChunkSize, optimiumChunkSize);

			BinaryData currentImaheData = this.BeginImageDataAccess();
			if (currentImaheData == null)
			{
				return false;
			}

			// The mask is read once, outside the chunk loop, and is shared by every band.
			var bitonalMask = this.GetBitonalMask();

			bool result = this.DoMemoryOperation(
				(parameter, data, size) =>
				{
					int bandHeight = size / thisStride;

					long offset = (long)bandOffsetY * thisStride;

					Int32Rect chunkRect = new Int32Rect(0, bandOffsetY, this.PixelBounds.SizeX, bandHeight);

					// clip it to zero..boundary. Should not happen, but does
					chunkRect = chunkRect.Intersect(thisRect);

					// Band specific clipping:
					chunkRect = chunkRect.Intersect(sourceClipRect);

					// Correct pointer:
					IntPtr sourcePointer = data - (nint)offset;
					if (chunkRect.Height > 0)
					{
						PixelConverter.CopyValidPixels(
							sourcePointer,  // source pointer to memory
							thisStride,     // source byte stride
							sourceRect,     // source memory area rectangle
							this.PixelType, // source pixel type

							chunkRect,      // corrected band
							destinationPointer, // ptr to destination memory
							stride,         // destination byte stride
							rect,           // original rectangle starting (0,0)
							pixelType,      // destination pixel type
							clipRect,       // clipping rendered destination bitmap

							dataMapping,
							bitonalMask,
							cancel);
					}

					bandOffsetY += bandHeight;
				},
				null,
				originalDataOffset,
				howMuchToCopyInBytes,
				rasterMaximumChunkSize,
				MemoryAccessFlags.Read);

			return result;
		}
		#endregion Interface IImage
		#endregion Interface Implementations
	} // end class ImageSubBlock
}
