/*
 * Holds raw image bytes and moves them between forms: Base64 text for strings, JSON and XML, a
 * length-prefixed byte block for binary streams, and a MIME type sniffed from the leading bytes.
 * String and XML input is Base64-decoded by the string constructor, which falls back to an empty
 * array when decoding throws. The Stream constructor instead rethrows read failures. Every text
 * output goes through getStringValue, so JSON, XML and getSerializedValue all carry the same
 * Base64 text.
 */
using System;
using System.IO;
using com.quararex.common.exceptions;
using com.quararex.common.utils;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.quararex.common;

namespace com.quararex.types.primitives
{
    /// <summary>
    /// This class contains methdos for creating and manipulating a QuaraRex Image type.
    /// </summary>
	public class ImagePrimitive : PrimitiveBase, IPrimitiveType, IComparable
	{
		/// <summary>
		/// Starts as an empty array rather than null, so Length and the Base64 encoder can be used
		/// on a fresh instance.
		/// </summary>
		private byte[] _content = new byte[0];

		public ImagePrimitive()
		{
		}

        public ImagePrimitive(String encodedImage)
        {
            try
            {
                 // Any exception from decoding leaves the content empty rather than partly
                 // decoded, so bad text becomes a zero-length image instead of an error.
                 _content = new Base64Decoder(encodedImage).processBytes();
            }
            catch (Exception)
            {
                 _content = new byte[0];
            }
        }

        public String getMimeType()
        {
            // Requires more than four bytes before any test, because the longest signatures read
            // indices 0 to 3; a buffer of exactly four bytes therefore reports the unknown type.
            // Tests run in order and the first match wins.
            if (_content.Length > 4)
            {

                //jpeg/jpg
                if (_content[0] == 0xFF && _content[1] == 0xD8 && _content[2] == 0xFF)
                {
                    return RESTAPIConstants.MIME_TYPE_JPG;
                }
                //gif
                if (_content[0] == 0x47 && _content[1] == 0x49 && _content[2] == 0x46)
                {
                    return RESTAPIConstants.MIME_TYPE_GIF;
                }
                //png
                if (_content[0] == 0x89 && _content[1] == 0x50 && _content[2] == 0x4E)
                {
                    return RESTAPIConstants.MIME_TYPE_PNG;
                }
                //bmp
                if (_content[0] == 0x42 && _content[1] == 0x4D)
                {
                    return RESTAPIConstants.MIME_TYPE_BMP;
                }
                //svg 
                if (_content[0] == 0x3C && (_content[1] == 0x73 || _content[1] == 0x53) && (_content[2] == 0x76 || _content[2] == 0x56) && (_content[3] == 0x67 || _content[3] == 0x47))
                {
                    return RESTAPIConstants.MIME_TYPE_SVG;
                }

                //pdf
                if (_content[0] == 0x25 && _content[1] == 0x50 && _content[2] == 0x44 && _content[3] == 0x46)
                {
                    return RESTAPIConstants.MIME_TYPE_PDF;
                }

                //zip
                if (_content[0] == 0x50 && _content[1] == 0x4B && _content[2] == 0x03 && _content[3] == 0x04)
                {
                    return RESTAPIConstants.MIME_TYPE_ZIP;
                }
                if (_content[0] == 0x50 && _content[1] == 0x4B && _content[2] == 0x05 && _content[3] == 0x06)
                {
                    return RESTAPIConstants.MIME_TYPE_ZIP;
                }
                if (_content[0] == 0x50 && _content[1] == 0x4B && _content[2] == 0x07 && _content[3] == 0x08)
                {
                    return RESTAPIConstants.MIME_TYPE_ZIP;
                }
            }
            return RESTAPIConstants.MIME_TYPE_UNKNOWNIMAGE;
        }

		public ImagePrimitive(byte[] bytes)
		{
			// Keeps the caller's array reference without copying, so later changes to that array
			// show through this instance.
			_content = bytes;
		}
		
        public ImagePrimitive(Stream byteStream)
		{
			// A read failure prints the stack trace and is passed on to the caller, so a failed
			// read is not mistaken for an empty stream.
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
			return BaseTypes.IMAGE;
		}

		public object getValue()
		{
			return _content;
		}

		/// <summary>
		/// Gets a typed version of the value contained by this object
		/// </summary>
		/// <returns>the current value as the expected type</returns>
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
            _content = value;
        }

		public void setValue<T>(T value)
		{
			_content = convertValue<byte[]>(value);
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

		public int CompareTo(object value)
		{
			return -1;
		}

		public int compare(ImagePrimitive v1, ImagePrimitive v2)
		{
			// Orders two images only by byte length; contents are not compared, so different
			// images of equal size compare as 0.
			return v1.getTypedValue().Length.CompareTo(v2.getTypedValue().Length);
		}


		public new static ImagePrimitive convertFromObject(object data)
		{
			if (data is byte[])
			{
				return new ImagePrimitive((byte[]) data);
			}
			else if (data is String)
			{
				return new ImagePrimitive((String) data);
			}
			else if (data is XmlElement)
			{
                return convertFromXML((XmlElement) data);
			}
			else
			{
				BaseTypes.generateConversionException(data, BaseTypes.IMAGE);
			}
			// If generateConversionException returns instead of throwing, the method returns null.
			return null;
		}

		public new IPrimitiveType Clone()
		{
			// Copies the bytes so the clone and the original do not share one array.
			var newBytes = new byte[_content.Length];
			Array.Copy(_content, newBytes, _content.Length);
			return new ImagePrimitive(newBytes);
		}

		public new static ImagePrimitive convertFromXML(XmlElement content)
		{
			// Treats the element's text as Base64 and goes through the string constructor, so
			// malformed text yields an empty image.
			return new ImagePrimitive(XMLUtilities.getNodeValue(content));
		}

		public String getStringValue()
		{
			return new Base64Encoder(_content).processString();
		}

		public XmlNode convertToXML(XmlElement parent)
		{
            return parent.OwnerDocument.CreateTextNode(getStringValue());
		}

		public static ImagePrimitive readFromStream(Stream dis)
		{
			var dataInput = new NetworkBinaryReader(dis);
			// Reads the 32-bit length that writeToStream puts before the bytes.
			var contentLen = dataInput.ReadInt32();
			return new ImagePrimitive(readContent(dataInput, contentLen));
		}

		private static byte[] readContent(NetworkBinaryReader dataInput, int contentLen)
		{
			// A negative length is rejected before any byte is read.
			if (contentLen < 0)
			{
				throw new ArgumentOutOfRangeException("contentLen");
			}
			using (var buffer = new MemoryStream())
			{
				var remaining = contentLen;
				// Reads in chunks of at most 81920 bytes, so a large length prefix does not
				// allocate its full size up front; a length of 200000 is read as 81920, 81920 and
				// 38160.
				while (remaining > 0)
				{
					var chunk = dataInput.ReadBytes(Math.Min(remaining, 81920));
					if (chunk.Length == 0)
					{
						// An empty chunk ends the loop, and the bytes gathered so far are
						// returned, so the result can be shorter than contentLen.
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
			// Writes the length first and then the bytes, the layout readFromStream expects.
			var contentLen = getTypedValue().Length;
			var dataInput = new NetworkBinaryWriter(dos);
			dataInput.Write(contentLen);
            dataInput.Write(getTypedValue());
		}
	}
}
