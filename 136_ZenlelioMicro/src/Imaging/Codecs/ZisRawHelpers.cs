/*
 * Collects helpers used by the segment classes. They convert zero-terminated fixed-width UTF-8
 * fields, fill buffers from a stream, encode a WPF bitmap as JPEG into BinaryData, find numbered
 * companion files next to a main storage item, and name compression values. The two live counters
 * for bytes read and written are opened once, when the class is initialized.
 */
using Dispatcher = System.Windows.Threading.Dispatcher;
using Freezable = System.Windows.Freezable;
using System;
using Zenlelio.Micro.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Utilities;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.Imaging.Codecs
{
	internal static class ZisRawHelpers
	{
		private static LiveInfoItem bytesReadCounter = LiveInfoItems.Open(LiveInfoCategories.Imaging, LiveInfoCategories.ImagingCounters.CziBytesRead);
		private static LiveInfoItem bytesWrittenCounter = LiveInfoItems.Open(LiveInfoCategories.Imaging, LiveInfoCategories.ImagingCounters.CziBytesWritten);

		public static LiveInfoItem BytesReadCounter => bytesReadCounter;

		public static LiveInfoItem BytesWrittenCounter => bytesWrittenCounter;

		public static string StringFromUTF8Bytes(byte[] bytes)
		{
			unsafe
			{
				fixed (byte* pbytes = bytes)
				{
					// Pinning lets the array be scanned through the pointer overload; an empty
					// array gives an empty string.
					return StringFromUTF8Bytes((IntPtr)pbytes, bytes.Length);
				}
			}
		}

		public static unsafe string StringFromUTF8Bytes(IntPtr bytes, int bufferSize)
		{
			byte* pBytes = (byte*)bytes;
			int size = 0;

			// Decoding stops at the first zero byte, so the bytes 41 42 00 43 yield "AB".
			for (int i = 0; i < bufferSize; i++)
			{
				if (pBytes[i] == 0)
					break;
				size++;
			}

			byte[] buffer = new byte[size];

			for (int i = 0; i < size; i++)
			{
				buffer[i] = pBytes[i];
			}
			return System.Text.Encoding.UTF8.GetString(buffer);
		}

		// converts a managed string into a UTF-8 byte array conforming with the rules of the zis file spec
		public static unsafe void StringToUTF8Bytes(string s, IntPtr bytes, int bufferSize)
		{
			if (s == null)
				s = string.Empty;
			byte[] buffer = System.Text.Encoding.UTF8.GetBytes(s);
			byte* pBytes = (byte*)bytes;
			// The last byte is zeroed first and copying stops one short of it, so the result is
			// always terminated; with bufferSize 4, "hello" becomes h, e, l, 0. Bytes between a
			// shorter string's end and the terminator are left as they were.
			pBytes[bufferSize - 1] = 0;
			for (int i = 0; i < buffer.Length; i++)
			{
				if (i == bufferSize - 1)
					break;
				pBytes[i] = buffer[i];
			}
		}

		/// <summary>
		/// Reads into a buffer of exactly length bytes until it is full; if the stream ends first, the tail stays zeros.
		/// </summary>
		public static MemoryStream CreateMemoryStream(Stream stream, int length)
		{
			byte[] buffer = new byte[length];
			ReadFully(stream, buffer, length);
			var memStream = new MemoryStream(buffer);
			return memStream;
		}

		/// <summary>
		/// Reads until count bytes are in the buffer or the stream ends; returns the number of bytes read.
		/// </summary>
		public static int ReadFully(Stream stream, byte[] buffer, int count)
		{
			int offset = 0;
			while (offset < count)
			{
				// Stream.Read may return fewer bytes than asked, hence the loop; a zero return
				// means the stream has ended.
				int read = stream.Read(buffer, offset, count - offset);
				if (read == 0)
					break;
				offset += read;
			}
			return offset;
		}


		public static BinaryData CreateJpegCompressedBitmapData(BitmapSource bitmap, string attachmentName, int qualityLevel)
		{
			var bitmapLocal = bitmap;
			var qualityLevelLocal = qualityLevel;
			var dataLocal = new BinaryData();
			var attachmentNameLocal = attachmentName;

			try
			{
				// A bitmap with a dispatcher is converted and frozen on that dispatcher's thread,
				// directly if the caller is already on it. A frozen bitmap has no dispatcher and
				// is converted on the background scheduler. Freezing lets the encoder use the
				// bitmap from the background thread.
				if (bitmapLocal.Dispatcher != null)
				{
					if (bitmapLocal.CheckAccess())
						bitmapLocal = ConvertToFrozenBgr24(bitmapLocal);
					else
						bitmapLocal = bitmapLocal.Dispatcher.Invoke(() => ConvertToFrozenBgr24(bitmapLocal));
				}
				else
				{
					BackgroundDispatcherTaskScheduler.Default.Start(() => bitmapLocal = ConvertToFrozenBgr24(bitmapLocal)).Wait();
				}

				// Encoding runs on the background scheduler, and Wait blocks the caller until the
				// JPEG bytes are in dataLocal.
				BackgroundDispatcherTaskScheduler.Default.Start
					(
						() =>
						{
							var encoder = new JpegBitmapEncoder
							{
								QualityLevel = qualityLevelLocal
							};

							var frame = BitmapFrame.Create(bitmapLocal);
							encoder.Frames.Add(frame);

							using (var ms = new MemoryStream())
							{
								encoder.Save(ms);
								ms.Flush();
								ms.Seek(0, SeekOrigin.Begin);
								dataLocal.SetData(ms);
							}
							dataLocal.DataFormat = "JPG";
							dataLocal.Name = attachmentNameLocal;
						}
					).Wait();

				return dataLocal;
			}
			catch (Exception e)
			{
				// Any failure, including one wrapped by Wait, is logged when a log service is
				// available and becomes a null result.
				var loggingService = ApplicationServiceProvider.Instance?.TryGetService<ILocalEventLogService>();
				loggingService?.Add(LocalEventType.Error, e);
				return null;
			}
		}

		internal static List<Tuple<int, IStorageItem>> GetStorageParts(IStorageItem mainStorageItem)
		{
			var extension = mainStorageItem.Extension;
			var mainName = Regex.Escape(mainStorageItem.GetNameWithoutExtension());
			var parts = new List<Tuple<int, IStorageItem>>();
			// For a main item named image with extension .dat, only names like image(3).dat match,
			// giving the pair (3, item); the main item has no number and is skipped. The name is
			// regex-escaped, but only the first character of the extension is escaped.
			var fileRegex = new Regex($"^{mainName}\\((\\d+)\\)\\{extension}$");
			var properParts = from si in
				mainStorageItem.Container.GetItems()
				where fileRegex.IsMatch(si.Name)
				select Tuple.Create(int.Parse(fileRegex.Match(si.Name).Groups[1].ToString()), si);

			// The lazy query runs here. Results keep the container's order rather than being
			// sorted by number, and a digit run too large for int makes int.Parse throw.
			parts.AddRange(properParts);

			return parts;
		}

		internal static string CompressionMethodFromRawCompression(ZisRawCompression zisRawCompression)
		{

			switch (zisRawCompression)
			{
				case ZisRawCompression.Uncompressed:
					return "Uncompressed";
				case ZisRawCompression.JpgFile:
					return "Jpg";
				case ZisRawCompression.JpegXrFile:
					return "JpgXr";
				case ZisRawCompression.Zstd0:
					return "Zstd0";
				case ZisRawCompression.Zstd1:
					return "Zstd1";
				default:
					// Any other compression value has no name here and yields null.
					return null;
			}
		}

		/// <summary>
		/// Converts and freezes the specified bitmap to a 'Bgr24' <see cref="BitmapSource"/>.
		/// </summary>
		/// <param name="source">The bitmap.</param>
		/// <returns>The converted and frozen bitmap.</returns>
		private static BitmapSource ConvertToFrozenBgr24(BitmapSource source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			BitmapSource converted = source;

			// A bitmap already in Bgr24 is returned as is, and it is frozen only if it can be and
			// is not frozen yet.
			if (source.Format != System.Windows.Media.PixelFormats.Bgr24)
			{
				var formatConvertedBitmap = new FormatConvertedBitmap(source, System.Windows.Media.PixelFormats.Bgr24, destinationPalette: null, 0.0);
				converted = formatConvertedBitmap;
			}

			Freezable? freezable = converted as Freezable;

			if (freezable is not null && freezable.CanFreeze && !freezable.IsFrozen)
			{
				freezable.Freeze();
			}

			return converted;
		}
	}
}
