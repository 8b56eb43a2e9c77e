using System;
using System.IO;
using System.Text;

namespace com.quararex.common.utils
{
	/// <summary>
	/// @SharedAPI
	/// 
	/// Give methods that manipulate streams of data
	/// </summary>
	public class StreamUtilities
	{

		/// <summary>
		/// Convert a byte array to a memory stream
		/// </summary>
		/// <param name="data">byte array to convert</param>
		/// <returns></returns>
		public static MemoryStream byteArrayToStream(byte[] data)
		{
			// The stream wraps the given array without copying and cannot grow.
			return new MemoryStream(data);
		}

		/// <summary>
		/// Convert an integer to a byte array
		/// </summary>
		/// <param name="value">integer to convert</param>
		/// <returns></returns>
		public static byte[] integerToBytes(int value)
		{
			MemoryStream memStream = new MemoryStream();
			// The writer is disposed before ToArray; disposing closes the MemoryStream, but
			// ToArray still works on a closed MemoryStream.
			using (NetworkBinaryWriter networkWriter = new NetworkBinaryWriter(memStream))
			{
				// Produces 4 big-endian bytes. Example: 1 gives 00 00 00 01.
				networkWriter.Write(value);
			}
			return memStream.ToArray();
		}

		/// <summary>
		/// Convert a long to a byte array
		/// </summary>
		/// <param name="value">long to convert</param>
		/// <returns></returns>
		public static byte[] longToBytes(long value)
		{
			MemoryStream memStream = new MemoryStream();
			using (NetworkBinaryWriter networkWriter = new NetworkBinaryWriter(memStream))
			{
				networkWriter.Write(value);
			}
			return memStream.ToArray();
		}

		/// <summary>
		/// Convert a double to a byte array
		/// </summary>
		/// <param name="value">double to convert</param>
		/// <returns></returns>
		public static byte[] doubleToBytes(double value)
		{
			MemoryStream memStream = new MemoryStream();
			using (NetworkBinaryWriter networkWriter = new NetworkBinaryWriter(memStream))
			{
				networkWriter.Write(value);
			}
			return memStream.ToArray();
		}

		/// <summary>
		/// Convert a boolean to a byte array
		/// </summary>
		/// <param name="value">bool to convert</param>
		/// <returns></returns>
		public static byte[] booleanToBytes(bool value)
		{
			MemoryStream memStream = new MemoryStream();
			using (NetworkBinaryWriter networkWriter = new NetworkBinaryWriter(memStream))
			{
				// bool is not overridden, so it is written by the base writer as one byte, 0 or 1.
				networkWriter.Write(value);
			}
			return memStream.ToArray();
		}

		/// <summary>
		/// Convert a string to a byte array
		/// </summary>
		/// <param name="value">string to convert</param>
		/// <returns></returns>
		public static byte[] stringToBytes(string value)
		{
			// we'll always use UTF8 throughout the whole system
			return (new UTF8Encoding()).GetBytes(value);
		}

		/// <summary>
		/// Read a stream into a byte array
		/// </summary>
		/// <param name="stream">stream to read in</param>
		/// <returns></returns>
		public static byte[] readStreamToByteArray(Stream stream)
		{
			byte[] dataReadFromStream = new byte[0];
			// Data is read 64 KB at a time; each chunk is appended by copying the whole array so
			// far.
			int readBufferSize = 65536; // read up to 64K per iteration
			byte[] readBuffer = new byte[readBufferSize];
			int totalBytesRead = 0;
			// Needs a stream that supports Length. Streams over 2 GB overflow this int cast.
			int streamLength = (int)stream.Length;

			// read in chunks until we reach the end of the stream
			do
			{
				int bytesJustRead = stream.Read(readBuffer, 0, readBufferSize);

				// A read of 0 means end of stream, which stops the loop even if Length promised
				// more.
				if (bytesJustRead < 1)
				{
					break;
				}
				totalBytesRead += bytesJustRead;

				dataReadFromStream = appendArray(dataReadFromStream, readBuffer, bytesJustRead);
				streamLength -= bytesJustRead;

			} while (streamLength > 0);

			return dataReadFromStream;
		}

		/// <summary>
		/// Read a stream into a string
		/// </summary>
		/// <param name="stream">stream to read in</param>
		/// <returns></returns>
		public static string readStreamToString(Stream stream)
		{
			byte[] dataReadFromStream = readStreamToByteArray(stream);
			return (new UTF8Encoding()).GetString(dataReadFromStream);
		}

		/// <summary>
		/// Append one array to another
		/// </summary>
		/// <param name="array">base array</param>
		/// <param name="arrayToAppend">array to append</param>
		/// <param name="lengthToAppend">length of array to append</param>
		/// <returns></returns>
		protected static byte[] appendArray(byte[] array, byte[] arrayToAppend, int lengthToAppend)
		{
			// The result is a new array; neither input is changed.
			byte[] newArray = new byte[array.Length + lengthToAppend];
			Array.Copy(array, 0, newArray, 0, array.Length);
			Array.Copy(arrayToAppend, 0, newArray, array.Length, lengthToAppend);
			return newArray;
		}
	}
}
