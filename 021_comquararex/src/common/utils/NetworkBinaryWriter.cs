using System;
using System.IO;
using System.Text;

namespace com.quararex.common.utils {

	/// <summary>
	/// This class extends the .NET BinaryWriter so that data is written
	/// using network byte-order (big endian)
	/// </summary>
	public class NetworkBinaryWriter : BinaryWriter {

		/// <summary>
		/// Strings and char arrays always go out as length-prefixed UTF-8, whatever encoding is
		/// passed here.
		/// </summary>
		public NetworkBinaryWriter(Stream output) : base(output) { }
		public NetworkBinaryWriter(Stream output, Encoding encoding) : base(output, encoding) { }

		/// <summary>
		/// Write a character array to the writer.
		/// 
		/// This is an overridden version specifically for the network protocol
		/// since we write a length encoded utf-8 byte[]
		/// </summary>
		/// <param name="chars"></param>
		/// <param name="index"></param>
		/// <param name="count"></param>
		public override void Write(char[] chars, int index, int count)
		{
			byte[] bytes;
			if (chars == null)
			{
				// A null array is written as an empty string with a zero length byte, so the
				// reader gets "" and never null.
				bytes = new byte[0];
			}
			else
			{
				// UTF-8 byte count, not char count, sets the prefix; non-ASCII chars take 2 to 4
				// bytes each.
				bytes = Encoding.UTF8.GetBytes(chars, index, count);
			}

			writeByteString(bytes);
		}

		/// <summary>
		/// Write a character array to the writer.
		/// 
		/// This is an overridden version specifically for the network protocol
		/// since we write a length encoded utf-8 byte[]
		/// </summary>
		/// <param name="chars"></param>
		public override void Write(char[] chars)
		{
			byte[] bytes;
			if (chars == null)
			{
				bytes = new byte[0];
			}
			else
			{
				bytes = Encoding.UTF8.GetBytes(chars);
			}

			writeByteString(bytes);
		}

		/// <summary>
		/// An overridden implementation of write decimal since we don't support it
		/// </summary>
		/// <param name="value"></param>
		public override void Write(decimal value)
		{
			// Decimal is not part of the wire format and always throws, matching
			// NetworkBinaryReader.
			throw new NotImplementedException();
		}

		/// <summary>
		/// write a double using network endianess
		/// </summary>
		/// <param name="value"></param>
		public override void Write(double value)
		{
			// On little-endian hosts the bytes are reversed so the most significant byte goes
			// first. Example: int 1 is written as 00 00 00 01.
			if (BitConverter.IsLittleEndian)
			{
				byte[] bytes = BitConverter.GetBytes(value);
				Array.Reverse(bytes);
				// base.Write(byte[]) writes the raw bytes with no length prefix, so it bypasses
				// this class's string framing.
				base.Write(bytes);
			}
			else
			{
				base.Write(value);
			}
		}

		/// <summary>
		/// write a float using network endianess
		/// </summary>
		/// <param name="value"></param>
		public override void Write(float value)
		{
			if (BitConverter.IsLittleEndian)
			{
				byte[] bytes = BitConverter.GetBytes(value);
				Array.Reverse(bytes);
				base.Write(bytes);
			}
			else
			{
				base.Write(value);
			}
		}

		/// <summary>
		/// write an integer using network endianess
		/// </summary>
		/// <param name="value"></param>
		public override void Write(int value)
		{
			if (BitConverter.IsLittleEndian)
			{
				byte[] bytes = BitConverter.GetBytes(value);
				Array.Reverse(bytes);
				base.Write(bytes);
			}
			else
			{
				base.Write(value);
			}
		}

		/// <summary>
		/// write a long using network endianess
		/// </summary>
		/// <param name="value"></param>
		public override void Write(long value)
		{
			if (BitConverter.IsLittleEndian)
			{
				byte[] bytes = BitConverter.GetBytes(value);
				Array.Reverse(bytes);
				base.Write(bytes);
			}
			else
			{
				base.Write(value);
			}
		}

		/// <summary>
		/// write a short using network endianess
		/// </summary>
		/// <param name="value"></param>
		public override void Write(short value)
		{
			if (BitConverter.IsLittleEndian)
			{
				byte[] bytes = BitConverter.GetBytes(value);
				Array.Reverse(bytes);
				base.Write(bytes);
			}
			else
			{
				base.Write(value);
			}
		}

		/// <summary>
		/// Write a string to the writer.
		/// 
		/// This is an overridden version specifically for the network protocol
		/// since we write a length encoded utf-8 byte[]
		/// </summary>
		/// <param name="value"></param>
		public override void Write(string value)
		{
			byte[] bytes;
			if (value == null)
			{
				// Null becomes an empty string on the wire, so null and "" cannot be told apart
				// after a round trip.
				bytes = new byte[0];
			}
			else
			{
				bytes = Encoding.UTF8.GetBytes(value);
			}
			writeByteString(bytes);
		}

		/// <summary>
		/// write an unsigned integer using network endianess
		/// </summary>
		/// <param name="value"></param>
		public override void Write(uint value)
		{
			if (BitConverter.IsLittleEndian)
			{
				byte[] bytes = BitConverter.GetBytes(value);
				Array.Reverse(bytes);
				base.Write(bytes);
			}
			else
			{
				base.Write(value);
			}
		}

		/// <summary>
		/// write an unsigned long using network endianess
		/// </summary>
		/// <param name="value"></param>
		public override void Write(ulong value)
		{
			if (BitConverter.IsLittleEndian)
			{
				byte[] bytes = BitConverter.GetBytes(value);
				Array.Reverse(bytes);
				base.Write(bytes);
			}
			else
			{
				base.Write(value);
			}
		}


		/// <summary>
		/// write an unsigned short using network endianess
		/// </summary>
		/// <param name="value"></param>
		public override void Write(ushort value)
		{
			if (BitConverter.IsLittleEndian)
			{
				byte[] bytes = BitConverter.GetBytes(value);
				Array.Reverse(bytes);
				base.Write(bytes);
			}
			else
			{
				base.Write(value);
			}
	}

		/// <summary>
		/// adds a length encoded byte[]
		/// </summary>
		/// <param name="bytes"></param>
		private void writeByteString(byte[] bytes)
		{
			if (bytes != null)
			{
				// Lengths under 127 fit in one byte with the high bit clear, which the reader
				// takes as the short form; 127 and above use four bytes.
				if (bytes.Length < 127)
				{
					this.Write((byte)bytes.Length);
				}
				else
				{
					uint length = (uint)bytes.Length;
					// specify any length encoded in 4 bytes will have the MSB flagged
					// that said, the length encode is only 31 bits
					length |= ((uint)1) << 31;
					// Writes through the big-endian int override so the flag lands in the first
					// byte, where the reader checks it.
					this.Write((int)length);
				}
				// now write the string
				this.Write(bytes);
			}
		}
	}
}
