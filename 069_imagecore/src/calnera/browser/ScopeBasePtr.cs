/*
 * Wraps a native scope handle in a value type and exposes the scope's name, sizes, timing, pixel
 * geometry, per-channel settings and pixel data through NativeMethods. Most members pass m_ptr to
 * a Scope_* function, hand the return code to NativeMethods.Check, and convert the out values:
 * UTF-8 byte spans become strings, native rects become Rectangle, and tick counts become TimeSpan
 * or DateTime. Pixel access is layered. Public overloads that take managed arrays check the
 * element type and length, pin the array and offset it by index, then reach Scope_Read,
 * Scope_ReadRgb or Scope_Write through an IntPtr. The struct holds nothing but the handle, so
 * copies refer to the same native scope and equality compares handles only.
 */
using calnera.ImageAbstraction;
using imagecore;
using imagecore.interop;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace calnera.browser
{
	public struct ScopeBasePtr : IEquatable<ScopeBasePtr>
	{
		/// <summary>
		/// Native scope handle. IntPtr.Zero is the null scope, which is what the default value and
		/// Zero hold.
		/// </summary>
		private IntPtr m_ptr;

		/// <summary>
		/// Never assigned, so its handle is IntPtr.Zero and IsNull is true for it.
		/// </summary>
		public static readonly ScopeBasePtr Zero;

		public IntPtr Handle
		{
			get
			{
				return m_ptr;
			}
		}

		/// <summary>
		/// Scope_GetId returns a pointer and a byte count, and that many bytes are decoded as UTF-8
		/// into a new managed string. Name, GetChannelName, GetPlaneName and GetFrameName follow
		/// the same pattern.
		/// </summary>
		public unsafe string Id
		{
			get
			{
				byte* ptr;
				int length;
				NativeMethods.Check(NativeMethods.Scope_GetId(m_ptr, out ptr, out length));
				return System.Text.Encoding.UTF8.GetString(ptr, length);
			}
		}

		public long NumericId
		{
			get
			{
				long num;
				NativeMethods.Check(NativeMethods.Scope_GetNumericId(m_ptr, out num));
				return num;
			}
		}

		public bool IsNull
		{
			get
			{
				return m_ptr == IntPtr.Zero;
			}
		}

		public bool NotNull
		{
			get
			{
				return m_ptr != IntPtr.Zero;
			}
		}

		public unsafe string Name
		{
			get
			{
				byte* ptr;
				int length;
				NativeMethods.Check(NativeMethods.Scope_GetName(m_ptr, out ptr, out length));
				return System.Text.Encoding.UTF8.GetString(ptr, length);
			}
			set
			{
				NativeMethods.Check(NativeMethods.Scope_SetName(m_ptr, value));
			}
		}

		/// <summary>
		/// PixelX, PixelY and PixelZ each make a separate native GetPixelSize call, so reading all
		/// three costs three calls where one GetPixelSize call would do.
		/// </summary>
		public double PixelX
		{
			get
			{
				return GetPixelSize().X;
			}
		}

		public double PixelY
		{
			get
			{
				return GetPixelSize().Y;
			}
		}

		public double PixelZ
		{
			get
			{
				return GetPixelSize().Z;
			}
		}

		/// <summary>
		/// Makes the same native call as HasEquidistantFrames but discards the flag and returns the
		/// reported interval whether or not the frames are equidistant. The value is read as
		/// TimeSpan ticks of 100 ns.
		/// </summary>
		public TimeSpan FrameInterval
		{
			get
			{
				long num;
				int flag;
				NativeMethods.Check(NativeMethods.Scope_GetEquidistantTime(m_ptr, out flag, out num));
				return TimeSpan.FromTicks(num);
			}
		}

		public bool HasEquidistantFrames
		{
			get
			{
				int flag;
				long num;
				NativeMethods.Check(NativeMethods.Scope_GetEquidistantTime(m_ptr, out flag, out num));
				return flag != 0;
			}
		}

		/// <summary>
		/// The native int is cast with no range check. ReadChannelData and WriteChannelData switch
		/// on this value and return false for anything other than UInt8, UInt16, UInt32 and Float.
		/// </summary>
		public PixelType PixelType
		{
			get
			{
				int num;
				NativeMethods.Check(NativeMethods.Scope_GetPixelType(m_ptr, out num));
				return (PixelType)num;
			}
		}

		/// <summary>
		/// The native flag reads as true for any nonzero value; the setter writes exactly 1 or 0.
		/// </summary>
		public bool IsInverted
		{
			get
			{
				int num;
				NativeMethods.Check(NativeMethods.Scope_IsInverted(m_ptr, out num));
				return num != 0;
			}
			set
			{
				NativeMethods.Check(NativeMethods.Scope_SetInverted(m_ptr, (!value ? 0 : 1)));
			}
		}

		/// <summary>
		/// The returned handle is wrapped as it is, without checking it for zero.
		/// </summary>
		public ImageStackPtr ImageStack
		{
			get
			{
				IntPtr ptr;
				NativeMethods.Check(NativeMethods.Scope_GetImageStack(m_ptr, out ptr));
				return new ImageStackPtr(ptr);
			}
		}

		/// <summary>
		/// fields selects which parts of the settings the native side fills; the default, All, asks
		/// for every part.
		/// </summary>
		public ChannelSettings GetChannelSettings(int channel, ChannelSettingFields fields = ChannelSettingFields.All)
		{
			NativeMethods.aic_channel_settings_t nativeSettings;
			NativeMethods.Check(NativeMethods.Scope_GetChannelSettings(m_ptr, channel, fields, out nativeSettings));
			return nativeSettings.ToChannelSettings();
		}

		/// <summary>
		/// The handle is copied into the local hScope because a lambda inside a struct cannot
		/// capture this. UseChannelSettings receives the managed settings and the callback, and its
		/// return code is what gets checked.
		/// </summary>
		public void SetChannelSettings(int channel, ChannelSettings settings, ChannelSettingFields changes = ChannelSettingFields.All)
		{
			IntPtr hScope = m_ptr;
			NativeMethods.Check(NativeMethods.UseChannelSettings(settings, changes, (NativeMethods.aic_channel_settings_t native) => NativeMethods.Scope_SetChannelSettings(hScope, channel, changes, ref native)));
		}

		/// <summary>
		/// This scope is the target, but the native call takes the source scope and channel first.
		/// </summary>
		public void CopyChannelSettings(int targetChannel, ScopeBasePtr sourceScope, int sourceChannel)
		{
			NativeMethods.Check(NativeMethods.Scope_CopyChannelSettings(sourceScope.m_ptr, sourceChannel, m_ptr, targetChannel));
		}

		/// <summary>
		/// The C# parameters are in frame, plane order, while the native call takes plane before
		/// frame.
		/// </summary>
		public Rectangle GetPlaneRectangle(int frame, int plane)
		{
			NativeMethods.aic_rect_t native;
			NativeMethods.Check(NativeMethods.Scope_GetBounds_ZT(m_ptr, plane, frame, out native));
			return (Rectangle)native;
		}

		/// <summary>
		/// Bounds for a single frame; BoundingRectangle takes no frame argument and asks for the
		/// scope's overall bounds.
		/// </summary>
		public Rectangle getBoundingRectangle(int frame)
		{
			NativeMethods.aic_rect_t native;
			NativeMethods.Check(NativeMethods.Scope_GetBounds_T(m_ptr, frame, out native));
			return (Rectangle)native;
		}

		public Rectangle BoundingRectangle
		{
			get
			{
				NativeMethods.aic_rect_t native;
				NativeMethods.Check(NativeMethods.Scope_GetBounds(m_ptr, out native));
				return (Rectangle)native;
			}
		}

		public void SetPlaneOffset(int offsetX, int offsetY)
		{
			NativeMethods.Check(NativeMethods.Scope_SetPlaneOffset(m_ptr, offsetX, offsetY));
		}

		/// <summary>
		/// Plane count for a given frame, whereas PlaneCount makes the frame-less native call.
		/// </summary>
		public int GetPlaneCount(int frame)
		{
			int result;
			NativeMethods.Check(NativeMethods.Scope_GetSizeZ_T(m_ptr, frame, out result));
			return result;
		}

		public int PlaneCount
		{
			get
			{
				int result;
				NativeMethods.Check(NativeMethods.Scope_GetSizeZ(m_ptr, out result));
				return result;
			}
		}

		public int FrameCount
		{
			get
			{
				int result;
				NativeMethods.Check(NativeMethods.Scope_GetSizeT(m_ptr, out result));
				return result;
			}
		}

		public int ChannelCount
		{
			get
			{
				int result;
				NativeMethods.Check(NativeMethods.Scope_GetSizeC(m_ptr, out result));
				return result;
			}
		}

		public unsafe string GetChannelName(int index)
		{
			byte* ptr;
			int length;
			NativeMethods.Check(NativeMethods.Scope_GetChannelName(m_ptr, index, out ptr, out length));
			return System.Text.Encoding.UTF8.GetString(ptr, length);
		}

		public void SetChannelName(int channel, string name)
		{
			NativeMethods.Check(NativeMethods.Scope_SetChannelName(m_ptr, channel, name));
		}

		/// <summary>
		/// Only the Range fields are requested, so only rangeMin and rangeMax of the native struct
		/// are used.
		/// </summary>
		public imagecore.interop.IntensityRange GetIntensityRange(int channel)
		{
			NativeMethods.aic_channel_settings_t nativeSettings;
			NativeMethods.Check(NativeMethods.Scope_GetChannelSettings(m_ptr, channel, ChannelSettingFields.Range, out nativeSettings));
			return new imagecore.interop.IntensityRange
			{
				RangeMin = nativeSettings.rangeMin,
				RangeMax = nativeSettings.rangeMax
			};
		}

		/// <summary>
		/// Every other field of the struct is left at its default, and the Range mask tells the
		/// native side to apply only rangeMin and rangeMax.
		/// </summary>
		public void SetIntensityRange(int channel, double rangeMin, double rangeMax)
		{
			NativeMethods.aic_channel_settings_t nativeSettings = new NativeMethods.aic_channel_settings_t
			{
				rangeMin = rangeMin,
				rangeMax = rangeMax
			};
			NativeMethods.Scope_SetChannelSettings(m_ptr, channel, ChannelSettingFields.Range, ref nativeSettings);
		}

		/// <summary>
		/// As with GetPlaneRectangle, frame comes first here but the native call receives plane,
		/// then frame.
		/// </summary>
		public unsafe string GetPlaneName(int frame, int plane)
		{
			byte* ptr;
			int length;
			NativeMethods.Check(NativeMethods.Scope_GetPlaneName(m_ptr, plane, frame, out ptr, out length));
			return System.Text.Encoding.UTF8.GetString(ptr, length);
		}

		public void SetPlaneName(int frame, int plane, string name)
		{
			NativeMethods.Check(NativeMethods.Scope_SetPlanelName(m_ptr, plane, frame, name));
		}

		public unsafe string GetFrameName(int frame)
		{
			byte* ptr;
			int length;
			NativeMethods.Check(NativeMethods.Scope_GetFrameName(m_ptr, frame, out ptr, out length));
			return System.Text.Encoding.UTF8.GetString(ptr, length);
		}

		public void SetFrameName(int frame, string name)
		{
			NativeMethods.Check(NativeMethods.Scope_SetFrameName(m_ptr, frame, name));
		}

		/// <summary>
		/// Native ticks are converted by NativeMethods.DateTimeFromTicks, not by DateTime's own
		/// tick constructor. SetFrameTime and SetEquidistantFrameTime use the matching
		/// DateTimeToTicks.
		/// </summary>
		public DateTime GetFrameTime(int frame)
		{
			long num;
			NativeMethods.Check(NativeMethods.Scope_GetFrameTime(m_ptr, frame, out num));
			return NativeMethods.DateTimeFromTicks(num);
		}

		/// <summary>
		/// A relative time is taken as plain TimeSpan ticks, with no DateTime conversion.
		/// </summary>
		public TimeSpan GetRelativeFrameTime(int frame)
		{
			long num;
			NativeMethods.Check(NativeMethods.Scope_GetRelativeTime(m_ptr, frame, out num));
			return TimeSpan.FromTicks(num);
		}

		public bool HasIndividualFrameTime(int frame)
		{
			int num;
			NativeMethods.Check(NativeMethods.Scope_HasIndividualFrameTime(m_ptr, frame, out num));
			return num != 0;
		}

		public void SetFrameTime(int frame, DateTime dateTime)
		{
			long ticks = NativeMethods.DateTimeToTicks(dateTime);
			NativeMethods.Check(NativeMethods.Scope_SetFrameTime(m_ptr, frame, ticks));
		}

		/// <summary>
		/// The start time goes through DateTimeToTicks, while the interval passes as raw TimeSpan
		/// ticks, which is the unit FrameInterval reads back.
		/// </summary>
		public void SetEquidistantFrameTime(DateTime firstFrame, TimeSpan interval)
		{
			long ticks = NativeMethods.DateTimeToTicks(firstFrame);
			NativeMethods.Check(NativeMethods.Scope_SetEquidistantTime(m_ptr, ticks, interval.Ticks));
		}

		public PixelSize GetPixelSize()
		{
			PixelSize result;
			NativeMethods.Check(NativeMethods.Scope_GetPixelSize(m_ptr, out result));
			return result;
		}

		public void SetPixelSize(PixelSize value)
		{
			NativeMethods.Check(NativeMethods.Scope_SetPixelSize(m_ptr, value.X, value.Y, value.Z));
		}

		public void SetPixelSize(double x, double y, double z)
		{
			NativeMethods.Check(NativeMethods.Scope_SetPixelSize(m_ptr, x, y, z));
		}

		/// <summary>
		/// Unlike the name and bounds calls, the remove and insert calls pass frame before plane to
		/// the native side.
		/// </summary>
		public void RemovePlanes(int frame, int plane, int count)
		{
			NativeMethods.Check(NativeMethods.Scope_RemovePlanes(m_ptr, frame, plane, count));
		}

		public void InsertPlanes(int frame, int insertPos, int count, Rectangle planeRect)
		{
			NativeMethods.aic_rect_t rectPlaneNew = (NativeMethods.aic_rect_t)planeRect;
			NativeMethods.Check(NativeMethods.Scope_InsertPlanes(m_ptr, frame, insertPos, count, ref rectPlaneNew));
		}

		public void InsertFrames(int insertPos, int count)
		{
			NativeMethods.Check(NativeMethods.Scope_InsertFrames(m_ptr, insertPos, count));
		}

		public void RemoveFrames(int frame, int count)
		{
			NativeMethods.Check(NativeMethods.Scope_RemoveFrames(m_ptr, frame, count));
		}

		public void RemoveChannels(int channel, int count)
		{
			NativeMethods.Check(NativeMethods.Scope_RemoveChannels(m_ptr, channel, count));
		}

		public void InsertChannels(int insertPos, int count)
		{
			NativeMethods.Check(NativeMethods.Scope_InsertChannels(m_ptr, insertPos, count));
		}

		/// <summary>
		/// Only 32-bit formats are accepted because each pixel is one int. The region is read into
		/// a temporary int array in RGB mode at opacity 1, then copied row by row because Stride
		/// can exceed Width times 4. For example, a 100x50 region uses 5000 ints, and row y is
		/// copied from pixels[y*100] to Scan0 plus y times Stride. The lock starts at 0,0 with the
		/// region's size, so the bitmap must be at least that large or LockBits throws.
		/// </summary>
		public bool readRegion(Rectangle zoomedBoundingRect, Rectangle region, System.Drawing.Bitmap image, int frame, int plane, Interpolation interpolation, int[] channels)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}
			switch (image.PixelFormat)
			{
			case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
			case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
			case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
			{
				System.Drawing.Imaging.BitmapData bitmapdata = image.LockBits(new Rectangle(0, 0, region.Width, region.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, image.PixelFormat);
				try
				{
					int[] pixels = new int[region.Width * region.Height];
					bool result = ReadRegion(zoomedBoundingRect, region, pixels, 0, frame, plane, RgbMode.RGB, interpolation, 1f, channels);
					for (int y = 0; y < region.Height; y++)
					{
						Marshal.Copy(pixels, y * region.Width, bitmapdata.Scan0 + y * bitmapdata.Stride, region.Width);
					}
					return result;
				}
				finally
				{
					// Unlocking happens in finally so the bitmap is not left locked if the read or
					// a copy throws.
					image.UnlockBits(bitmapdata);
				}
			}
			}
			// Every other pixel format falls out of the switch and ends here.
			throw new ArgumentException("Unsupported pixel format", "image");
		}

		/// <summary>
		/// A byte[] buffer needs 4 bytes per pixel and an int[] buffer needs one element per pixel,
		/// with index counted in elements. For example, a 10x10 region written into a byte[] at
		/// index 8 needs a length of at least 8 + 400 = 408. Each fixed block keeps the array
		/// pinned only for the duration of the native call.
		/// </summary>
		public unsafe bool ReadRegion(Rectangle zoomedBoundingRect, Rectangle region, Array interleavedPixels, int index, int frame, int plane, RgbMode rgbMode, Interpolation interpolation, float opacity, int[] channels)
		{
			if (interleavedPixels == null)
			{
				throw new ArgumentNullException("interleavedPixels");
			}
			byte[] byteArray = interleavedPixels as byte[];
			if (byteArray != null)
			{
				if (byteArray.Length < index + region.Width * region.Height * 4)
				{
					throw new ArgumentException("Invalid array length", "interleavedPixels");
				}
				// Taking the address of byteArray[index] requires index to be below Length. A
				// zero-area region with index equal to Length therefore passes the length check
				// but throws IndexOutOfRangeException here; the int[] branch behaves the same way.
				fixed (byte* pixels = &byteArray[index])
				{
					return readRegion(zoomedBoundingRect, region, new IntPtr(pixels), frame, plane, rgbMode, interpolation, opacity, channels);
				}
			}
			int[] intArray = interleavedPixels as int[];
			if (intArray != null)
			{
				if (intArray.Length < index + region.Width * region.Height)
				{
					throw new ArgumentException("Invalid array length", "interleavedPixels");
				}
				fixed (int* pixels = &intArray[index])
				{
					return readRegion(zoomedBoundingRect, region, new IntPtr(pixels), frame, plane, rgbMode, interpolation, opacity, channels);
				}
			}
			// Any array type other than byte[] or int[] ends here.
			throw new ArrayTypeMismatchException();
		}

		/// <summary>
		/// A null channels array and an empty one reach the native call differently, as a null
		/// pointer with count -1 versus count 0. A non-empty array is pinned and its length passed
		/// along with its first element's address.
		/// </summary>
		public unsafe bool readRegion(Rectangle zoomedBoundingRect, Rectangle region, IntPtr interleavedPixels, int frame, int plane, RgbMode rgbMode, Interpolation interpolation, float opacity, int[] channels)
		{
			if (m_ptr == IntPtr.Zero)
			{
				throw new NullReferenceException();
			}
			NativeMethods.aic_rect_t native = (NativeMethods.aic_rect_t)zoomedBoundingRect;
			NativeMethods.aic_rect_t nativeRegion = (NativeMethods.aic_rect_t)region;
			NativeMethods.aic_rc_t rc;
			int result;
			if (channels == null)
			{
				rc = NativeMethods.Scope_ReadRgb(m_ptr, ref native, ref nativeRegion, interleavedPixels, frame, plane, rgbMode, interpolation, opacity, null, -1, out result);
			}
			else if (channels.Length == 0)
			{
				rc = NativeMethods.Scope_ReadRgb(m_ptr, ref native, ref nativeRegion, interleavedPixels, frame, plane, rgbMode, interpolation, opacity, null, 0, out result);
			}
			else
			{
				fixed (int* ptr = &channels[0])
				{
					rc = NativeMethods.Scope_ReadRgb(m_ptr, ref native, ref nativeRegion, interleavedPixels, frame, plane, rgbMode, interpolation, opacity, ptr, channels.Length, out result);
				}
			}
			// The return code is checked after the fixed block has ended, so the channels array is
			// already unpinned when an exception is thrown.
			NativeMethods.Check(rc);
			return result != 0;
		}

		/// <summary>
		/// These three overloads fill in index 0 and/or NearestNeighbor interpolation and forward
		/// to the full overload.
		/// </summary>
		public bool ReadChannelData(Rectangle zoomedScopeRect, Rectangle region, Array buffer, int frame, int plane, int channel)
		{
			return ReadChannelData(zoomedScopeRect, region, buffer, 0, frame, plane, channel, Interpolation.NearestNeighbor);
		}

		public bool ReadChannelData(Rectangle zoomedScopeRect, Rectangle region, Array buffer, int index, int frame, int plane, int channel)
		{
			return ReadChannelData(zoomedScopeRect, region, buffer, index, frame, plane, channel, Interpolation.NearestNeighbor);
		}

		public bool ReadChannelData(Rectangle zoomedScopeRect, Rectangle region, Array buffer, int frame, int plane, int channel, Interpolation interpolation)
		{
			return ReadChannelData(zoomedScopeRect, region, buffer, 0, frame, plane, channel, interpolation);
		}

		/// <summary>
		/// The buffer's element type must match the scope's PixelType; for example, a UInt16 scope
		/// needs a ushort[]. A mismatched array becomes null through the as cast, and ReadCore then
		/// throws ArrayTypeMismatchException. An unrecognised pixel type returns false without any
		/// read.
		/// </summary>
		public bool ReadChannelData(Rectangle zoomedScopeRect, Rectangle region, Array buffer, int index, int frame, int plane, int channel, Interpolation interpolation)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			if (m_ptr == IntPtr.Zero)
			{
				throw new NullReferenceException();
			}
			switch (PixelType)
			{
			case PixelType.UInt8:
				return ReadCore(zoomedScopeRect, region, buffer as byte[], index, frame, plane, channel, interpolation);
			case PixelType.UInt16:
				return ReadCore(zoomedScopeRect, region, buffer as ushort[], index, frame, plane, channel, interpolation);
			case PixelType.UInt32:
				return ReadCore(zoomedScopeRect, region, buffer as uint[], index, frame, plane, channel, interpolation);
			case PixelType.Float:
				return ReadCore(zoomedScopeRect, region, buffer as float[], index, frame, plane, channel, interpolation);
			default:
				return false;
			}
		}

		public bool WriteChannelData(Array srcBuffer, Rectangle dstRegion, int frame, int plane, int channel)
		{
			return WriteChannelData(srcBuffer, 0, dstRegion, frame, plane, channel);
		}

		/// <summary>
		/// Dispatches on PixelType the same way ReadChannelData does, so the same element-type rule
		/// applies to srcBuffer.
		/// </summary>
		public bool WriteChannelData(Array srcBuffer, int srcIndex, Rectangle dstRegion, int frame, int plane, int channel)
		{
			if (srcBuffer == null)
			{
				throw new ArgumentNullException("srcBuffer");
			}
			if (m_ptr == IntPtr.Zero)
			{
				throw new NullReferenceException();
			}
			switch (PixelType)
			{
			case PixelType.UInt8:
				return WriteCore(srcBuffer as byte[], srcIndex, dstRegion, frame, plane, channel);
			case PixelType.UInt16:
				return WriteCore(srcBuffer as ushort[], srcIndex, dstRegion, frame, plane, channel);
			case PixelType.UInt32:
				return WriteCore(srcBuffer as uint[], srcIndex, dstRegion, frame, plane, channel);
			case PixelType.Float:
				return WriteCore(srcBuffer as float[], srcIndex, dstRegion, frame, plane, channel);
			default:
				return false;
			}
		}

		public bool readChannelData(Rectangle zoomedScopeRect, Rectangle region, IntPtr buffer, int frame, int plane, int channel)
		{
			return readChannelData(zoomedScopeRect, region, buffer, frame, plane, channel, Interpolation.NearestNeighbor);
		}

		/// <summary>
		/// The raw-pointer path does no null-handle or length checks. The buffer must hold
		/// region.Width times region.Height elements of the scope's pixel type, the same size the
		/// managed overloads verify.
		/// </summary>
		public bool readChannelData(Rectangle zoomedScopeRect, Rectangle region, IntPtr buffer, int frame, int plane, int channel, Interpolation interpolation)
		{
			NativeMethods.aic_rect_t native = (NativeMethods.aic_rect_t)zoomedScopeRect;
			NativeMethods.aic_rect_t nativeRegion = (NativeMethods.aic_rect_t)region;
			int result;
			NativeMethods.Check(NativeMethods.Scope_Read(m_ptr, ref native, ref nativeRegion, buffer, frame, plane, channel, interpolation, out result));
			return result != 0;
		}

		public bool writeChannelData(IntPtr srcBuffer, Rectangle dstRegion, int frame, int plane, int channel)
		{
			NativeMethods.aic_rect_t nativeRegion = (NativeMethods.aic_rect_t)dstRegion;
			int num;
			NativeMethods.Check(NativeMethods.Scope_Write(m_ptr, ref nativeRegion, srcBuffer, frame, plane, channel, out num));
			return num != 0;
		}

		/// <summary>
		/// The native call fills a whole rect, but only its width and height are used.
		/// </summary>
		public Size GetTileSize(int frame, int plane)
		{
			NativeMethods.aic_rect_t size;
			NativeMethods.Check(NativeMethods.Scope_GetTileSize(m_ptr, frame, plane, out size));
			return new Size(size.width, size.height);
		}

		/// <summary>
		/// A null buffer here means the caller's array failed the as cast to T[]. The length check
		/// runs before the empty check, so the early true is returned only when region area plus
		/// index is 0. The pinned address is offset by the element size times index; for example, a
		/// ushort[] at index 10 starts 20 bytes in. The handle is freed in finally, before the
		/// return code is checked.
		/// </summary>
		private bool ReadCore<T>(Rectangle zoomedScopeRect, Rectangle region, T[] buffer, int index, int frame, int plane, int channel, Interpolation interpolation)
		{
			if (buffer == null)
			{
				throw new ArrayTypeMismatchException();
			}
			if (buffer.Length < region.Width * region.Height + index)
			{
				throw new ArgumentException("Invalid array length", "buffer");
			}
			if (buffer.Length == 0)
			{
				return true;
			}
			NativeMethods.aic_rect_t native = (NativeMethods.aic_rect_t)zoomedScopeRect;
			NativeMethods.aic_rect_t nativeRegion = (NativeMethods.aic_rect_t)region;
			GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			NativeMethods.aic_rc_t rc;
			int result;
			try
			{
				int cb = Marshal.SizeOf(typeof(T));
				IntPtr address = handle.AddrOfPinnedObject() + cb * index;
				rc = NativeMethods.Scope_Read(m_ptr, ref native, ref nativeRegion, address, frame, plane, channel, interpolation, out result);
			}
			finally
			{
				handle.Free();
			}
			NativeMethods.Check(rc);
			return result != 0;
		}

		/// <summary>
		/// Mirrors ReadCore, with srcIndex as the element offset into the pinned source array and
		/// dstRegion fixing how many elements are read from it.
		/// </summary>
		private bool WriteCore<T>(T[] srcBuffer, int srcIndex, Rectangle dstRegion, int frame, int plane, int channel)
		{
			if (srcBuffer == null)
			{
				throw new ArrayTypeMismatchException();
			}
			if (srcBuffer.Length < dstRegion.Width * dstRegion.Height + srcIndex)
			{
				throw new ArgumentException("Invalid array length", "srcBuffer");
			}
			if (srcBuffer.Length == 0)
			{
				return true;
			}
			NativeMethods.aic_rect_t native = (NativeMethods.aic_rect_t)dstRegion;
			int cb = Marshal.SizeOf(typeof(T));
			GCHandle handle = GCHandle.Alloc(srcBuffer, GCHandleType.Pinned);
			NativeMethods.aic_rc_t rc;
			int result;
			try
			{
				IntPtr address = handle.AddrOfPinnedObject() + cb * srcIndex;
				rc = NativeMethods.Scope_Write(m_ptr, ref native, address, frame, plane, channel, out result);
			}
			finally
			{
				handle.Free();
			}
			NativeMethods.Check(rc);
			return result != 0;
		}

		/// <summary>
		/// Equality and the hash code depend only on the handle, so two wrappers of the same native
		/// scope are equal, and the null scope equals Zero.
		/// </summary>
		public static bool operator ==(ScopeBasePtr left, ScopeBasePtr right)
		{
			return left.m_ptr == right.m_ptr;
		}

		public static bool operator !=(ScopeBasePtr left, ScopeBasePtr right)
		{
			return left.m_ptr != right.m_ptr;
		}

		public override bool Equals(object o)
		{
			if (o is ScopeBasePtr)
			{
				ScopeBasePtr scopeBasePtr = (ScopeBasePtr)o;
				return m_ptr == scopeBasePtr.m_ptr;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return m_ptr.GetHashCode();
		}

		public bool Equals(ScopeBasePtr o)
		{
			return m_ptr == o.m_ptr;
		}

		/// <summary>
		/// Lets a raw unmanaged pointer be used wherever a ScopeBasePtr is expected, wrapping it
		/// without any check.
		/// </summary>
		public static unsafe implicit operator ScopeBasePtr(void* ptr)
		{
			return new ScopeBasePtr(new IntPtr(ptr));
		}

		/// <summary>
		/// Stores the handle as given; a zero pointer produces the null scope.
		/// </summary>
		public ScopeBasePtr(IntPtr ptr)
		{
			m_ptr = ptr;
		}
	}
}
