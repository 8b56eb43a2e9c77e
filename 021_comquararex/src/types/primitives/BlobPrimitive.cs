/*
 * Wraps a byte array as the BLOB primitive. String, JSON and XML forms use Base64 text, and binary
 * streams use a length-prefixed run of bytes. Text input is decoded once in the constructor.
 * Output is encoded on each call to getStringValue, which getSerializedValue, the JSON methods and
 * convertToXML all use. writeToStream and readFromStream pair up: a 32-bit length written by
 * NetworkBinaryWriter, then that many bytes.
 */
using System;
using System.IO;
using System.Xml;
using com.quararex.common.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.quararex.types.primitives
{
    public class BlobPrimitive : PrimitiveBase, IPrimitiveType, IComparable
    {
        private byte[] _content = new byte[0];

        public BlobPrimitive()
        {
        }

        /// <summary>
        /// Text that fails to decode as Base64 yields an empty blob, and no error reaches the
        /// caller.
        /// </summary>
        public BlobPrimitive(String encodedData)
        {
            try
            {
                _content = new Base64Decoder(encodedData).processBytes();
            }
            catch (Exception)
            {
                _content = new byte[0];
            }
        }

        /// <summary>
        /// The array is kept as given, not copied, so later changes by the caller show in this
        /// blob. setValue(byte[]) and getTypedValue share the array the same way.
        /// </summary>
        public BlobPrimitive(byte[] bytes)
        {
            _content = bytes;
        }

        /// <summary>
        /// On a read failure the stack trace goes to the console and the exception is rethrown, so
        /// the caller never receives the object.
        /// </summary>
        public BlobPrimitive(Stream byteStream)
        {
            try
            {
                _content = StreamUtilities.readStreamToByteArray(byteStream);
            }
            catch (Exception e)
            {
                _content = new byte[0];
                Console.WriteLine(e.StackTrace);
                throw;
            }
        }

        public BaseTypes getBaseType()
        {
            return BaseTypes.BLOB;
        }

        public object getValue()
        {
            return _content;
        }

        public byte[] getTypedValue()
        {
            return _content;
        }

        public T getValue<T>()
        {
            return convertValue<T>(_content);
        }

        public void setValue(byte[] value)
        {
            this._content = value;
        }

        public void setValue<T>(T value)
        {
            this._content = convertValue<byte[]>(value);
        }

        public object getSerializedValue()
        {
            return getStringValue();
        }

        public JToken getJSONSerializedValue()
        {
            return new JValue(getStringValue());
        }

        public void writeToGenerator(JsonWriter generator)
        {
            generator.WriteValue(getStringValue());
        }

        /// <summary>
        /// Always returns -1 whatever the argument, so blobs have no usable ordering through
        /// IComparable.
        /// </summary>
        public int CompareTo(object value)
        {
            return -1;
        }

        /// <summary>
        /// Orders by length only. A 3-byte blob sorts before a 5-byte one, and two blobs of equal
        /// length compare as 0 whatever their bytes.
        /// </summary>
        public int compare(BlobPrimitive v1, BlobPrimitive v2)
        {
            return v1.getTypedValue().Length.CompareTo(v2.getTypedValue().Length);
        }

        /// <summary>
        /// A string is treated as Base64 text. Any other type goes to generateConversionException,
        /// and null is returned only if that call returns.
        /// </summary>
        public static BlobPrimitive convertFromObject(object data)
        {
            if (data is byte[])
            {
                return new BlobPrimitive((byte[]) data);
            }
            else if (data is string)
            {
                return new BlobPrimitive((string) data);
            }
            else if (data is XmlElement)
            {
                return BlobPrimitive.convertFromXML((XmlElement) data);
            }
            BaseTypes.generateConversionException(data, BaseTypes.IMAGE);
            return null;
        }

        /// <summary>
        /// Copies the bytes, unlike the byte[] constructor, so the clone is independent of this
        /// blob.
        /// </summary>
        public IPrimitiveType Clone()
        {
            byte[] newContent = new byte[_content.Length];
            Array.Copy(_content, newContent, _content.Length);
            return new BlobPrimitive(newContent);
        }

        public static BlobPrimitive convertFromXML(XmlElement content)
        {
            return new BlobPrimitive(XMLUtilities.getNodeValue(content));
        }

        public String getStringValue()
        {
            return new Base64Encoder(_content).processString();
        }

        public XmlNode convertToXML(XmlElement parent)
        {
            return parent.OwnerDocument.CreateTextNode(getStringValue());
        }

        public static BlobPrimitive readFromStream(Stream dis)
        {
            NetworkBinaryReader ndis = new NetworkBinaryReader(dis);
            int length = ndis.ReadInt32();
            return new BlobPrimitive(readBlobBytes(ndis, length));
        }

        /// <summary>
        /// Reads in pieces of at most 81920 bytes instead of allocating the declared length up
        /// front, so memory grows with the data actually received. Example: a length of 200000
        /// reads 81920, 81920, then 36160. If the stream ends early, the loop stops and returns the
        /// shorter array.
        /// </summary>
        private static byte[] readBlobBytes(NetworkBinaryReader reader, int length)
        {
            // A negative length read from the stream is refused before any bytes are read.
            if (length < 0)
            {
                throw new InvalidDataException("Invalid blob length: " + length);
            }
            using (MemoryStream buffer = new MemoryStream())
            {
                int remaining = length;
                while (remaining > 0)
                {
                    byte[] chunk = reader.ReadBytes(Math.Min(remaining, 81920));
                    if (chunk.Length == 0)
                    {
                        break;
                    }
                    buffer.Write(chunk, 0, chunk.Length);
                    remaining -= chunk.Length;
                }
                return buffer.ToArray();
            }
        }

        public void writeToStream(Stream dos)
        {
            int length = getTypedValue().Length;
            NetworkBinaryWriter ndos = new NetworkBinaryWriter(dos);
            ndos.Write(length);
            ndos.Write(getTypedValue());
        }
    }
}
