using log4net;
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace com.quararex.common.utils
{
	/// <summary>
	/// This class extends the .NET BinaryReader so that data is read
	/// using network byte-order (big endian)
	/// </summary>
	public class NetworkBinaryReader : BinaryReader
	{
		/// <summary>
		/// Default encoding is used only by the base members not overridden here; strings are
		/// always decoded as UTF-8 by readBytesAsString.
		/// </summary>
		public NetworkBinaryReader(Stream input) : base(input) { }
		public NetworkBinaryReader(Stream input, Encoding encoding) : base(input, encoding) { }

		/// <summary>
		/// Read a character array from the reader.
		/// 
		/// This is an overridden version specifically for the network protocol
		/// since we write a length encoded utf-8 byte[]
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="index"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public override int Read(char[] buffer, int index, int count)
		{
			// read the string so that we read all of the bits off of the stream               
			char[] chars = readBytesAsString().ToCharArray();
			// The result is capped at count, so a string longer than the caller's space loses its
			// tail: the whole string has already been consumed from the stream.
			int length = 0;
			// ensure that the count is correct based on our buffer and our destination length
			if (chars.Length > count)
			{
				length = count;
			}
			else
			{
				length = chars.Length;
			}
			// now copy the chars into the buffer
			Array.Copy(chars, 0, buffer, index, length);
			return length;
		}

		/// <summary>
		/// Read a character array from the reader
		/// 
		/// This is an overridden version specifically for the network protocol
		/// since we write a length encoded utf-8 byte[]
		/// </summary>
		/// <param name="count"></param>
		/// <returns></returns>
		public override char[] ReadChars(int count)
		{
			// count is ignored: the length prefix on the wire decides how many chars come back.
			return readBytesAsString().ToCharArray();
		}

		/// <summary>
		/// An overridden implementation of read decimal since we don't support it
		/// </summary>
		/// <returns></returns>
		/// <exception cref="NotImplementedException"></exception>
		public override decimal ReadDecimal()
		{
			// Decimal has no agreed layout in this protocol, so reading one always throws.
			throw new NotImplementedException();
		}

		/// <summary>
		/// read a double using network endianess
		/// </summary>
		/// <returns></returns>
		public override double ReadDouble()
		{
			// BinaryReader reads little-endian, so on little-endian hosts the bytes are reversed
			// to turn big-endian wire order into host order. Example: wire bytes 00 00 00 01 as an
			// Int32 give 1.
			if (BitConverter.IsLittleEndian)
			{
				// Marshal.SizeOf gives the fixed wire width: 8 bytes for a double, 4 for a float,
				// 2 for a short.
				int length = Marshal.SizeOf(typeof(double));
				byte[] bytes = this.ReadBytes(length);
				Array.Reverse(bytes);
				return BitConverter.ToDouble(bytes, 0);
			}
			else
			{
				// On a big-endian host the base reader's order already matches the wire.
				return base.ReadDouble();
			}
		}

		/// <summary>
		/// read a float using network endianess
		/// </summary>
		/// <returns></returns>
		public override float ReadSingle()
		{
			if (BitConverter.IsLittleEndian)
			{
				int length = Marshal.SizeOf(typeof(float));
				byte[] bytes = this.ReadBytes(length);
				Array.Reverse(bytes);
				return BitConverter.ToSingle(bytes, 0);
			}
			else
			{
				return base.ReadSingle();
			}
		}

		/// <summary>
		/// read a short using network endianess
		/// </summary>
		/// <returns></returns>
		public override short ReadInt16()
		{
			if (BitConverter.IsLittleEndian)
			{
				int length = Marshal.SizeOf(typeof(short));
				byte[] bytes = this.ReadBytes(length);
				Array.Reverse(bytes);
				return BitConverter.ToInt16(bytes, 0);
			}
			else
			{
				return base.ReadInt16();
			}
		}

		/// <summary>
		/// read an integer using network endianess
		/// </summary>
		/// <returns></returns>
		public override int ReadInt32()
		{
			if (BitConverter.IsLittleEndian)
			{
				int length = Marshal.SizeOf(typeof(int));
				byte[] bytes = this.ReadBytes(length);
				Array.Reverse(bytes);
				return BitConverter.ToInt32(bytes, 0);
			}
			else
			{
				return base.ReadInt32();
			}
		}

		/// <summary>
		/// read a long using network endianess
		/// </summary>
		/// <returns></returns>
		public override long ReadInt64()
		{
			if (BitConverter.IsLittleEndian)
			{
				int length = Marshal.SizeOf(typeof(long));
				byte[] bytes = this.ReadBytes(length);
				Array.Reverse(bytes);
				return BitConverter.ToInt64(bytes, 0);
			}
			else
			{
				return base.ReadInt64();
			}
		}

		/// <summary>
		/// Read a string from the reader
		/// 
		/// This is an overridden version specifically for the network protocol
		/// since we write a length encoded utf-8 byte[]
		/// </summary>
		/// <returns></returns>
		public override string ReadString()
		{
			return readBytesAsString();
		}

		/// <summary>
		/// read a ushort using network endianess
		/// </summary>
		/// <returns></returns>
		public override ushort ReadUInt16()
		{
			if (BitConverter.IsLittleEndian)
			{
				int length = Marshal.SizeOf(typeof(ushort));
				byte[] bytes = this.ReadBytes(length);
				Array.Reverse(bytes);
				return BitConverter.ToUInt16(bytes, 0);
			}
			else
			{
				return base.ReadUInt16();
			}
		}

		/// <summary>
		/// read an unsigned integer using network endianess
		/// </summary>
		/// <returns></returns>
		public override uint ReadUInt32()
		{
			if (BitConverter.IsLittleEndian)
			{
				int length = Marshal.SizeOf(typeof(uint));
				byte[] bytes = this.ReadBytes(length);
				Array.Reverse(bytes);
				return BitConverter.ToUInt32(bytes, 0);
			}
			else
			{
				return base.ReadUInt32();
			}
		}

		/// <summary>
		/// read an unsigned long using network endianess
		/// </summary>
		/// <returns></returns>
		public override ulong ReadUInt64()
		{
			if (BitConverter.IsLittleEndian)
			{
				int length = Marshal.SizeOf(typeof(ulong));
				byte[] bytes = this.ReadBytes(length);
				Array.Reverse(bytes);
				return BitConverter.ToUInt64(bytes, 0);
			}
			else
			{
				return base.ReadUInt64();
			}
		}

		/// <summary>
		/// reads a length encoded unicode string as utf-8 and returns the string 
		/// </summary>
		/// <returns></returns>
		private string readBytesAsString()
		{
			int length = 0;
			// The first byte's high bit selects the prefix form that NetworkBinaryWriter emits:
			// clear means a one-byte length, set means a four-byte length.
			byte lengthHeaderCheckByte = ReadByte();
			byte bitMask = 128;
			if ((lengthHeaderCheckByte & bitMask) == 0)
			{
				// One-byte form: the byte itself is the length, 0 to 127.
				length = lengthHeaderCheckByte;
			}
			else
			{
				// Four-byte form: the high bit is only a flag and is masked off, leaving a 31-bit
				// length. Example: 80 00 00 C8 gives 200.
				length = (lengthHeaderCheckByte << 24) | (ReadByte() << 16) | (ReadByte() << 8) | ReadByte();
				length &= Int32.MaxValue;
			}

			// read the announced bytes in chunks so that memory only grows with the data actually received
			using (MemoryStream value = new MemoryStream())
			{
				int remaining = length;
				while (remaining > 0)
				{
					// Reads at most 8 KB at a time, so a large announced length does not allocate
					// its full size before any data arrives.
					byte[] chunk = this.ReadBytes(Math.Min(remaining, 8192));
					if (chunk.Length == 0)
					{
						// An empty read means the stream ended early; the bytes read so far are
						// decoded and the rest of the string is lost.
						break;
					}
					value.Write(chunk, 0, chunk.Length);
					remaining -= chunk.Length;
				}
				// GetBuffer can be longer than the data written, so only value.Length bytes are
				// decoded.
				return Encoding.UTF8.GetString(value.GetBuffer(), 0, (int)value.Length);
			}
		}
	}
}
