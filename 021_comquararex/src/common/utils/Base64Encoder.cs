using System;
using System.Linq;
using System.Text;
using System.IO;

namespace com.quararex.common.utils
{
    /// <summary>
    /// RFC-2045 implementation of BASE64 encoding scheme used
    /// for remote invocation requests serialization for transporation
    /// or some where else.
    /// </summary>
    /// <remarks>
    /// %%%%%%% RFC modifications  %%%%%%%
    /// This implementation support RFC-2045 to some extends.
    /// Check: http://www.ietf.org/rfc/rfc2045.txt for more information.
    /// %%%%%%% RFC modifications  %%%%%%%
    /// </remarks>
    public class Base64Encoder
    {
        // buffer size
        private static readonly int BUFFER_SIZE = 1024;

        // character bank
        private static byte[] encoding =
        {
	   0x41, 0x42, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48,
	   0x49, 0x4a, 0x4b, 0x4c, 0x4d, 0x4e, 0x4f, 0x50,
	   0x51, 0x52, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58,
	   0x59, 0x5a, 0x61, 0x62, 0x63, 0x64, 0x65, 0x66,
	   0x67, 0x68, 0x69, 0x6a, 0x6b, 0x6c, 0x6d, 0x6e,
	   0x6f, 0x70, 0x71, 0x72, 0x73, 0x74, 0x75, 0x76,
	   0x77, 0x78, 0x79, 0x7a, 0x30, 0x31, 0x32, 0x33,
	   0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x2b, 0x2f,
	   0x3d
	};


        // input stream
        private MemoryStream _inStream;
        // output stream
        private MemoryStream _outStream;
        // flag whether this object was crated
        // as part of String
        private Boolean stringp;


        /// <summary>
        /// Returns encoded character index from the stream.
        /// @param buf byte array where the character is to be extracted
        /// @param off offset of the character within byte array
        /// </summary>
        private int get1(byte[] buf, int off)
        {
            // First 6-bit index is the top six bits of byte one. For "Man" (77, 97, 110): 77 >> 2
            // = 19, which is 'T'.
            return ((buf[off] & 0xfc) >> 2);
        }

        ///<summary> *
        ///	Returns encoded character index from the stream.
        ///
        ///	@param buf byte array where the character is to be extracted
        ///	@param off offset of the character within byte array
        ///</summary>
        private int get2(byte[] buf, int off)
        {
            // Second index: the low two bits of byte one and the high four of byte two. (1 << 4) |
            // 6 = 22, which is 'W'.
            return (((buf[off] & 0x3) << 4) | ((buf[off + 1] & 0xf0) >> 4));
        }

        ///<summary> *
        ///	Returns encoded character index from the stream.
        ///
        ///	@param buf byte array where the character is to be extracted
        ///	@param off offset of the character within byte array
        ///</summary>
        private int get3(byte[] buf, int off)
        {
            // Third index: the low four bits of byte two and the top two of byte three. (1 << 2) |
            // 1 = 5, which is 'F'.
            return (((buf[off + 1] & 0xf) << 2) | ((buf[off + 2] & 0xc0) >> 6));
        }

        ///<summary> *
        ///	Returns encoded character index from the stream.
        ///
        ///	@param buf byte array where the character is to be extracted
        ///	@param off offset of the character within byte array
        ///</summary>
        private int get4(byte[] buf, int off)
        {
            // Fourth index is the low six bits of byte three: 110 & 63 = 46, which is 'u'.
            return (buf[off + 2] & 0x3f);
        }

        /// <summary>
        /// main encoding process. Based on RFC, the following structure should be used.
        /// </summary>
        public void process()
        {
            // byte buffer used to read the stream
            byte[] buffer = new byte[BUFFER_SIZE];

            int length = -1;
            int bufferFirstIndex = 0;
            // ptr counts the characters written on the current output line and picks the wrap
            // position so lines stay at 76 characters.
            int ptr = 0;

            NetworkBinaryReader instream = new NetworkBinaryReader(_inStream);
            BinaryWriter outstream = new NetworkBinaryWriter(_outStream);

            // Reads start after the one or two bytes carried over from the previous pass, so a
            // 3-byte group split across reads stays whole.
            while ((length = instream.Read(buffer, bufferFirstIndex, BUFFER_SIZE - bufferFirstIndex)) > 0)
            {

                // chunk of 3 bytes for base64 processing may be
                // split between this and next buffer. Thus, leaving
                // whats left for next round...
                if (length + bufferFirstIndex >= 3)
                {
                    // Counts the carried bytes together with the new ones so the loop covers both
                    // from index 0.
                    length += bufferFirstIndex;
                    bufferFirstIndex = 0;

                    // break incomming base64 encoded stream
                    // from 3 bytes into 4byte chunk
                    for (; bufferFirstIndex + 3 <= length; bufferFirstIndex += 3)
                    {

                        // convert 3byte chunk
                        // into 4 byte chunk
                        int chunk1 = get1(buffer, bufferFirstIndex);
                        int chunk2 = get2(buffer, bufferFirstIndex);
                        int chunk3 = get3(buffer, bufferFirstIndex);
                        int chunk4 = get4(buffer, bufferFirstIndex);

                        // output encoded chunk...
                        switch (ptr)
                        {
                            // With 73 characters already on the line, three more reach 76, so the
                            // newline goes before the fourth character. Each of these cases
                            // restarts ptr with the count left on the new line.
                            case 73:
                                // the case of uncomplete
                                // first line (was 75)
                                outstream.Write(encoding[chunk1]);
                                outstream.Write(encoding[chunk2]);
                                outstream.Write(encoding[chunk3]);
                                outstream.Write('\n'); // next line
                                outstream.Write(encoding[chunk4]);
                                ptr = 1;
                                break;

                            // At 74 on the line, two characters fill it and two start the next
                            // line.
                            case 74:
                                // the case of uncompleted first line (was 75)
                                outstream.Write(encoding[chunk1]);
                                outstream.Write(encoding[chunk2]);
                                outstream.Write('\n'); // next line
                                outstream.Write(encoding[chunk3]);
                                outstream.Write(encoding[chunk4]);
                                ptr = 2;
                                break;

                            // At 75 on the line, one character fills it and three start the next
                            // line.
                            case 75:
                                // the case of uncompleted first line (was 75)
                                outstream.Write(encoding[chunk1]);
                                outstream.Write('\n'); // next line
                                outstream.Write(encoding[chunk2]);
                                outstream.Write(encoding[chunk3]);
                                outstream.Write(encoding[chunk4]);
                                ptr = 3;
                                break;

                            // The line is full, so the newline goes first and all four characters
                            // start the next line.
                            case 76:
                                // the case of at the end of the line :)
                                outstream.Write('\n'); // next line
                                outstream.Write(encoding[chunk1]);
                                outstream.Write(encoding[chunk2]);
                                outstream.Write(encoding[chunk3]);
                                outstream.Write(encoding[chunk4]);
                                ptr = 4;
                                break;

                            // ptr grows by 4 from 0, so it only reaches multiples of four and hits
                            // 76 here. The 73 to 75 cases are never reached from this path.
                            default:
                                outstream.Write(encoding[chunk1]);
                                outstream.Write(encoding[chunk2]);
                                outstream.Write(encoding[chunk3]);
                                outstream.Write(encoding[chunk4]);
                                ptr += 4;
                                break;
                        }
                    } // for

                    // iterate thru the bytes and and move what did not fit into
                    // 3byte chunk at the beginning of the stream...
                    for (int i = 0; i < 3; i++)
                    {
                        // Moves the 0 to 2 leftover bytes to the front and zero-fills the rest.
                        // get2 and get3 read one byte past the leftover at the end, so the zeros
                        // give clean padding bits.
                        buffer[i] = (byte)((i < length - bufferFirstIndex) ?
                              buffer[bufferFirstIndex + i] : 0);
                    }

                    // From here on bufferFirstIndex means the count of carried bytes, not a
                    // position in the buffer.
                    bufferFirstIndex = length - bufferFirstIndex;

                }
                else
                {
                    // Fewer than three bytes in total, so they are kept in place and the next read
                    // appends after them.
                    bufferFirstIndex += length;
                } // else
            } // while (...)

            // output padding characters...
            switch (bufferFirstIndex)
            {
                // One leftover byte gives two characters and "==". For "M" (77): indexes 19 and 16
                // give "TQ==".
                case 1:
                    // output padding...
                    outstream.Write(encoding[get1(buffer, 0)]);
                    outstream.Write(encoding[get2(buffer, 0)]);
                    outstream.Write('=');
                    outstream.Write('=');
                    break;

                // Two leftover bytes give three characters and "=". For "Ma": "TWE=".
                case 2:
                    // output padding...
                    outstream.Write(encoding[get1(buffer, 0)]);
                    outstream.Write(encoding[get2(buffer, 0)]);
                    outstream.Write(encoding[get3(buffer, 0)]);
                    outstream.Write('=');
                    break;
            } // switch

        }

        /// <summary>
        /// method that should be used if output stream is String
        /// useful for debugging purposes.
        /// Eventually, application will call String processString()
        /// method to receive encoded representation of String object.
        ///	@return input String encoded in BASE64 format
        /// </summary>
        public String processString()
        {
            if (!System.Convert.ToBoolean(stringp))
            {
                throw new Exception(this.GetType().FullName + "[processString]invalid call " +
                "(not a String)");
            }

            try
            {
                process();
            }
            catch (System.IO.IOException)
            { }

            byte[] data = _outStream.ToArray();
            return Encoding.GetEncoding("ISO-8859-1").GetString(data);
        }


        /*********************************************************************
         * Constructor to be used when Strings are sent
         * string input.
         ********************************************************************/
        public Base64Encoder(string input)
        {
            byte[] str;
            try
            {
                str = Encoding.GetEncoding("ISO-8859-1").GetBytes(input);
            }
            catch (System.Exception)
            {
                throw new Exception(this.GetType().FullName + "[Constructor] Unable to convert " +
                "properly char to bytes");
            }

            this.stringp = true;
            this._inStream = new System.IO.MemoryStream(str);
            this._outStream = new System.IO.MemoryStream();
        }

        /*********************************************************************
         * Constructor to be used when Strings are sent in string input with a
         * specified charset. Supports encoding to arbitrary characters.
         *
         * @param input   a String to be serialized and encoded with Base64
         * @param charset name of charset to be used to convert String into bytes
         ********************************************************************/
        public Base64Encoder(string input, string charset)
        {
            byte[] str;
            try
            {
                Encoding enc;
                // A null or empty charset falls back to ISO-8859-1, the same as the
                // single-argument constructor.
                if (string.IsNullOrEmpty(charset))
                    enc = Encoding.GetEncoding("ISO-8859-1");
                else
                    enc = Encoding.GetEncoding(charset);
                str = enc.GetBytes(input);
            }
            catch (System.Exception)
            {
                throw new Exception(this.GetType().FullName + "[Constructor] Unable to convert " +
                "properly char to bytes");
            }

            this.stringp = true;
            this._inStream = new System.IO.MemoryStream(str);
            this._outStream = new System.IO.MemoryStream();
        }

        /*********************************************************************
         * Constructor to be bytes representing binary content
         ********************************************************************/
        public Base64Encoder(byte[] bytes)
        {
            // Byte input also sets stringp, so processString can return the encoded text.
            this.stringp = true;
            this._inStream = new System.IO.MemoryStream(bytes);
            this._outStream = new System.IO.MemoryStream();
        }

        /*********************************************************************
         * constructor to be used with secure stream invocation requests
         * @param inStream binary byte array input stream
         * @param outStream outStream where base64 encoded bytes will be sent
         ******************************************************************/
        public Base64Encoder(System.IO.MemoryStream inStream, MemoryStream outStream)
        {
            _inStream = inStream;
            _outStream = outStream;
            this.stringp = false;
        }

        /// <summary>
        /// Constructor used when String have to be encoded to Base64
        /// standard format.
        /// </summary>
        /// <param name="inStream"></param>
        public Base64Encoder(System.IO.MemoryStream inStream)
        {
            _inStream = inStream;
            _outStream = new System.IO.MemoryStream();
            this.stringp = true;
        }
    }
}
