/*
 * Reads SURF topography files: a 512-byte header, then optional comment and private zones, then
 * the point data stored line by line. ReadDescription must run first. It parses the header into a
 * SurfFileInformation, keeps it in fileInformation and marks the file info valid, and both pixel
 * readers check that before they reopen the stream and seek past the header. Height data comes out
 * as floats, with an optional special-point substitution. RGB objects are read as three colour
 * planes and scaled to bytes. Every multi-byte field passes through ConvertByteOrder, so files of
 * either byte order decode on any host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Storage;

namespace Zenlelio.Micro.Imaging.Codecs.Topo
{
   internal class SurfFormatReader : TopoFormatReaderBase
   {
      /// <summary>
      /// Parsed header shared between ReadDescription and the later read calls; it stays null until
      /// ReadDescription has parsed a header.
      /// </summary>
      private SurfFileInformation fileInformation = null;

      /// <summary>
      /// Object kinds taken from the 16-bit header field at offset 18; ConvertToObjectType accepts
      /// only 1 to 16, so Invalid never comes from a parsed file.
      /// </summary>
      internal enum ObjectType : short
      {
         Invalid = 0,
         Profile = 1,
         Surface = 2,
         Binary_image = 3,
         Series_of_profiles = 4,
         Series_of_surfaces = 5,
         Meridian_disc = 6,
         Multilayer_Profile = 7,
         MultiLayer_Surface = 8,
         Parallel_Disc = 9,
         Intensity_image = 10,
         Intensity_surface = 11,
         RGB_image = 12,
         RGB_surface = 13,
         Force_curve = 14,
         Series_of_force_curves = 15,
         RGB_intensity_surface = 16,
      }

      /// <summary>
      /// Set from the parsed header by ReadDescription; SurfImageCodec uses it to choose between
      /// float and RGB decoding.
      /// </summary>
      public ObjectType SurfFileType { get; private set; }


      /// <summary>
      /// Point width taken from the header's size-of-point field: 16 maps to Int16 and 32 to Int32,
      /// and any other value rejects the file.
      /// </summary>
      public enum DataType
      {
         Invalid = 0,

         Int16 = 1,
         Int32 = 2,
      };


      /// <summary>
      /// Units recognised from the header's 16-byte unit strings; Invalid means the text matched
      /// none of pm, nm, µm or mm.
      /// </summary>
      enum LengthDimension
      {
         Invalid = 0,
         PicoMeter,
         NanoMeter,
         MicroMeter,
         MilliMeter
      };

      /// <summary>
      /// Only stores the storage item, and a second call throws; the file is not touched until
      /// ReadDescription.
      /// </summary>
      public override void Initialize(IStorageItem storageItem)
      {
         ThrowIfInitialized();

         SetStorageItem(storageItem);
      }

      public override TopoImageDescription ReadDescription()
      {
         ThrowIfNotInitialized();

         SurfFileInformation info;
         // This stream is used only for the header and is closed before returning; the pixel
         // readers open their own stream later.
         using (var stream = StorageItem.OpenStream(StreamOpenMode.ReadWhileWriting))
         {
            info = GetSurfFileInformation(stream);

            // Storing the header and flagging it valid is what lets ReadTopoImageAsFloats and
            // ReadTopoImageAsRGB24 pass their precondition checks.
            fileInformation = info;

            SetFileInfoValid();
         }

         SurfFileType = info.ObjectType;


         // Each factor is the axis spacing times the metre value of its step unit; for example a
         // spacing of 0.5 with unit µm gives 5e-7 m per step, and an unrecognised unit yields NaN.
         var scalingFactors = CalcScaling(info);

         Dictionary<TopoImageDescription.MetadataItem, object> metaData = new Dictionary<TopoImageDescription.MetadataItem, object>();
         // Only a date that GetDateTime could build and a non-empty operator name become metadata;
         // an empty dictionary is passed on as null.
         if (info.StartingDateMeasurement != null)
            metaData.Add(TopoImageDescription.MetadataItem.CreationDate, info.StartingDateMeasurement.Value);
         if (!String.IsNullOrEmpty(info.OperatorName))
            metaData.Add(TopoImageDescription.MetadataItem.Author, info.OperatorName);


         return new TopoImageDescription()
         {
            Height = info.NumberOfLines,
            Width = info.NumberOfPoints,
            XscaleFactor = scalingFactors.Item1,
            YscaleFactor = scalingFactors.Item2,
            ZscaleFactor = scalingFactors.Item3,
            MetaData = metaData.Count > 0 ? metaData : null
         };
      }


      /// <summary>
      /// Row i starts at strideInElements * i, so destArray must hold at least (NumberOfLines - 1)
      /// * stride + NumberOfPoints elements; ReadDescription must have run first.
      /// </summary>
      public override void ReadTopoImageAsFloats(float[] destArray, int strideInElements)
      {
         ThrowIfFileInfoNotPresent();

         using (Stream fs = StorageItem.OpenStream(StreamOpenMode.ReadWhileWriting))
         {
            // Data begins after the 512-byte header plus the comment and private zones.
            fs.Seek(fileInformation.GetFileOffsetForData(), SeekOrigin.Begin);

            for (int i = 0; i < fileInformation.NumberOfLines; i++)
            {
               // Each ReadLine call consumes exactly one line of points from the stream, so lines
               // are read in file order starting at the data offset.
               ReadLine(fs, destArray, strideInElements * i);
            }
         }
      }

      /// <summary>
      /// Writes three bytes per point in the order blue, green, red, so destArray needs
      /// NumberOfLines * NumberOfPoints * 3 bytes; ReadDescription must have run first.
      /// </summary>
      public void ReadTopoImageAsRGB24(byte[] destArray)
      {
         ThrowIfFileInfoNotPresent();

         if (fileInformation.DataType != DataType.Int16 && fileInformation.DataType != DataType.Int32)
         {
            throw new InvalidDataException("Not a supported SURF-file -> only \"DataType.Int16\" and \"DataType.Int32\" are supported.");
         }

         // The divisor for scaling to bytes is 0x8000 for 16-bit data with special points,
         // Int32.MaxValue for 32-bit data with special points, and the header's ZMaximum
         // otherwise.
         int maxZvalueAdjusted = 0x8000;
         // Bytes per colour plane: two per point, doubled for Int32; for example 100 lines of 200
         // points in Int16 give 40000 bytes.
         int numberOfByteToDecode = fileInformation.NumberOfLines * fileInformation.NumberOfPoints * 2;
         if (fileInformation.DataType == DataType.Int32)
         {
            numberOfByteToDecode *= 2;
         }
         if (fileInformation.HandlingSpecialPoints)
         {
            if (fileInformation.DataType == DataType.Int32)
            {
               maxZvalueAdjusted = Int32.MaxValue;
            }
         }
         else
         {
            maxZvalueAdjusted = fileInformation.ZMaximum;
         }

         // For example with 16-bit special points the ratio is 256 / 32768 = 1/128, so a stored
         // 16384 maps to 128.
         var ratio = 256 / (double)maxZvalueAdjusted;


         //big block memory op
         long offset = fileInformation.GetFileOffsetForData();
         byte[] dataBlockBlue = new Byte[numberOfByteToDecode];
         byte[] dataBlockGreen = new Byte[numberOfByteToDecode];
         byte[] dataBlockRed = new Byte[numberOfByteToDecode];

         using (Stream fs = StorageItem.OpenStream(StreamOpenMode.ReadWhileWriting))
         {
            fs.Seek(offset, SeekOrigin.Begin);
            //read 3 color arrays
            fs.Read(dataBlockRed, 0, numberOfByteToDecode);
            fs.Seek(offset, SeekOrigin.Current);
            fs.Read(dataBlockGreen, 0, numberOfByteToDecode);
            fs.Seek(offset, SeekOrigin.Current);
            fs.Read(dataBlockBlue, 0, numberOfByteToDecode);
         }

         // pos advances by three for each point, one byte from each plane.
         int pos = 0;
         switch (fileInformation.DataType)
         {
            case DataType.Invalid:
               break;
            case DataType.Int16:
               {
                  // Big-endian samples take the first byte as high: bytes 0x01, 0x02 give 258,
                  // while the little-endian branch reads the same bytes as 513. The bytes are
                  // combined as unsigned values, so no sign extension takes place.
                  if (fileInformation.IsBigEndian)
                     for (int i = 0; i < numberOfByteToDecode; i += 2)
                     {
                        destArray[pos++] = (byte)((dataBlockBlue[i] * 256 + dataBlockBlue[i + 1]) * ratio);
                        destArray[pos++] = (byte)((dataBlockGreen[i] * 256 + dataBlockGreen[i + 1]) * ratio);
                        destArray[pos++] = (byte)((dataBlockRed[i] * 256 + dataBlockRed[i + 1]) * ratio);
                     }
                  else
                     for (int i = 0; i < numberOfByteToDecode; i += 2)
                     {
                        destArray[pos++] = (byte)((dataBlockBlue[i] + dataBlockBlue[i + 1] * 256) * ratio);
                        destArray[pos++] = (byte)((dataBlockGreen[i] + dataBlockGreen[i + 1] * 256) * ratio);
                        destArray[pos++] = (byte)((dataBlockRed[i] + dataBlockRed[i + 1] * 256) * ratio);
                     }
               }
               break;

            case DataType.Int32:
               // The same assembly over four bytes, most significant byte first for big-endian
               // files and last otherwise.
               if (fileInformation.IsBigEndian)
                  for (int i = 0; i < numberOfByteToDecode; i += 4)
                  {
                     destArray[pos++] = (byte)((dataBlockBlue[i] * 256 * 256 * 256 + dataBlockBlue[i + 1] * 256 * 256 + dataBlockBlue[i + 2] * 256 + dataBlockBlue[i + 3]) * ratio);
                     destArray[pos++] = (byte)((dataBlockGreen[i] * 256 * 256 * 256 + dataBlockGreen[i + 1] * 256 * 256 + dataBlockGreen[i + 2] * 256 + dataBlockGreen[i + 3]) * ratio);
                     destArray[pos++] = (byte)((dataBlockRed[i] * 256 * 256 * 256 + dataBlockRed[i + 1] * 256 * 256 + dataBlockRed[i + 2] * 256 + dataBlockRed[i + 3]) * ratio);
                  }
               else
                  for (int i = 0; i < numberOfByteToDecode; i += 4)
                  {
                     destArray[pos++] = (byte)((dataBlockBlue[i] + dataBlockBlue[i + 1] * 256 + dataBlockBlue[i + 2] * 256 * 256 + dataBlockBlue[i + 3] * 256 * 256 * 256) * ratio);
                     destArray[pos++] = (byte)((dataBlockGreen[i] + dataBlockGreen[i + 1] * 256 + dataBlockGreen[i + 2] * 256 * 256 + dataBlockGreen[i + 3] * 256 * 256 * 256) * ratio);
                     destArray[pos++] = (byte)((dataBlockRed[i] + dataBlockRed[i + 1] * 256 + dataBlockRed[i + 2] * 256 * 256 + dataBlockRed[i + 3] * 256 * 256 * 256) * ratio);
                  }
               break;

            default:
               break;
         }
      }

      /// <summary>
      /// Any failed check throws InvalidDataException, so a returned object always has a known byte
      /// order, version 1, an object type of 1 to 16, a 16- or 32-bit point size and positive point
      /// and line counts.
      /// </summary>
      private SurfFileInformation GetSurfFileInformation(Stream fs)
      {
         SurfFileInformation fileInformation = new SurfFileInformation();

         byte[] fileData = new byte[512];
         // A single Read must return all 512 bytes; a shorter result, as from a short file,
         // rejects the file.
         int bytesRead = fs.Read(fileData, 0, 512);

         if (bytesRead != 512)
         {
            throw new InvalidDataException("Not a valid SURF-file -> file is too short.");
         }

         // The first 12 bytes must match Signature exactly.
         for (int i = 0; i < 12; i++)
         {
            if (fileData[i] != Signature[i])
            {
               throw new InvalidDataException("Not a valid SURF-file -> signature is invalid.");
            }
         }

         bool isBigEndian;
         // The format field is 0x0000 for little-endian and 0x0101 for big-endian; both read the
         // same in either host byte order, so it can be decoded before the byte order is known.
         switch (BitConverter.ToInt16(fileData, 12))
         {
            case 0x0000:
               isBigEndian = false;
               break;
            case 0x0101:
               isBigEndian = true;
               break;
            default:
               throw new InvalidDataException("Not a valid SURF-file -> field \"format\" is invalid.");
         }
         fileInformation.IsBigEndian = isBigEndian;

         // Read after the format field because every later multi-byte field needs the swap
         // decision.
         short version = ConvertByteOrder(BitConverter.ToInt16(fileData, 16), isBigEndian);
         if (version != SurfFileInformation.CurrentVersion)
         {
            throw new InvalidDataException(String.Format("Unsupported SURF-file version (found version=\"{0}\").", version));
         }

         short useHandlingSpecialPoints = ConvertByteOrder(BitConverter.ToInt16(fileData, 86), isBigEndian);
         // Only the value 1 enables special-point handling; any other value leaves it off.
         fileInformation.HandlingSpecialPoints = useHandlingSpecialPoints == 1;
         fileInformation.ZMinimum = ConvertByteOrder(BitConverter.ToInt32(fileData, 100), isBigEndian);
         fileInformation.ZMaximum = ConvertByteOrder(BitConverter.ToInt32(fileData, 104), isBigEndian);
         fileInformation.ObjectType = ConvertToObjectType(ConvertByteOrder(BitConverter.ToInt16(fileData, 18), isBigEndian));
         fileInformation.OperatorName = GetStringFromBytesDosUsEncoding(fileData, 50, 30).TrimEnd();
         fileInformation.SpacingX = ConvertByteOrder(BitConverter.ToSingle(fileData, 120), isBigEndian);
         fileInformation.SpacingY = ConvertByteOrder(BitConverter.ToSingle(fileData, 124), isBigEndian);
         fileInformation.SpacingZ = ConvertByteOrder(BitConverter.ToSingle(fileData, 128), isBigEndian);
         fileInformation.NumberOfPoints = ConvertByteOrder(BitConverter.ToInt32(fileData, 108), isBigEndian);
         fileInformation.NumberOfLines = ConvertByteOrder(BitConverter.ToInt32(fileData, 112), isBigEndian);

         int sizeOfPoint = ConvertByteOrder(BitConverter.ToInt16(fileData, 98), isBigEndian);
         switch (sizeOfPoint)
         {
            case 16:
               fileInformation.DataType = DataType.Int16;
               break;
            case 32:
               fileInformation.DataType = DataType.Int32;
               break;
            default:
               throw new InvalidDataException("Not a valid SURF-file -> field \"size of points\" is invalid.");
         }

         int bytesPerPoint = fileInformation.DataType == DataType.Int32 ? 4 : 2;
         // The size check uses at least three bytes per point because SurfImageCodec allocates
         // NumberOfPoints * NumberOfLines * 3 bytes for RGB output; for example 30000 by 30000
         // points gives 2.7e9, above int.MaxValue, and is rejected. The product is computed as a
         // long.
         if (fileInformation.NumberOfPoints <= 0 || fileInformation.NumberOfLines <= 0 ||
             (long)fileInformation.NumberOfPoints * fileInformation.NumberOfLines * Math.Max(bytesPerPoint, 3) > int.MaxValue)
         {
            throw new InvalidDataException("Not a valid SURF-file -> number of points or number of lines is invalid.");
         }

         // Unrecognised unit text gives LengthDimension.Invalid rather than an error.
         fileInformation.XStepUnit = GetLengthUnit(fileData, 180, 16);
         fileInformation.YStepUnit = GetLengthUnit(fileData, 196, 16);
         fileInformation.ZStepUnit = GetLengthUnit(fileData, 212, 16);

         fileInformation.XLengthUnit = GetLengthUnit(fileData, 228, 16);
         fileInformation.YLengthUnit = GetLengthUnit(fileData, 244, 16);
         fileInformation.ZLengthUnit = GetLengthUnit(fileData, 260, 16);

         // A missing or impossible date yields null instead of failing the header parse.
         fileInformation.StartingDateMeasurement = GetDateTime(fileData, 316, 314, 312, 310, 308, 306, isBigEndian);

         // These two sizes place the data start through GetFileOffsetForData.
         fileInformation.SizeOfComment = ConvertByteOrder(BitConverter.ToInt16(fileData, 334), isBigEndian);
         fileInformation.SizeOfPrivateZone = ConvertByteOrder(BitConverter.ToInt16(fileData, 336), isBigEndian);

         fileInformation.OffsetX = ConvertByteOrder(BitConverter.ToSingle(fileData, 466), isBigEndian);
         fileInformation.OffsetY = ConvertByteOrder(BitConverter.ToSingle(fileData, 470), isBigEndian);
         fileInformation.OffsetZ = ConvertByteOrder(BitConverter.ToSingle(fileData, 474), isBigEndian);

         return fileInformation;
      }

      /// <summary>
      /// Holder for decoded header values; apart from GetFileOffsetForData it has no logic, and its
      /// defaults stand until GetSurfFileInformation assigns them.
      /// </summary>
      class SurfFileInformation
      {
         /// <summary>
         /// The only header version that GetSurfFileInformation accepts.
         /// </summary>
         public const int CurrentVersion = 0x0001;

         public bool IsBigEndian { get; set; }

         public ObjectType ObjectType
         {
            get { return objectType; }
            set { objectType = value; }
         }

         private ObjectType objectType = ObjectType.Invalid;

         private string operatorName = String.Empty;

         private int numberOfPoints = 0;
         private int numberOfLines = 0;

         private bool handlingSpecialPoints = false;

         private int zMinimum = 0;
         private int zMaximum = 0;

         private float spacingX = 0;
         private float spacingY = 0;
         private float spacingZ = 0;

         private DataType dataType = DataType.Invalid;

         private LengthDimension xStepUnit = LengthDimension.Invalid;
         private LengthDimension yStepUnit = LengthDimension.Invalid;
         private LengthDimension zStepUnit = LengthDimension.Invalid;

         private LengthDimension xLengthUnit = LengthDimension.Invalid;
         private LengthDimension yLengthUnit = LengthDimension.Invalid;
         private LengthDimension zLengthUnit = LengthDimension.Invalid;

         private DateTime? dateTimeStartMeasurement = null;

         private short commentSize = 0;
         private short privateSize = 0;

         private float offsetX = 0;
         private float offsetY = 0;
         private float offsetZ = 0;

         public bool HandlingSpecialPoints
         {
            get { return handlingSpecialPoints; }
            set { handlingSpecialPoints = value; }
         }
         public int ZMinimum
         {
            get { return zMinimum; }
            set { zMinimum = value; }
         }
         public int ZMaximum
         {
            get { return zMaximum; }
            set { zMaximum = value; }
         }

         public DataType DataType
         {
            get { return dataType; }
            set { dataType = value; }
         }


         public string OperatorName
         {
            get { return operatorName; }
            set { operatorName = value; }
         }

         public int NumberOfPoints
         {
            get { return numberOfPoints; }
            set { numberOfPoints = value; }
         }

         public int NumberOfLines
         {
            get { return numberOfLines; }
            set { numberOfLines = value; }
         }

         public float SpacingX
         {
            get { return spacingX; }
            set { spacingX = value; }
         }

         public float SpacingY
         {
            get { return spacingY; }
            set { spacingY = value; }
         }

         public float SpacingZ
         {
            get { return spacingZ; }
            set { spacingZ = value; }
         }

         public LengthDimension XStepUnit
         {
            get { return xStepUnit; }
            set { xStepUnit = value; }
         }

         public LengthDimension YStepUnit
         {
            get { return yStepUnit; }
            set { yStepUnit = value; }
         }

         public LengthDimension ZStepUnit
         {
            get { return zStepUnit; }
            set { zStepUnit = value; }
         }

         public LengthDimension XLengthUnit
         {
            get { return xLengthUnit; }
            set { xLengthUnit = value; }
         }

         public LengthDimension YLengthUnit
         {
            get { return yLengthUnit; }
            set { yLengthUnit = value; }
         }

         public LengthDimension ZLengthUnit
         {
            get { return zLengthUnit; }
            set { zLengthUnit = value; }
         }

         public DateTime? StartingDateMeasurement
         {
            get { return dateTimeStartMeasurement; }
            set { dateTimeStartMeasurement = value; }
         }

         public short SizeOfComment
         {
            get { return commentSize; }
            set { commentSize = value; }
         }

         public short SizeOfPrivateZone
         {
            get { return privateSize; }
            set { privateSize = value; }
         }

         public float OffsetX
         {
            get { return offsetX; }
            set { offsetX = value; }
         }

         public float OffsetY
         {
            get { return offsetY; }
            set { offsetY = value; }
         }

         public float OffsetZ
         {
            get { return offsetZ; }
            set { offsetZ = value; }
         }

         /// <summary>
         /// For example a 100-byte comment and no private zone put the data at offset 612.
         /// </summary>
         public long GetFileOffsetForData()
         {
            return 512 + SizeOfComment + SizeOfPrivateZone;
         }
      }

      /// <summary>
      /// Dispatches one line by point width; other data types read nothing, and the header checks
      /// exclude them.
      /// </summary>
      private void ReadLine(Stream stream, float[] destArray, int offset)
      {
         switch (fileInformation.DataType)
         {
            case DataType.Int16:
               ReadLineInt16(stream, destArray, offset);
               break;
            case DataType.Int32:
               ReadLineInt32(stream, destArray, offset);
               break;
         }
      }

      /// <summary>
      /// Reads NumberOfPoints 16-bit values into destArray starting at offset. With special-point
      /// handling on, a value equal to ZMinimum - 2 is replaced by ZMaximum; for example with
      /// ZMinimum 0 the stored value -2 becomes ZMaximum.
      /// </summary>
      private void ReadLineInt16(Stream stream, float[] destArray, int offset)
      {
         int bytesToRead = fileInformation.NumberOfPoints * 2;
         byte[] bytes = new byte[bytesToRead];

         stream.Read(bytes, 0, bytesToRead);

         for (int i = 0; i < fileInformation.NumberOfPoints; i++)
         {
            Int16 data = ConvertByteOrder(BitConverter.ToInt16(bytes, i * 2), fileInformation.IsBigEndian);
            if (fileInformation.HandlingSpecialPoints && data == fileInformation.ZMinimum - 2)
            {
               destArray[offset + i] = fileInformation.ZMaximum;
            }
            else
            {
               destArray[offset + i] = data;
            }
         }
      }

      /// <summary>
      /// Same as the 16-bit reader but with four bytes per point, including the ZMinimum - 2
      /// substitution.
      /// </summary>
      private void ReadLineInt32(Stream stream, float[] destArray, int offset)
      {
         int bytesToRead = fileInformation.NumberOfPoints * 4;
         byte[] bytes = new byte[bytesToRead];

         stream.Read(bytes, 0, bytesToRead);

         for (int i = 0; i < fileInformation.NumberOfPoints; i++)
         {
            Int32 data = ConvertByteOrder(BitConverter.ToInt32(bytes, i * 4), fileInformation.IsBigEndian);
            if (fileInformation.HandlingSpecialPoints && data == fileInformation.ZMinimum - 2)
            {
               destArray[offset + i] = fileInformation.ZMaximum;
            }
            else
            {
               destArray[offset + i] = data;
            }
         }
      }

      /// <summary>
      /// Returns metres per step for X, Y and Z as Item1 to Item3.
      /// </summary>
      static Tuple<double, double, double> CalcScaling(SurfFileInformation info)
      {
         double dDX = ToMeters(info.XStepUnit) * info.SpacingX;
         double dDY = ToMeters(info.YStepUnit) * info.SpacingY;
         double dDZ = ToMeters(info.ZStepUnit) * info.SpacingZ;

         return new Tuple<double, double, double>(dDX, dDY, dDZ);
      }

      /// <summary>
      /// Metres per unit; Invalid or any other value gives NaN, which then carries through
      /// CalcScaling.
      /// </summary>
      static double ToMeters(LengthDimension lengthDimension)
      {
         switch (lengthDimension)
         {
            case LengthDimension.MicroMeter:
               return 1e-6;
            case LengthDimension.MilliMeter:
               return 1e-3;
            case LengthDimension.NanoMeter:
               return 1e-9;
            case LengthDimension.PicoMeter:
               return 1e-12;
            default:
               return Double.NaN;
         }
      }

      /// <summary>
      /// Decodes the field, trims surrounding whitespace and compares case-insensitively, so " NM "
      /// matches NanoMeter.
      /// </summary>
      static LengthDimension GetLengthUnit(byte[] buffer, int offset, int length)
      {
         string unitString = GetStringFromBytesDosUsEncoding(buffer, offset, length);

         unitString = unitString.Trim();

         if (String.Compare(unitString, "pm", StringComparison.OrdinalIgnoreCase) == 0)
         {
            return LengthDimension.PicoMeter;
         }
         if (String.Compare(unitString, "nm", StringComparison.OrdinalIgnoreCase) == 0)
         {
            return LengthDimension.NanoMeter;
         }
         if (String.Compare(unitString, "µm", StringComparison.OrdinalIgnoreCase) == 0)
         {
            return LengthDimension.MicroMeter;
         }
         if (String.Compare(unitString, "mm", StringComparison.OrdinalIgnoreCase) == 0)
         {
            return LengthDimension.MilliMeter;
         }

         return LengthDimension.Invalid;
      }

      /// <summary>
      /// Swaps bytes only when the file order differs from the host's. On a little-endian host a
      /// big-endian file evaluates false != true and is reversed, while a little-endian file comes
      /// back unchanged.
      /// </summary>
      static Int16 ConvertByteOrder(Int16 s, bool isBigEndian)
      {
         if (!isBigEndian != BitConverter.IsLittleEndian)
         {
            return BitConverter.ToInt16(BitConverter.GetBytes(s).Reverse().ToArray(), 0);
         }
         return s;
      }

      /// <summary>
      /// Reverses the four raw bytes, so it is the bit pattern that is swapped, not the numeric
      /// value.
      /// </summary>
      static float ConvertByteOrder(float f, bool isBigEndian)
      {
         if (!isBigEndian != BitConverter.IsLittleEndian)
         {
            return BitConverter.ToSingle(BitConverter.GetBytes(f).Reverse().ToArray(), 0);
         }
         return f;
      }

      /// <summary>
      /// The same rule for 32-bit integers.
      /// </summary>
      static int ConvertByteOrder(int i, bool isBigEndian)
      {
         if (!isBigEndian != BitConverter.IsLittleEndian)
         {
            return BitConverter.ToInt32(BitConverter.GetBytes(i).Reverse().ToArray(), 0);
         }
         return i;
      }

      /// <summary>
      /// Accepts 1 to 16, the whole range of ObjectType apart from Invalid, and throws for anything
      /// else.
      /// </summary>
      static ObjectType ConvertToObjectType(Int16 s)
      {
         if ((s >= 1) && (s <= 16))
         {
            return (ObjectType)s;
         }

         throw new InvalidDataException("Not a valid SURF-file -> field \"Object type\" is invalid.");
      }

      /// <summary>
      /// Month or day below 1 returns null before the time fields are read.
      /// </summary>
      static DateTime? GetDateTime(byte[] buffer, int offsetYear, int offsetMonth, int offsetDay, int offsetHour, int offsetMinute, int offsetSecond, bool isBigEndian)
      {
         Int16 uwYear = ConvertByteOrder(BitConverter.ToInt16(buffer, offsetYear), isBigEndian);
         Int16 uwMonth = ConvertByteOrder(BitConverter.ToInt16(buffer, offsetMonth), isBigEndian);
         Int16 uwDay = ConvertByteOrder(BitConverter.ToInt16(buffer, offsetDay), isBigEndian);

         //for invalid dates, some scanning software stores e.g. 0-0-0
         if (uwMonth < 1 || uwDay < 1)
         {
            return null;
         }

         Int16 uwHour = ConvertByteOrder(BitConverter.ToInt16(buffer, offsetHour), isBigEndian);
         Int16 uwMinute = ConvertByteOrder(BitConverter.ToInt16(buffer, offsetMinute), isBigEndian);
         Int16 uwSecond = ConvertByteOrder(BitConverter.ToInt16(buffer, offsetSecond), isBigEndian);

         try
         {
            // Years 0 to 98 get 2000 added, so 7 becomes 2007; 99 and above stay as stored.
            if (uwYear < 99)
            {
               uwYear += 2000; // two-digit year
            }
            // An out-of-range part such as month 13 or hour 25 makes the constructor throw, and
            // the catch turns that into null. The result is marked as local time.
            return new DateTime(uwYear, uwMonth, uwDay, uwHour, uwMinute, uwSecond, 0, DateTimeKind.Local);
         }
         catch (ArgumentOutOfRangeException)
         {
            return null;
         }
      }

      /// <summary>
      /// The twelve bytes that must open every accepted file.
      /// </summary>
      static readonly byte[] Signature = new byte[] { (byte)'D', (byte)'I', (byte)'G', (byte)'I', (byte)'T', (byte)'A', (byte)'L', (byte)' ', (byte)'S', (byte)'U', (byte)'R', (byte)'F', };
   }
}
