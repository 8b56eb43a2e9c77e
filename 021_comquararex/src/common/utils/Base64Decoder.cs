using System;
using System.Linq;
using System.Text;
using System.IO;

namespace com.quararex.common.utils
{
    /// <summary>
    /// BASE64 decoder.
    /// </summary>
    /// <remarks>
    /// %%%%%%% RFC modifications  %%%%%%%
    /// This implementation support RFC-2045 to some extends.
    /// %%%%%%% RFC modifications  %%%%%%%
    /// </remarks>
    public class Base64Decoder
    {
        private static readonly int BUFFER_SIZE = 1024;

        private MemoryStream _inStream;
        private MemoryStream _outStream;
        private Boolean stringp;

        ///<summary> *
        ///	Returns one character.
        ///
        ///	@param buf byte array where the character is to be extracted
        ///	@param off offset of the character within byte array
        ///</summary>
        private int get1(byte[] buf, int off)
        {
            // Rebuilds the first output byte from 6-bit values: all six bits of the first and the
            // top two of the second. For "TWFu", 19 and 22 give (19 << 2) | 1 = 77.
            return (((buf[off] & 0x3f) << 2) | ((buf[off + 1] & 0x30) >> 4));
        }

        ///<summary> *
        ///	Returns one character.
        ///
        ///	@param buf byte array where the character is to be extracted
        ///	@param off offset of the character within byte array
        ///</summary>
        private int get2(byte[] buf, int off)
        {
            // Second byte: the low four bits of value two and the top four of value three. For
            // "TWFu", (6 << 4) | 1 = 97.
            return (((buf[off + 1] & 0xf) << 4) | ((buf[off + 2] & 0x3c) >> 2));
        }

        ///<summary> *
        ///	Returns one character.
        ///
        ///	@param buf byte array where the character is to be extracted
        ///	@param off offset of the character within byte array
        ///</summary>
        private int get3(byte[] buf, int off)
        {
            // Third byte: the low two bits of value three and all six of value four. For "TWFu",
            // (1 << 6) | 46 = 110.
            return (((buf[off + 2] & 0x3) << 6) | (buf[off + 3] & 0x3f));
        }

        /// <summary>
        /// Maps one ASCII code to its 6-bit value. '=' maps to 65, which is above any data value,
        /// so it can act as a padding sentinel. Every other character gives -1 and is skipped, so
        /// line breaks are dropped.
        /// </summary>
        private int check(int ch)
        {
            if ((ch >= 0x41) && (ch <= 0x5a))
            {
                // 'A' - 'Z'
                return (ch - 0x41);
            }
            else if ((ch >= 0x61) && (ch <= 0x7a))
            {
                // 'a' - 'z'
                return (ch - 0x61 + 26);
            }
            else if ((ch >= 0x30) && (ch <= 0x39))
            {
                // '0' - '9'
                return (ch - 0x30 + 52);
            }

            switch (ch)
            {
                case 0x2b: // '+'
                    return (62);
                case 0x2f: // '/'
                    return (63);
            }

            if (ch == 0x3d)
            { // '='
                return (65);
            }

            return (-1);
        }


        public void process()
        {
            byte[] buffer = new byte[BUFFER_SIZE];
            byte[] holder = new byte[4];

            int length = -1;
            int buffptr = 0;
            int holdcnt = 0;

            NetworkBinaryReader instream = new NetworkBinaryReader(_inStream);
            BinaryWriter outstream = new NetworkBinaryWriter(_outStream);

            // Reads always start at index buffptr, which is never changed from zero. A quad that
            // spans two reads is kept in holder and holdcnt instead.
            while ((length = instream.Read(buffer, buffptr, BUFFER_SIZE - buffptr)) > 0)
            {
                int ptr = 0;
                while (ptr < length)
                {
                    // collect the next 4 valid characters
                    while (holdcnt < 4 && ptr < length)
                    {
                        int value = check(buffer[ptr++]);
                        if (value >= 0)
                        {
                            holder[holdcnt++] = (byte)(value);
                        }
                    }

                    // the chunk continues in the next buffer
                    if (holdcnt < 4)
                    {
                        // Leaves the partial quad in holder so the next read can finish it.
                        break;
                    }

                    // check if we reached a padding marker
                    if (holder[2] == 65)
                    {
                        outstream.Write((byte)get1(holder, 0));
                        outstream.Flush();
                        return;
                    }
                    else if (holder[3] == 65)
                    {
                        outstream.Write((byte)get1(holder, 0));
                        outstream.Write((byte)get2(holder, 0));
                        outstream.Flush();
                        return;
                    }
                    else
                    {
                        outstream.Write((byte)get1(holder, 0));
                        outstream.Write((byte)get2(holder, 0));
                        outstream.Write((byte)get3(holder, 0));
                        holdcnt = 0;
                    }
                } // while
            } // while

            // Input ended partway through a quad. This also throws for unpadded input whose length
            // is not a multiple of four.
            if (holdcnt != 0)
            {
                throw new System.Exception("Invalid length.");
            }
            outstream.Flush();

        }

        ///<summary> * method that should be used if object is created as part of a String
        ///	processing method.
        ///
        ///	If object was not created as part of String(!), this method throws exception.
        ///  @return String - new decoded String object
        ///
        ///</summary>
        public String processString()
        {
            // Only the string and byte-array style constructors set stringp. The stream
            // constructors must call process() directly and read their own stream.
            if (!System.Convert.ToBoolean(stringp))
            {
                throw new Exception(this.GetType().FullName + "[processString]invalid call " +
                "(not a String)");
            }

            // IOException is swallowed, so a stream failure returns whatever was decoded up to
            // that point.
            try
            {
                process();
            }
            catch (System.IO.IOException)
            { }

            String ret;
            try
            {
                byte[] data = _outStream.ToArray();
                // ISO-8859-1 maps each byte to the char of the same code, so every byte value
                // survives the conversion unchanged.
                ret = Encoding.GetEncoding("ISO-8859-1").GetString(data);
            }
            catch (System.Exception)
            {
                throw new Exception(this.GetType().FullName + "[processString] Unable to convert" +
                "properly char to bytes");
            }

            return ret;
        }

        /// <summary>
        ///	method that should be used as object returned in byte array.
        ///	If object was not created as part of a String(!), this method throws exception.
        ///   @return array of bytes where each byte represents one char of original (!) String object.
        ///</summary>
        public byte[] processBytes()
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

            return _outStream.ToArray();
        }

        /*************************************************************
         * This constructor should be used for decoding of String object.
         ************************************************************/
        public Base64Decoder(String input)
        {
            byte[] str;
            try
            {
                // Base64 text is ASCII, and ISO-8859-1 turns each char into a single byte of the
                // same value.
                str = Encoding.GetEncoding("ISO-8859-1").GetBytes(input);
            }
            catch (System.Exception)
            {
                throw new Exception(this.GetType().FullName + "[Constructor] Unable to convert" +
                "properly char to bytes");
            }

            this.stringp = true;
            this._inStream = new System.IO.MemoryStream(str);
            this._outStream = new System.IO.MemoryStream();
        }

        /*************************************************************
         * Constructor used for binary input and output artifacts
         ************************************************************/
        public Base64Decoder(MemoryStream inStream, MemoryStream outStream)
        {
            _inStream = inStream;
            _outStream = outStream;
            this.stringp = false;
        }

        /*************************************************************
         * Use this constructor for decoding input string in
         * secure mode (low memory consumption)
         *
         * @param input  string request to be encoded
         * @param output OutputStream implementation
         ************************************************************/
        public Base64Decoder(String input, MemoryStream outStream)
        {
            byte[] str;
            try
            {
                str = Encoding.GetEncoding("ISO-8859-1").GetBytes(input);
            }
            catch (System.Exception)
            {
                throw new Exception(this.GetType().FullName + "[Constructor] Unable to convert" +
                "properly char to bytes");
            }

            this.stringp = true;
            this._inStream = new System.IO.MemoryStream(str);
            this._outStream = outStream;
            // This resets stringp to false, so processString and processBytes throw for this
            // constructor. Call process() and read outStream instead.
            this.stringp = false;
        }
    }
}
