using System;
using calnera.ImageAbstraction;
using imagecore;

namespace calnera.browser
{
	/// <summary>
	/// Handle of the native image core instance: opens, creates, saves and closes image stacks.
	/// </summary>
	public partial struct DataCorePtr : IEquatable<DataCorePtr>
	{
		public static readonly DataCorePtr Zero = default(DataCorePtr);

		private IntPtr m_ptr;

		internal DataCorePtr(IntPtr ptr)
		{
			m_ptr = ptr;
		}

		public IntPtr Handle => m_ptr;

		public ImageStackPtr Open(string filename, bool readOnly)
		{
			NativeMethods.Check(NativeMethods.ImageCore_OpenImageStack(m_ptr, filename, readOnly, null, out IntPtr stack));
			return new ImageStackPtr(stack);
		}

		/// <summary>
		/// Creates a new stack file with the scopes of the description.
		/// </summary>
		public ImageStackPtr Create(string filename, StackDescription description)
		{
			var stackParams = new NativeMethods.aic_stack_params_t
			{
				compression = ToCodec(description.Compression),
				usetiling = description.UseTiling ? 1 : 0
			};
			NativeMethods.Check(NativeMethods.ImageCore_CreateImageStack(m_ptr, filename, ref stackParams, IntPtr.Zero, out IntPtr handle));
			var stack = new ImageStackPtr(handle);
			foreach (var scope in description.Scopes)
			{
				stack.CreateScope(scope);
			}
			return stack;
		}

		public void Save(ImageStackPtr stack)
		{
			NativeMethods.Check(NativeMethods.ImageCore_SaveImageStack(m_ptr, stack.Handle));
		}

		public void Close(ImageStackPtr stack)
		{
			NativeMethods.Check(NativeMethods.ImageCore_CloseImageStack(m_ptr, stack.Handle));
		}

		public void GetDefragInfo(ImageStackPtr stack, out long fastDefragSize, out long fullDefragSize)
		{
			NativeMethods.Check(NativeMethods.ImageCore_GetDefragInfo(m_ptr, stack.Handle, out fullDefragSize, out fastDefragSize));
		}

		public void DefragFile(ImageStackPtr stack, bool fillSmallGaps) => NativeMethods.Check(NativeMethods.ImageCore_DefragFile(m_ptr, stack.Handle, fillSmallGaps ? 1 : 0, null, null));

		private static int ToCodec(string compression)
		{
			switch (compression ?? NativeMethods.COMPRESSION_NONE)
			{
				case NativeMethods.COMPRESSION_NONE: return NativeMethods.AIC_CODEC_NONE;
				case NativeMethods.COMPRESSION_GZIP: return NativeMethods.AIC_CODEC_GZIP;
				case NativeMethods.COMPRESSION_JPEG: return NativeMethods.AIC_CODEC_JPEG;
				case NativeMethods.COMPRESSION_RLE: return NativeMethods.AIC_CODEC_RLE;
				case NativeMethods.COMPRESSION_ZSTD: return NativeMethods.AIC_CODEC_ZSTD;
				default: throw new ArgumentException("Unknown compression " + compression);
			}
		}

		public static bool operator ==(DataCorePtr left, DataCorePtr right) => left.m_ptr == right.m_ptr;
		public static bool operator !=(DataCorePtr left, DataCorePtr right) => left.m_ptr != right.m_ptr;
		public bool Equals(DataCorePtr other) => m_ptr == other.m_ptr;
		public override bool Equals(object obj) => obj is DataCorePtr other && Equals(other);
		public override int GetHashCode() => m_ptr.GetHashCode();
	}
}
