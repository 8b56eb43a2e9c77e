using System;
using System.Text;
using System.IO;
using System.Web;

namespace com.quararex.common.utils
{
	/// <summary>
	/// @SharedAPI
	/// 
	/// Provides some methods for converting various other types to strings.
	/// </summary>
	public class StringUtilities
	{
		public static bool isNumeric(string value)
		{
			foreach (char c in value.ToCharArray())
			{
				// Signs may appear anywhere and any number of times, so "+-1" and "--" pass. An
				// empty string also returns true.
				if (!Char.IsDigit(c) && c != '+' && c != '-')
				{
					return false;
				}
			}
			return true;
		}

		public static double toDouble(string value)
		{
			StringBuilder result = new StringBuilder();
			foreach (char c in value.ToCharArray())
			{
				// All other chars are dropped before parsing. Example: "$1,234.5" gives 1234.5,
				// and "1.2.3" throws.
				if (Char.IsDigit( c) || (c == '.') || (c == '+') || (c == '-'))
				{
					result.Append(c);
				}
			}
			return Double.Parse(result.ToString());
		}

		/// <summary>
		/// The HTML utilities in .NET fail to encode and decode certain fields found in
		/// some of the older HTML implementations.  This method resolves those issues
		/// in the source before sending it back for use with the HTML decoders.
		/// </summary>
		/// <param name="source">original phrase that must be fixed before using standard HTML parsing on it</param>
		/// <returns></returns>
		public static string fixHTMLEncoding(String source)
		{
			String result = source;
			// &nbsp; becomes the numeric form, and <br> is self-closed, so XML-based parsers
			// accept the text.
			result = result.Replace("&nbsp;","&#160;");
			result = result.Replace("<br>","<br/>");
			result = result.Replace("<BR>","<BR/>");
			return result;
		}

		/// <summary>
		/// Utility to decode a string from URL-style encoding, and playing
		/// nicely with + symbols and spaces, which is why this isn't a
		/// totally straight-forward URL decoding.
		/// 
		/// To have + signs decoded as spaces, call decodeString(source, true) instead.
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string decodeString(String source)
		{
			try
			{
				// The decoding logic was fine, but the byte array conversions
                // were leading string segments off at bad places in some corner cases.  
                // Original + signs are escaped before decoding so that they survive it.
                string escapedSource = source.Replace("+", "%2B");

                // restore original +'s that were encoded above.
                return HttpUtility.UrlDecode(escapedSource, SharedConstants.DEFAULT_ENCODING_ENUM).Replace("%2B", "+");
            }
			catch (Exception e) 
			{
				// On failure the input is returned unchanged rather than throwing.
				return source;
			}
		}

        /// <summary>
        /// Utility to decode a string from URL-style encoding, and playing
        /// nicely with + symbols and spaces, which is why this isn't a
        /// totally straight-forward URL decoding.
        /// </summary>
        /// <param name="source">source string to decode</param>
        /// <param name="ignoreSpaces">true if you want plain URL decoding, with plus signs decoded as spaces</param>
        /// <returns></returns>
        public static string decodeString(String source, bool ignoreSpaces) 
		{
            if (ignoreSpaces)
            {
                try
                {
                    // Plain decoding: here + becomes a space.
                    return HttpUtility.UrlDecode(source, SharedConstants.DEFAULT_ENCODING_ENUM);
                }
                catch (Exception e)
                {
                    return source;
                }                   
            } 
            else 
            {
                return decodeString(source);
            }
        }

		/// <summary>
		/// Utility to encode a string into URL ?arg=value style encoding.
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string encodeString(String source)
		{
			try
			{
				// On failure the original text is returned unencoded.
				return HttpUtility.UrlEncode(source, SharedConstants.DEFAULT_ENCODING_ENUM);
			}
			catch (Exception e) 
			{
				return source;
			}
		}


		/// <summary>
		/// Utility to read a value into a valid Java boolean.  
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool parseBoolean(String value)
		{
			if (value == null)
			{
				return false;
			}
			if (value.Length == 0)
			{
				return false;
			}
			if (String.Compare(value, "true", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return true;
			}
			if (String.Compare(value, "false", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return false;
			}
			// Numeric strings are true unless zero. Example: "2" is true, "0" is false, "1.5"
			// fails isNumeric and is false.
			if (isNumeric(value))
			{
				// Can throw for strings that pass isNumeric but are not valid numbers, such as "+"
				// or "1-".
				if (Double.Parse(value) != 0)
				{
					return true;
				}
			}
			return false;
		}


		/// <summary>
		/// We need to handle this value by itself because the value
		/// won't necessarily be coming through from a legal XML document.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static int parseInt(String value)
		{
			if (value == null)
			{
				return 0;
			}
			try
			{
				// Any unparsable or overflowing value gives 0, the same as the text "0".
				return Int32.Parse(value);
			}
			catch (Exception ex)
			{
				return 0;
			}
		}
	

		public static string readFromFile(System.IO.FileInfo file)
		{
			return File.ReadAllText(file.FullName);
		}

		public static string readFromFile(String filePath)
		{
			return File.ReadAllText(filePath);
		}

		public static string readFromStream(System.IO.Stream stream)
		{
			return readFromStream(stream, true);
		}

		public static string readFromStream(System.IO.Stream stream, bool withClose)
		{
			// Raw bytes are read through ReadBytes, so no length prefix is expected here, unlike
			// ReadString.
			NetworkBinaryReader reader = new NetworkBinaryReader(stream);
			String content = readFromReader(reader, withClose);
			if (withClose)
			{
				try 
				{
					reader.Close();
				}
				catch (Exception ex) 
				{} // Do nothing
			}
			return content;
		}

		public static string readFromReader(NetworkBinaryReader reader)
		{
			return readFromReader(reader, true);
		}
		
		public static string readFromReader(NetworkBinaryReader reader, bool withClose) 
		{
			int bufferSize = 8192;
			StringBuilder builder = new StringBuilder();
			// One stateful decoder is used for all chunks, so a multi-byte UTF-8 char split across
			// two 8 KB reads is still decoded correctly.
			Decoder decoder = Encoding.UTF8.GetDecoder();
			byte[] buffer = reader.ReadBytes(bufferSize);
			// An empty read marks end of stream.
			while (buffer.Length != 0)
			{
				char[] chars = new char[decoder.GetCharCount(buffer, 0, buffer.Length)];
				decoder.GetChars(buffer, 0, buffer.Length, chars, 0);
				builder.Append(chars);
				buffer = reader.ReadBytes(bufferSize);
			}
			if (withClose)
			{
				try 
				{
					reader.Close();
				}
				catch (Exception ex) 
				{} // Do nothing
			}
			return builder.ToString();
		}

		
		/// <summary>
		/// OS Independent capitalization of a source string.  "Sample" will come back
		/// as "Sample" even on the Mac OS.
		/// </summary>
		/// <param name="source">source string to capitalize</param>
		/// <returns></returns>
		public static string capitalize(String source)
		{
			if (source.Length > 1)
			{
				// Only the first char changes; the rest is kept as is. An empty string returns "".
				return Char.ToUpper(source[0]).ToString() + source.Substring(1);
			}
			else
			{
				return source.ToUpper();
			}
		}

		/// <summary>
		/// OS Independent conversion of a source string to CamelCase.  "Sample" will come back
		/// as "sample".
		/// 
		/// For simple lowercasing of strings, use the .toLower method
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string toCamelCase(string source)
		{
			if (source.Length > 1)
			{
				return Char.ToLower(source[0]).ToString() + source.Substring(1);
			}
			else
			{
				return source.ToLower();
			}
		}

		/// <summary>
		/// OS Independent conversion of a source string to Capitalized Case.  "sample" or
		/// "SAMPLE" will both come back as "Sample".
		/// 
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string toCapitalized(string source)
		{
			if (source.Length > 1)
			{
				// Unlike capitalize, the rest is lower-cased, so "SAMPLE" gives "Sample".
				return Char.ToUpper(source[0]).ToString() + source.Substring(1).ToLower();
			}
			else
			{
				return source.ToUpper();
			}
		}

		public static string toPlural(string source)
		{
			// Only the case of a trailing y is handled. Example: "entry" gives "entries" and "day"
			// gives "daies".
			if (source.EndsWith("y"))
			{
				return source.Substring(0, source.Length-1) + "ies";
			}
			else
			{
				return source + "s";
			}
		}

		/// <summary>
		/// Convert a String to a list of strings, splitting out any commas that
		/// populate the string.
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static string[] stringToList(string source)
		{
			if (String.IsNullOrEmpty(source))
			{
				return new string[0];
			}
			else if (source.IndexOf(';') >= 0)
			{
				return source.Split(";".ToCharArray());
			}
			else
			{
				// Empty items are kept: "a,,b" gives three entries.
				return source.Split(",".ToCharArray());
			}
		}

		public static bool isNumber(string s)
		{
			try
			{
				Double.Parse(s);
			}
			catch (Exception ex)
			{
				return false;
			}
			return true;
		}

		public static Int32 parseInteger(string s)
		{
			return Int32.Parse(s);
		}

		public static double parseDouble(string s)
		{
			return Double.Parse(s);
		}

		public static bool isNonEmpty(string s)
		{
			return !String.IsNullOrEmpty(s);
		}

		public static bool isNullOrEmptyOrWildcard(String s)
		{
			return ((s == null) || (s.Length == 0) || (s.Equals("*")));
		}

		public static bool areEquivalent(String s1, String s2)
		{
			if (s1 == null)
			{
				if (s2 == null)
				{
					return true;
				}
				return false;
			}

			if (s2 == null)
			{
				return false;
			}

			// Ordinal, case-sensitive comparison; two nulls count as equal.
			return s1.Equals(s2);
		}
	}
}
