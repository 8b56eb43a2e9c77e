/*
 * Adapts a COM IStream to System.IO.Stream and adds readers and writers for a tokenized binary
 * format built on top of it. AttachTo must be called before any other member that touches the
 * stream, and Close releases that COM object and clears the reference. Primitive helpers such as
 * ReadI4 and WriteR8 move fixed-size values through BitConverter in machine byte order. The token
 * methods prefix each value with a 2-byte type code, and each Write…Token has a matching
 * Read…Token that switches on that code. Objects are either streamed inline after a 16-byte CLSID,
 * or stored in a named child storage whose contents stream they serialise themselves into through
 * IOleSerializable.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Win32.Storage
{
    /// <summary>
    /// Stream on an IStream COM object.
    /// </summary>
    public class OleStream : System.IO.Stream
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public OleStream()
        {
        }

        #region Stream members

        /// <summary>
        /// True always.
        /// </summary>
        public override bool CanRead
        {
            // All three capabilities are reported true unconditionally, even before AttachTo or
            // after Close.
            get { return true; }
        }

        /// <summary>
        /// True always.
        /// </summary>
        public override bool CanSeek
        {
            get { return true; }
        }

        /// <summary>
        /// True always.
        /// </summary>
        public override bool CanWrite
        {
            get { return true; }
        }

        /// <summary>
        /// Size of the OleStream.
        /// </summary>
        public override long Length
        {
            get
            {
                System.Runtime.InteropServices.ComTypes.STATSTG statstg;

                // STATFLAG_NONAME tells Stat not to allocate the name string, so nothing has to be
                // freed; only cbSize is used.
                COMStream.Stat(out statstg, (int)NativeMethods.STATFLAG.STATFLAG_NONAME);
                //statstg.cbSize is a long describing the length of the stream in bytes
                return statstg.cbSize;
            }
        }

        /// <summary>
        /// Gets or sets absolute position in stream.
        /// </summary>
        public override long Position
        {
            // Seeking by zero from the current position returns the position without moving it.
            get { return Seek(0, System.IO.SeekOrigin.Current); }
            set { this.Seek(value, System.IO.SeekOrigin.Begin); }
        }

        /// <summary>
        /// Access to the raw COM stream.
        /// </summary>
        protected System.Runtime.InteropServices.ComTypes.IStream COMStream { get; set; }
        #endregion

        #region Read native data types
        /// <summary>
        /// Read some bytes and return the buffer.
        /// </summary>
        /// <param name="count"></param>
        /// <param name="bytesread"></param>
        /// <returns></returns>
        public byte[] Read(int count, out int bytesread)
        {
            // Create buffer
            byte[] buffer;
            // Allocate returns values
            buffer = new byte[count];
            // The returned array is always count bytes long even when fewer bytes were read, so
            // callers must rely on bytesread; bytes past it stay zero.
            bytesread = 0;

            int read = 0;
            unsafe
            {
                // A stack local needs no pinning, so its address can be handed to COM, which
                // writes the number of bytes read through it.
                int* intPtr = &read;
                COMStream.Read(buffer, count, (IntPtr)intPtr);
                // Return bytes
                bytesread = read;
            }
            return buffer;
        }

        /// <summary>
        /// Read into buffer, may read fewer bytes
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public int Read(byte[] buffer, int count)
        {
            // A count of -1, or one larger than the buffer, is clamped to the buffer length: a
            // 16-byte buffer with count 20 reads at most 16 bytes.
            if (count == -1 || count > buffer.GetLength(0))
            {
                count = buffer.GetLength(0);
            }
            int bytesread = 0;
            int read = 100;
            unsafe
            {
                int* intPtr = &read;
                COMStream.Read(buffer, count, (IntPtr)intPtr);
                // Return bytes
                bytesread = read;
            }
            // The value is whatever COM stored through the pointer; a read that hits the end of
            // the stream returns less than count.
            return bytesread;
        }

        /// <summary>
        /// Write all, return number of bytes written.
        /// Use the non-overloaded method Write (byte[] d, int byteswritten) for
        /// error detection.
        /// </summary>
        /// <param name="buffer">Source data</param>
        /// <returns>Number of bytes written</returns>
        public int Write(byte[] buffer)
        {
            int byteswritten;
            unsafe
            {
                int* intPtr = &byteswritten;
                // The whole buffer is offered, and the return value is what the COM stream reports
                // as accepted.
                COMStream.Write(buffer, buffer.Length, (IntPtr)intPtr);
            }
            return byteswritten;
        }

        /// <summary>
        /// Write count bytes. The stream might accept less bytes, check bytesWritten
        /// </summary>
        /// <param name="buffer">Source data</param>
        /// <param name="count">Number of bytes to write</param>
        /// <returns>Number of bytes written</returns>
        public int Write(byte[] buffer, int count)
        {
            int byteswritten;
            unsafe
            {
                int* intPtr = &byteswritten;
                // Bytes are taken from the start of the buffer; the overridden Write(buffer,
                // offset, count) forwards here only for offset 0.
                COMStream.Write(buffer, count, (IntPtr)intPtr);
            }
            return byteswritten;
        }

        /// <summary>
        /// Set stream position to a new value and return the new position.
        /// </summary>
        /// <param name="offset">Stream offset</param>
        /// <param name="seekOrigin">Meaning depends on flags</param>
        /// <returns>New stream position</returns>
        public override long Seek(long offset, System.IO.SeekOrigin seekOrigin)
        {
            long start = 0;
            unsafe
            {
                long* pStart = &start;
                // The new absolute position comes back through pStart; an undefined SeekOrigin
                // value matches no case, performs no seek and returns 0.
                switch (seekOrigin)
                {
                    case System.IO.SeekOrigin.End:
                        COMStream.Seek(offset, (int)NativeMethods.STREAM_SEEK.STREAM_SEEK_END, (IntPtr)pStart);
                        break;
                    case System.IO.SeekOrigin.Begin:
                        COMStream.Seek(offset, (int)NativeMethods.STREAM_SEEK.STREAM_SEEK_SET, (IntPtr)pStart);
                        break;
                    case System.IO.SeekOrigin.Current:
                        COMStream.Seek(offset, (int)NativeMethods.STREAM_SEEK.STREAM_SEEK_CUR, (IntPtr)pStart);
                        break;
                }
            }
            return start;
        }

        /// <summary>
        /// Attach stream to a COM base stream like IStream
        /// </summary>
        /// <param name="comStream">COM IStream object</param>
        public void AttachTo(System.Runtime.InteropServices.ComTypes.IStream comStream)
        {
            // Ownership passes to this instance, and Close later releases this COM object.
            COMStream = comStream;
        }

        /// <summary>
        /// Read I2 Integer (16 bit integer)
        /// </summary>
        /// <returns>16 bit signed integer</returns>
        public Int16 ReadI2()
        {
            // Allocate buffer
            byte[] buffer = new byte[2];
            // A short read leaves the unread bytes of the fresh buffer at zero, so a value cut off
            // by the end of the stream decodes as if zero-padded; the other fixed-size readers
            // behave the same way.
            Read(buffer, 2);
            // Get object from bytes
            return BitConverter.ToInt16(buffer, 0);
        }

        /// <summary>
        /// Read bool (as I2)
        /// </summary>
        /// <returns>Bool</returns>
        public bool ReadBool()
        {
            byte[] buffer = new byte[2];
            Read(buffer, 2);
            // ToBoolean looks only at the first byte, so any non-zero value is true; the FF FF
            // pattern written by WriteBool reads back as true.
            return BitConverter.ToBoolean(buffer, 0);
        }

        /// <summary>
        /// Read  R8 (aka System.Double)
        /// </summary>
        /// <returns>Double value</returns>
        public double ReadR8()
        {
            byte[] buffer = new byte[8];
            Read(buffer, 8);
            return BitConverter.ToDouble(buffer, 0);
        }

        /// <summary>
        /// Reads a CLSID object. Returns the CLSID as string.
        /// </summary>
        /// <returns>CLSID as string</returns>
        public string ReadCLSID()
        {
            // Allocate buffer
            byte[] buffer = new byte[16];
            Read(buffer, 16);
            // Check for NULL id
            bool isNull = true;
            // The loop stops at the first non-zero byte; isNull stays true only when all 16 bytes
            // are zero.
            for (int i = 0; isNull && i < 16; i++)
            {
                isNull = buffer[i] == 0;
            }

            // Avoid NULL result, because assemblies are often loaded per CLSID
            Guid guid = new Guid(buffer);
            // A non-null result is the GUID in its standard hyphenated string form, which
            // ReadSerializedObject parses back into a Guid.
            if (!isNull)
            {
                return guid.ToString();
            }
            return null;
        }

        /// <summary>
        /// Read an OLE serialized object as CLSID and create the object.
        /// </summary>
        /// <returns></returns>
        public object ReadSerializedObject()
        {
            // The ole metafile format requires us to create a new object with
            // the given CLSID;
            string clsid = this.ReadCLSID();
            // An all-zero CLSID ends the object here with only 16 bytes consumed; this is how the
            // token written by WriteObjectNULLToken reads back.
            if (clsid == null)
            {
                return null;
            }
            // Convert string to CLSID and create a .Net object
            Guid guid = new Guid(clsid);
            // GetTypeFromCLSID looks the class up by its COM registration; failures in the
            // creation below are caught and leave result null.
            Type type = Type.GetTypeFromCLSID(guid);

            // Use the generic Object class for CreateInstance, because our type cast does not
            // work with ordinary .Net 2.0 objects like OleStream.
            NativeMethods.IPersistStream persist = null;
            object result = null;
            try
            {
                result = Activator.CreateInstance(type);
                persist = result as NativeMethods.IPersistStream;
            }
            catch
            {
            }

            // We can read from our IStream object directly
            // In fact this approach enables us to read
            // from custom OleStream derived objects
            long position1 = 0;
            long position2 = 0;
            // Only an object implementing IPersistStream reads its state, straight from the
            // underlying COM stream, leaving the position after its data. Otherwise the created
            // object, or null, is returned with nothing read past the CLSID.
            if (persist != null)
            {
                // Object supports IPersistStream
                unsafe
                {
                    long* pPos1 = &position1;
                    COMStream.Seek(0, (int)NativeMethods.STREAM_SEEK.STREAM_SEEK_CUR, (IntPtr)pPos1);
                    persist.Load(COMStream);
                    long* pPos2 = &position2;
                    COMStream.Seek(0, (int)NativeMethods.STREAM_SEEK.STREAM_SEEK_CUR, (IntPtr)pPos2);
                }
            }
            return result;
        }


        /// <summary>
        /// Read an I4 value (32 bit integer)
        /// </summary>
        /// <returns>32 bit signed integer</returns>
        public Int32 ReadI4()
        {
            // Allocate buffer
            byte[] buffer = new byte[4];
            Read(buffer, 4);
            // Get from bytes
            return BitConverter.ToInt32(buffer, 0);
        }

        /// <summary>
        /// Read an UI4 value (32 bit unsigned integer)
        /// </summary>
        /// <returns>32 bit unsigned integer</returns>
        public UInt32 ReadUI4()
        {
            // Allocate buffer
            byte[] buffer = new byte[4];
            Read(buffer, 4);
            // Get from bytes
            return BitConverter.ToUInt32(buffer, 0);
        }

        /// <summary>
        /// Write an Integer (I2) value into the stream.
        /// </summary>
        /// <param name="i2">Value to write</param>
        /// <returns>Number of bytes written</returns>
        public int WriteI2(Int16 i2)
        {
            // Returns 2 when the COM stream accepts both bytes; the other primitive writers
            // likewise return 4, 8 or 16.
            return Write(BitConverter.GetBytes(i2));
        }

        /// <summary>
        /// Write an Integer (I2) / bool value into the stream.
        /// </summary>
        /// <param name="b">Value to write</param>
        /// <returns>Number of bytes written</returns>
        public int WriteBool(bool b)
        {
            // True is stored as -1, bytes FF FF, and false as 0; both take two bytes, matching the
            // 2-byte read in ReadBool.
            short value = (short)(b ? -1 : 0);
            return Write(BitConverter.GetBytes(value));
        } // WriteBool()

        /// <summary>
        /// Writes an R8 Value into the stream.
        /// </summary>
        /// <param name="d">Value to write.</param>
        /// <returns>Number of bytes written</returns>
        public int WriteR8(double d)
        {
            return Write(BitConverter.GetBytes(d));
        } // WriteR8()

        /// <summary>
        /// Writes a CLSID into the stream.
        /// </summary>
        /// <param name="guid">CLSID (Guid) to write</param>
        /// <returns>Number of written bytes</returns>
        public int WriteCLSID(Guid guid)
        {
            // ToByteArray produces the byte order that new Guid(byte[]) in ReadCLSID expects, so a
            // written CLSID reads back unchanged.
            return Write(guid.ToByteArray());
        } // WriteCLSID()

        /// <summary>
        /// Writes an I4 Value into the stream.
        /// </summary>
        /// <param name="i4">Value to write.</param>
        /// <returns>Number of bytes written</returns>
        public int WriteI4(int i4)
        {
            return Write(BitConverter.GetBytes(i4));
        } // WriteI4()

        /// <summary>
        /// Write an OLE Serialized object.
        /// </summary>
        /// <param name="obj">Any object being serialized.</param>
        /// <returns>Number of bytes written</returns>
        public int WriteObject(object obj)
        {
            Guid guid;

            int written = 0;
            Interfaces.IGetPersistenceGuid p = obj as Interfaces.IGetPersistenceGuid;

            if (p != null)
            {
                guid = p.GetGuid();
            }
            else
            {
                // Objects without IGetPersistenceGuid get the empty GUID, which
                // ReadSerializedObject reads back as null.
                guid = Guid.Empty;
            }
            written += WriteCLSID(guid);

            IOleSerializable s = obj as IOleSerializable;
            if (s != null)
            {
                // The object writes its own data after the CLSID, but the count returned by
                // WriteObject covers only the 16 CLSID bytes.
                s.WriteToOleStream(this, null);
            }
            return written;
        } // WriteObject()
        #endregion

        #region Read windows tokenized values
        /// <summary>
        /// Read an integer token (VARTYPE encoded with I2 followed by
        /// type-encoded integer data).
        /// </summary>
        /// <returns></returns>
        public int ReadIntegerToken()
        {
            int value = 0;

            // For VARIANT object encoding, we need a 16 bit code
            // of VARTYPE, followed by the corresponding value
            Int16 varType = this.ReadI2();

            // The 2-byte type code has already been consumed, and each case reads exactly the
            // payload that the matching writer produced.
            switch (varType)
            {
                case 8:      // PTypeWrapper.VariantInput.VarType.VT_BSTR:
                    string s = ReadBSTR();
                    try
                    {
                        // Int32.TryParse uses the current culture and leaves value at 0 when the
                        // text is not a whole number, so "12.5" gives 0.
                        Int32.TryParse(s, out value);
                    }
                    catch
                    {
                        value = 0;
                    }
                    break;
                case 0:      // PTypeWrapper.VariantInput.VarType.VT_EMPTY:
                    value = 0;
                    break;
                case 3:      // PTypeWrapper.VariantInput.VarType.VT_I4:
                    value = ReadI4();
                    break;
                case 11:     // PTypeWrapper.VariantInput.VarType.VT_BOOL:
                    // True maps to -1 here, whereas ReadR8Token maps it to 1.
                    if (ReadBool())
                        value = -1;
                    else
                        value = 0;
                    break;
                case 5:      // PTypeWrapper.VariantInput.VarType.VT_R8:
                case 7:      // PTypeWrapper.VariantInput.VarType.VT_DATE:
                    // The cast truncates toward zero: 2.9 becomes 2 and -2.9 becomes -2; a date
                    // token yields its whole OLE automation day count.
                    value = (int)ReadR8();
                    break;
                case 9:      // PTypeWrapper.VariantInput.VarType.VT_DISPATCH:
                case 13:     // PTypeWrapper.VariantInput.VarType.VT_UNKNOWN:
                    // Skip this object
                    this.ReadSerializedObject();
                    // The object is read only so that the stream moves past it; its value is
                    // discarded.
                    value = 0;
                    break;
                case 2:      // PTypeWrapper.VariantInput.VarType.VT_I2:
                    value = ReadI2();
                    break;
                case 1023:   // PTypeWrapper.VariantInput.VarType.VT_BYREF | PTypeWrapper.VariantInput.VarType.VT_VARIANT:
                    value = ReadI2();
                    break;
                default:
                    // An unknown code throws after only its two bytes were read, leaving the
                    // stream before the payload.
                    throw new InvalidCastException("Unexpected VARTYPE");
            }
            return value;
        }

        /// <summary>
        /// Read an R8 token (VARTYPE encoded with I2 followed by
        /// type-encoded double precision floating point data).
        /// </summary>
        /// <returns></returns>
        public double ReadR8Token()
        {
            double value = 0;

            // For VARIANT object encoding, we need a 16 bit code
            // of VARTYPE, followed by the corresponding value
            Int16 varType = this.ReadI2();

            switch (varType)
            {
                case 8:      // PTypeWrapper.VariantInput.VarType.VT_BSTR:
                    string s = ReadBSTR();
                    try
                    {
                        // Invariant culture with NumberStyles.Any accepts forms such as "1,234.5"
                        // or " 1e3 "; text that cannot be parsed leaves value at 0.
                        Double.TryParse(s, System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture, out value);
                    }
                    catch
                    {
                        value = 0;
                    }
                    break;
                case 0:      // PTypeWrapper.VariantInput.VarType.VT_EMPTY:
                    value = 0;
                    break;
                case 3:      // PTypeWrapper.VariantInput.VarType.VT_I4:
                    value = ReadI4();
                    break;
                case 11:     // PTypeWrapper.VariantInput.VarType.VT_BOOL:
                    // Booleans become 1 or 0.
                    value = ReadBool() ? 1 : 0;
                    break;
                case 5:      // PTypeWrapper.VariantInput.VarType.VT_R8:
                case 7:      // PTypeWrapper.VariantInput.VarType.VT_DATE:
                    value = ReadR8();
                    break;
                case 9:      // PTypeWrapper.VariantInput.VarType.VT_DISPATCH:
                case 13:     // PTypeWrapper.VariantInput.VarType.VT_UNKNOWN:
                    // Skip this object
                    this.ReadSerializedObject();
                    value = 0;
                    break;
                case 2:      // PTypeWrapper.VariantInput.VarType.VT_I2:
                    value = ReadI2();
                    break;
                case 1023:   // PTypeWrapper.VariantInput.VarType.VT_BYREF | PTypeWrapper.VariantInput.VarType.VT_VARIANT:
                    value = ReadI2();
                    break;
                default:
                    throw new InvalidCastException("ReadR8Token: Unexepected VARTYPE");
            }
            return value;
        }  // ReadR8Token()

        /// <summary>
        /// Read an string token (VARTYPE encoded with I2 followed by
        /// type-encoded string as BSTR).
        /// </summary>
        /// <returns></returns>
        public string ReadStringToken()
        {
            string value = null;

            // For VARIANT object encoding, we need a 16 bit code
            // of VARTYPE, followed by the corresponding value
            Int16 varType = this.ReadI2();

            // VT_EMPTY yields null, so a null or empty string written by WriteStringToken reads
            // back as null, not as an empty string.
            switch (varType)
            {
                case 8:      // PTypeWrapper.VariantInput.VarType.VT_BSTR:
                    value = ReadBSTR();
                    break;
                case 3:      // PTypeWrapper.VariantInput.VarType.VT_I4:
                    // Numbers are formatted with the current culture, and a bool becomes "True" or
                    // "False".
                    value = ReadI4().ToString();
                    break;
                case 2:      // PTypeWrapper.VariantInput.VarType.VT_I2:
                    value = ReadI2().ToString();
                    break;
                case 11:     // PTypeWrapper.VariantInput.VarType.VT_BOOL:
                    value = ReadBool().ToString();
                    break;
                default:
                    throw new InvalidCastException("Unexepected VARTYPE");
                // The position of default in the switch does not matter: case 0 is still matched
                // and leaves value null.
                case 0:      // PTypeWrapper.VariantInput.VarType.VT_EMPTY:
                    break;
            }
            return value;
        } // ReadStringToken()

        /// <summary>
        /// Read an binary token (VARTYPE encoded with I2 followed by
        /// type-encoded binary block i04 + size).
        /// </summary>
        /// <returns></returns>
        public byte[] ReadBinaryToken()
        {
            // Throws InvalidCastException when the token is not a blob, for example a BSTR token
            // yields a string; an empty token returns null.
            return ((byte[])this.ReadObjectToken());
        } // ReadBinaryToken()

        /// <summary>
        /// Read an object token (VARTYPE+Value)
        /// </summary>
        /// <returns></returns>
        public object ReadObjectToken()
        {
            Int64 count = 0;
            object value = null;
            // For VARIANT object encoding, we need a 16 bit code
            // of VARTYPE, followed by the corresponding value
            Int16 varType = this.ReadI2();

            switch (varType)
            {
                case 8:      // PTypeWrapper.VariantInput.VarType.VT_BSTR:
                    value = ReadBSTR();
                    break;

                case 19:     // PTypeWrapper.VariantInput.VarType.VT_UI4:
                    value = ReadUI4();
                    break;

                case 3:      // PTypeWrapper.VariantInput.VarType.VT_I4:
                    // The I4 value passes through the Int64 local, so callers receive a boxed
                    // long, not an int; an I2 token comes back as a boxed short.
                    count = ReadI4();
                    value = count;
                    break;

                case 2:      // PTypeWrapper.VariantInput.VarType.VT_I2:
                    varType = ReadI2();
                    value = varType;
                    break;

                case 7:      // PTypeWrapper.VariantInput.VarType.VT_DATE:
                    // The stored double is an OLE automation date, the inverse of the ToOADate
                    // call in WriteDateTimeToken.
                    DateTime datetime = DateTime.FromOADate(ReadR8());
                    value = datetime;
                    break;

                case 5:      // PTypeWrapper.VariantInput.VarType.VT_R8
                    value = ReadR8();
                    break;

                case 11:     // PTypeWrapper.VariantInput.VarType.VT_BOOL
                    value = ReadBool();
                    break;

                case 69: // Stored Object
                    // Only the child storage name is returned; the object stays in the storage and
                    // is read by the overload that takes an OleStorage.
                    value = ReadBSTR();		// name
                    break;

                case 65:     // PTypeWrapper.VariantInput.VarType.VT_BLOB
                    // A blob is an I4 byte count followed by that many bytes; the returned array
                    // always has the declared length even if fewer bytes were available.
                    count = ReadI4();
                    int readbytes = -1;
                    { byte[] data = this.Read((int)count, out readbytes); value = data; }
                    break;

                case 0:      // PTypeWrapper.VariantInput.VarType.VT_EMPTY
                    value = null;
                    break;

                case 9:      // PTypeWrapper.VariantInput.VarType.VT_DISPATCH
                case 13:     // PTypeWrapper.VariantInput.VarType.VT_UNKNOWN
                    // Yields the created object, or null for an all-zero CLSID or a failed
                    // creation.
                    value = ReadSerializedObject();
                    break;
                default:
                    throw new InvalidCastException("Unexepected VARTYPE");
            }
            return value;
        }  // ReadObjectToken()

        /// <summary>
        /// Write an object token VARIANT where possible.
        /// Allowed objects: string, int, long, double, DateTime
        /// </summary>
        /// <param name="obj">Object to write</param>
        /// <returns></returns>
        public int WriteObjectToken(object obj)
        {
            int written = 0;
            if (obj == null)
            {
                written = WriteEmptyToken();
            }
            else if (obj is string)
            {
                written = WriteStringToken((string)obj);
            }
            else if (obj is int)
            {
                written = WriteIntegerToken((int)obj);
            }
            else if (obj is Int64)
            {
                // An Int64 is narrowed to int and written as an I4 token.
                written = WriteIntegerToken((int)((Int64)obj));
            }
            else if (obj is double)
            {
                written = WriteDoubleToken((double)obj);
            }
            else if (obj is DateTime)
            {
                written = WriteDateTimeToken((DateTime)obj);
            }
            else
            {
                // Bool and any other type not listed above are written as an empty token, which
                // reads back as null; a bool needs WriteBoolToken.
                written = WriteEmptyToken();
            }

            return written;
        }  // WriteObjectToken()

        /// <summary>
        /// Read an object token using the Storage context
        /// </summary>
        /// <param name="refobj">Existing object to be loaded from stream</param>
        /// <param name="stgParent">Storage context for reading child objects</param>
        /// <returns>Loaded object or given refobj</returns>
        public object ReadObjectToken(object refobj, OleStorage stgParent)
        {
            // The caller's object is filled in place and returned itself; this overload never
            // creates a new object.
            object obj = refobj;

            // For reading from a stream we need an OleSerializable object...
            Storage.IOleSerializable oser = null;
            if (refobj != null)
            {
                oser = refobj as IOleSerializable;
            }

            // For VARIANT object encoding, we need a 16 bit code
            // of VARTYPE, followed by the corresponding value
            Int16 varType = this.ReadI2();

            switch (varType)
            {
                case 9:      // PTypeWrapper.VariantInput.VarType.VT_DISPATCH
                case 13:     // PTypeWrapper.VariantInput.VarType.VT_UNKNOWN
                    // Read CLSID
                    String clsid = this.ReadCLSID();
                    // An all-zero CLSID means nothing follows, so refobj is returned as it was
                    // passed.
                    if (clsid != null)
                    {
                        // Tell the serializable object to read from the current stream
                        if (oser != null)
                        {
                            // The object reads its data from this stream straight after the CLSID,
                            // with no storage context.
                            oser.ReadFromOleStream(this, null);
                        }
                        else
                        {
                            // We will not create new objects from scratch
                            // because we don't have a CreateInstance(Guid) and AddRef yet
                            // While this is not overly complicated to add, we don't have a
                            // need right now.  The Automation structure is non-vital
                            // - it just sticks objects together to ensure some dependency
                            // structure that we ignore anyway.
                            throw new NotSupportedException("No creation of serialized objects");
                        }
                    }
                    break;
                case 69:
                    string objName = ReadBSTR();
                    // stgParent must be the storage that holds the child named in the token; both
                    // the child storage and its stream are disposed when reading ends.
                    using (OleStorage substg = stgParent.OpenChildStorage(objName))
                    {
                        using (OleStream stream = substg.OpenChildStream("contents"))
                        {
                            // Tell the serializable object to read from the current stream
                            if (oser != null)
                            {
                                // The child storage is passed along so the object can open its own
                                // nested children.
                                oser.ReadFromOleStream(stream, substg);
                            }
                            else
                            {
                                // We will not create new objects from scratch
                                // because we don't have a CreateInstance(Guid) and AddRef yet
                                // While this is not overly complicated to add, we don't have a
                                // need right now.  The Automation structure is non-vital
                                // - it just sticks objects together to ensure some dependency
                                // structure that we ignore anyway.
                                throw new NotSupportedException("No creation of serialized objects");
                            }
                        }
                    }
                    break;
                default:
                    // Only object type codes are accepted here, so a plain value token throws.
                    throw new InvalidCastException("Unexepected VARTYPE");
            }
            return obj;
        }  // ReadObjectToken()

        /// <summary>
        /// Write an Integer token.
        /// </summary>
        /// <param name="i4">Integer to write.</param>
        /// <returns>Number of bytes written</returns>
        public int WriteIntegerToken(int i4)
        {
            // Writes 2 + 4 = 6 bytes: the type code, then the value.
            int written = WriteI2((Int16)3);             // PTypeWrapper.VariantInput.VarType.VT_I4
            written += WriteI4(i4);

            return written;
        }  // WriteIntegerToken()

        /// <summary>
        /// Write a Real token.
        /// </summary>
        /// <param name="r8">Double value to write.</param>
        /// <returns>Number of bytes written</returns>
        public int WriteDoubleToken(double r8)
        {
            // Writes 2 + 8 = 10 bytes.
            int written = WriteI2((Int16)5);             // PTypeWrapper.VariantInput.VarType.VT_R8
            written += WriteR8(r8);
            return written;
        } // WriteDoubleToken()

        /// <summary>
        /// Write a bool token.
        /// </summary>
        /// <param name="b">Bool value to write.</param>
        /// <returns>Number of bytes written</returns>
        public int WriteBoolToken(bool b)
        {
            // Writes 2 + 2 = 4 bytes.
            int written = WriteI2((Int16)11);             // PTypeWrapper.VariantInput.VarType.VT_BOOL
            written += WriteBool(b);
            return written;
        } // WriteBoolToken()

        /// <summary>
        /// Writes a string token
        /// </summary>
        /// <param name="s">String to write.</param>
        /// <returns>Number of bytes written</returns>
        public int WriteStringToken(string s)
        {
            int written;
            // Null and empty both become a 2-byte empty token. "ab" becomes 2 + 4 + 6 = 12 bytes,
            // the length prefix counting the two characters plus the terminator.
            if (String.IsNullOrEmpty(s))
            {
                written = WriteI2((Int16)0); // PTypeWrapper.VariantInput.VarType.VT_EMPTY
            }
            else
            {
                written = WriteI2((Int16)8);             // PTypeWrapper.VariantInput.VarType.VT_BSTR
                written += WriteBSTR(s);
            }
            return written;
        } // WriteStringToken()

        /// <summary>
        /// Write a NULL Object token.
        /// </summary>
        /// <returns>Number of bytes written</returns>
        public int WriteObjectNULLToken()
        {
            // Type code plus 16 zero bytes, 18 in total; the readers treat the all-zero CLSID as
            // null.
            int written = this.WriteI2(13);              // PTypeWrapper.VariantInput.VarType.VT_UNKNOWN
            written += this.WriteCLSID(Guid.Empty);
            return written;
        }  // WriteObjectNULLToken()

        /// <summary>
        /// Writes a blob token.
        /// </summary>
        /// <param name="data">Bytes with content</param>
        /// <param name="count">Number of bytes to write</param>
        /// <returns>Number of bytes written</returns>
        public int WriteBinaryToken(byte[] data, int count)
        {
            int written = WriteI2((Int16)65);		// PTypeWrapper.VariantInput.VarType.VT_BLOB
            // The declared length comes first so ReadObjectToken knows how many bytes to read.
            written += WriteI4(count);
            written += this.Write(data, count);
            return written;
        } // WriteBinaryToken()

        /// <summary>
        /// Writes an empty token.
        /// </summary>
        /// <returns>Number of bytes written</returns>
        public int WriteEmptyToken()
        {
            int written = WriteI2((Int16)0); // PTypeWrapper.VariantInput.VarType.VT_EMPTY
            return written;
        } // WriteEmptyToken()

        /// <summary>
        /// Writes a stored object token - only id written
        /// </summary>
        /// <param name="name">Object name in storage</param>
        /// <returns>Number of bytes written</returns>
        public int WriteStoredObjectToken(string name)
        {
            // Writes only the reference; the object's storage has to be created separately, as the
            // three-argument overload does.
            int written = WriteI2((Int16)69);
            written += WriteBSTR(name);

            return written;
        } // WriteStoredObjectToken()

        /// <summary>
        /// Writes a DateTime token.
        /// </summary>
        /// <param name="date">DateTime to write.</param>
        /// <returns>Number of bytes written</returns>
        public int WriteDateTimeToken(DateTime date)
        {
            int written = WriteI2((Int16)7);               // PTypeWrapper.VariantInput.VarType.VT_DATE
            // ToOADate turns the date into a day-count double; ReadObjectToken restores a DateTime
            // with FromOADate, while the integer and real readers see the number.
            double d = date.ToOADate();
            written += WriteR8(d);

            return written;
        }  // WriteDateTimeToken()


        /// <summary>
        /// Writes a streamed object token.
        /// </summary>
        /// <param name="obj">Any object supporting IOleSerializable</param>
        /// <param name="guid">CLSID to write</param>
        /// <returns>Number of bytes written</returns>
        public int WriteStreamedObjectToken(object obj, Guid guid)
        {
            int written = WriteI2((Int16)13);             // PTypeWrapper.VariantInput.VarType.VT_UNKNOWN
            written += WriteCLSID(guid);
            IOleSerializable ole = obj as IOleSerializable;
            if (ole != null)
            {
                // The object's bytes follow the CLSID inline, but the returned count covers only
                // the 18 bytes of code and CLSID.
                ole.WriteToOleStream(this, null);
            }
            return written;
        }  // WriteStreamedObjectToken()

        /// <summary>
        /// Writes a stored object token - only id written
        /// </summary>
        /// <param name="obj">Object</param>
        /// <param name="name">Object name in storage</param>
        /// <param name="parentStorage">Context of parent storage</param>
        /// <returns>Number of bytes written</returns>
        public int WriteStoredObjectToken(object obj, string name, OleStorage parentStorage)
        {
            IOleSerializable obser = obj as IOleSerializable;
            int written = WriteI2((Int16)69);
            written += WriteBSTR(name);

            // The child storage takes the token's name, which is what ReadObjectToken opens when
            // it meets type 69.
            OleStorage substg = parentStorage.CreateChildStorage(name);

            Interfaces.IGetPersistenceGuid guidAware = obj as Interfaces.IGetPersistenceGuid;
            if (null != guidAware)
            {
                Guid guid = guidAware.GetGuid();
                // Records the object's CLSID on the child storage when the object supplies one.
                substg.WriteClassStg(guid);
            }
            OleStream out1 = substg.CreateChildStream("Contents");
            if (obser != null)
            {
                // Unlike the streamed variants, here the bytes the object writes into its child
                // stream are added to the count.
                written += obser.WriteToOleStream(out1, substg);
            }
            // The stream is closed before its storage, and both are closed here, so the caller
            // never owns them.
            out1.Close();
            substg.Close();

            return written;
        }  // WriteStoredObjectToken()

        #endregion

        /// <summary>
        /// Release the underlying COM stream.
        /// </summary>
        public override void Close()
        {
            if (COMStream != null)
            {
                // Releasing once and clearing the field makes a second Close a no-op; any later
                // member that uses the COM stream throws NullReferenceException.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(COMStream);
            }
            COMStream = null;
        }

        /// <summary>
        /// Commit all pending transations.
        /// </summary>
        public override void Flush()
        {
            // Commits pending changes through the COM stream; this requires AttachTo and no
            // earlier Close.
            COMStream.Commit(0);
        }

        /// <summary>
        /// Cannot be applied.
        /// </summary>
        /// <param name="value">New length</param>
        public override void SetLength(long value)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Write bytes to stream.
        /// </summary>
        /// <param name="buffer">Buffer with source bytes</param>
        /// <param name="offset">Source offset in the buffer (must be 0)</param>
        /// <param name="count">Byte count to write</param>
        public override void Write(byte[] buffer, int offset, int count)
        {

            // Only offset 0 is accepted because the helper it forwards to always writes from the
            // start of the buffer.
            if (offset != 0)
            {
                throw new NotSupportedException("Olestream does not support offset<>0");
            }
            Write(buffer, count);
        }

        /// <summary>
        /// Read bytes from stream.
        /// </summary>
        /// <param name="buffer">Target buffer</param>
        /// <param name="offset">Target offset in buffer (must be 0)</param>
        /// <param name="count">Bytes to read</param>
        /// <returns>Number of bytes actually read</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (offset != 0)
            {
                throw new NotSupportedException("Olestream does not support offset<>0");
            }
            // Same restriction as Write; the helper clamps count to the buffer length.
            return Read(buffer, count);
        }

        /// <summary>
        /// Dispose own resources.
        /// </summary>
        /// <param name="disposing">True to dispose all</param>
        protected override void Dispose(bool disposing)
        {
            // The COM release lives in Close, which Stream.Dispose() calls, so disposing an
            // instance in a using block releases the COM stream too.
            base.Dispose(disposing);
        }
        /// <summary>
        /// Read the COM wide character string.
        /// </summary>
        /// <returns></returns>
        private string ReadBSTR()
        {
            // BSTR format: 32 Bit with byte count without terminatin L\0
            long count = ReadI4();
            // The prefix counts bytes including the 2-byte terminator: bytes 61 00 62 00 00 00
            // with count 6 give "ab".
            byte[] bytes = new byte[count];
            Read(bytes, (int)count);
            // Must convert to UTF16 (not UTF8 as normal strings)
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            // Stopping 2 bytes short of count drops the terminator, and each pair is combined
            // little-endian into one UTF-16 unit; a count of 2 or less gives an empty string.
            for (int i = 0; i < count - 2; i += 2)
            {
                // BSTR always little endion
                builder.Append((char)(Int16)(bytes[i] + bytes[i + 1] * 256));
            }
            string result = builder.ToString();
            return result;
        }

        /// <summary>
        /// Write a wide char string (WSTR) to the stream.
        /// </summary>
        /// <param name="s">String to write</param>
        /// <returns>Number of bytes written</returns>
        private int WriteBSTR(string s)
        {
            int written;
            if (String.IsNullOrEmpty(s))
            {
                written = WriteI4(2);
            }
            else
            {
                // The prefix counts two bytes per character plus two for the terminator.
                written = WriteI4(s.Length * 2 + 2);
                char[] ac = s.ToCharArray();
                unsafe
                {
                    // The array starts zeroed, so its last two bytes form the terminator without
                    // an explicit write.
                    byte[] abyte = new byte[s.Length * 2 + 2];
                    fixed (byte* numPtr1 = abyte)
                    {
                        for (int i = 0; i < s.Length; i++)
                        {
                            Int16* numPtr2 = (Int16*)numPtr1;
                            // Each char is stored as a 16-bit unit at byte offset 2 * i of the
                            // pinned array, in machine byte order.
                            numPtr2[i] = (Int16)ac[i];
                        }
                    }
                    // The returned total is 4 for the prefix plus the string bytes, for example 10
                    // for "ab".
                    written += Write(abyte);
                }
            }
            return written;
        }
    }
}
