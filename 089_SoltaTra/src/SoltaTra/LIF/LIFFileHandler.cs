/*
 * Reads a LIF image file: an XML header that describes every image, followed by binary memory
 * blocks that hold the pixel data. The XML must be parsed first, because parsing fills m_images,
 * sets m_versionLIF and gives each image a consecutive range of scope numbers. ReadImageOffsets
 * then walks the block records, matches each block ID to an image and stores where its data
 * starts. Public getters take a global scope index, map it to the image whose range contains it,
 * and compute byte offsets from that image's dimension and channel byte steps before reading.
 */
using calnera.mediahandler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace SoltaTra.LIF;

internal partial class LIFFileHandler
{
    /// <summary>
    /// Holds the header text only after ReadXmlInfo parses it successfully, and is reset to empty
    /// by closeFile.
    /// </summary>
    public string xml;
    private int m_versionLIF;
    /// <summary>
    /// A null reader means no file is open; getImageData throws in that state.
    /// </summary>
    private BinaryReader m_filereader;
    private string m_filename;
    /// <summary>
    /// Images in XML document order; this order decides which scope numbers each image receives in
    /// ParseXMLHeader.
    /// </summary>
    private List<LIFImageDescriptor> m_images;
    /// <summary>
    /// Set at the start of the first ReadImageOffsets call, so the block scan runs at most once per
    /// handler.
    /// </summary>
    private bool m_imageOffsetsLoaded;
    /// <summary>
    /// Null until isTiled computes it, then cached; nothing shown here resets it.
    /// </summary>
    private bool? m_isTiled;

    public LIFFileHandler()
    {
        this.m_images = new List<LIFImageDescriptor>();
        this.m_imageOffsetsLoaded = false;
        this.m_versionLIF = 0;
        this.m_filereader = null;
        this.xml = string.Empty;
    }

    /// <summary>
    /// Does nothing unless a reader is open. Parsed images, stored block offsets and the tiling
    /// cache are kept.
    /// </summary>
    public void closeFile()
    {
        BinaryReader filereader = this.m_filereader;
        if (filereader != null)
        {
            filereader.Close();
            this.m_filereader = null;
            this.xml = string.Empty;
        }
    }

    /// <summary>
    /// Scopes are numbered consecutively across images, so the last image's FirstScope plus its
    /// ScopeCount is the total. Example: ScopeCount 3, 1 and 2 give FirstScope 0, 3 and 4, so the
    /// result is 4 + 2 = 6. With no images the result is 0.
    /// </summary>
    public int getScopeCount()
    {
        int result;
        if (this.m_images.Count == 0)
        {
            GC.KeepAlive(this);
            result = 0;
        }
        else
        {
            LIFImageDescriptor lifImageDescriptor = this.m_images[this.m_images.Count - 1];
            result = lifImageDescriptor.ScopeCount + lifImageDescriptor.FirstScope;
            GC.KeepAlive(this);
        }
        return result;
    }

    /// <summary>
    /// Chooses a read strategy from how the image's bytes are laid out. offsetY is passed on as the
    /// first row, and the Module1.bct value is passed as the row count.
    /// </summary>
    public unsafe void getImageData(DataBuffer* dataBuffer, int channel, int plane, int frame, int scope, int tile, int offsetY)
    {
        if (this.m_filereader is null)
            throw new IOException("File not opened.");

        // The return value is not checked here. If the scan fails or finds no matching block, the
        // image's MemoryBlockPos stays null and the next check throws.
        this.ReadImageOffsets();
        var lifImageDescriptor = this.FindImageForScope(scope);

        if (lifImageDescriptor.MemoryBlockPos is null)
            throw new IOException($"Error reading image data for scope {(object)scope}: MemoryBlock not found.");

        if (!lifImageDescriptor.IsValid)
        {
            string validationError = lifImageDescriptor.ValidationError;
            int scope1 = scope;
            throw new IOException($"Error reading image data for scope {scope1}: {validationError}");
        }

        // The Module1.bcu value is compared against byte steps below, and the Module1.bct value is
        // what the chosen reader receives as its row count.
        int num = Module1.bcu(dataBuffer);
        var bytesCount = Module1.bct(dataBuffer);
        var dimension1 = lifImageDescriptor.GetDimension(1);

        // When dimension 1 steps by exactly the bcu value, its elements are packed one after
        // another. Otherwise the only accepted layout is channel-interleaved, and any other order
        // throws.
        if (dimension1.BytesInc == (long)num)
        {
            var dimension2 = lifImageDescriptor.GetDimension(2);
            // Rows are contiguous when dimension 2 steps by width × bcu. Example: width 512 and
            // bcu 2 need a BytesInc of 1024 for the single-block 2D read; any other value falls
            // back to the per-row reader.
            if (dimension2 != null && dimension2.BytesInc == lifImageDescriptor.getWidth() * (long)num)
                this.get2DImageData(dataBuffer, channel, plane, frame, scope, tile, offsetY, (int)bytesCount);
            else
                this.getRowImageData(dataBuffer, channel, plane, frame, scope, tile, offsetY, (int)bytesCount);
        }
        else if (lifImageDescriptor.IsChannelInterLeaved())
            this.getChannelInterleavedData(dataBuffer, channel, plane, frame, scope, tile, offsetY, (int)bytesCount);
        else
            throw new IOException("Unsupported dimension order");
    }

    /// <summary>
    /// The result is true if any image has a tiling mode other than TM_NoTiling. It is computed
    /// once over m_images and then served from m_isTiled.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool isTiled()
    {
        if (m_isTiled == null)
        {
            m_isTiled = false;
            var enumerator = this.m_images.GetEnumerator();
            while (enumerator.MoveNext())
                if (enumerator.Current.getTilingMode() != TilingMode.TM_NoTiling)
                {
                    m_isTiled = true;
                    break;
                }
        }

        var result = (bool)this.m_isTiled;
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>
    /// An unknown scope index returns TM_NoTiling instead of throwing.
    /// </summary>
    public TilingMode getTilingMode(int scopeIndex)
    {
        var lifImageDescriptor = this.FindImageForScope(scopeIndex);
        if (lifImageDescriptor is null)
        {
            return TilingMode.TM_NoTiling;
        }

        var tilingMode = lifImageDescriptor.getTilingMode();
        GC.KeepAlive(this);

        return tilingMode;
    }

    /// <summary>
    /// Returns 0 when nothing is tiled or the scope's image has no tiles. Otherwise it returns the
    /// index of the first tile whose PosX and PosY equal x and y exactly, or -1 when no tile
    /// matches.
    /// </summary>
    public int getTileIndexAt(int scope, int x, int y)
    {
        if (!isTiled())
            return 0;

        var lifImageDescriptor = this.FindImageForScope(scope);
        var tileScanInfo = lifImageDescriptor.tileScanInfo;
        if (tileScanInfo == null || tileScanInfo.Tiles.Count == 0)
        {
            GC.KeepAlive(this);
            return 0;
        }

        for (var index = 0; index < lifImageDescriptor.tileScanInfo.Tiles.Count; ++index)
        {
            var tile = lifImageDescriptor.tileScanInfo.Tiles[index];
            if (x == tile.PosX && y == tile.PosY)
                return index;
        }

        GC.KeepAlive(this);
        return -1;
    }

    /// <summary>
    /// The tile width is the width of the image that owns the scope.
    /// </summary>
    public int getTileWidth(int scope)
    {
        var width = this.FindImageForScope(scope).getWidth();
        GC.KeepAlive(this);
        return width;
    }

    /// <summary>
    /// The tile height is the height of the image that owns the scope.
    /// </summary>
    public int getTileHeight(int scope)
    {
        var height = this.FindImageForScope(scope).getHeight();
        GC.KeepAlive(this);
        return height;
    }

    /// <summary>
    /// Builds one absolute file offset and reads bytes into the buffer in a single call. rowCount
    /// is not used in the calculation.
    /// </summary>
    private unsafe void get2DImageData(DataBuffer* dataBuffer, int channel, int plane, int frame, int scope, int tile, int firstRow, int rowCount)
    {
        var lifImageDescriptor1 = this.FindImageForScope(scope);
        var memoryBlockPos = lifImageDescriptor1.MemoryBlockPos;

        // Each optional dimension adds index × BytesInc to the offset. A dimension the image lacks
        // adds nothing, so plane, frame or tile values for it are ignored.
        var num1 = (ulong)lifImageDescriptor1.getChannelOffset(channel);
        var dimension1 = lifImageDescriptor1.GetDimension(3);
        var num2 = dimension1 == null ? 0L : dimension1.BytesInc * plane;
        var dimension2 = lifImageDescriptor1.GetDimension(4);
        var num3 = dimension2 == null ? 0L : dimension2.BytesInc * frame;
        var dimension3 = lifImageDescriptor1.GetDimension(10);
        var num4 = dimension3 == null ? 0L : dimension3.BytesInc * tile;
        // Example: block offset 1000, channel offset 0, dimension 3 BytesInc 4096 and plane 2 give
        // 1000 + 8192 = 9192, assuming no frame or tile term.
        var num5 = (long)memoryBlockPos.offset + num4 + num2 + num3 + (long)num1;

        // An image with several scopes contributes an extra offset for each mapped dimension,
        // using the values that GetScopeMapping returns for this global scope.
        if (lifImageDescriptor1.ScopeCount > 1)
        {
            var scopeMapping = lifImageDescriptor1.GetScopeMapping(scope);
            for (var index = 0; index < scopeMapping.DimIDs.Length; ++index)
            {
                var dimension = lifImageDescriptor1.GetDimension(scopeMapping.DimIDs[index]);
                num5 = (long)scopeMapping.DimValues[index] * dimension.BytesInc + num5;
            }
        }

        // Skipping to firstRow adds firstRow × dimension 2 BytesInc. Example: 10 × 512 turns 9192
        // into 14312.
        if (firstRow != 0)
            num5 = lifImageDescriptor1.GetDimension(2).BytesInc * firstRow + num5;
        
        var bytesCount = Module1.bau(dataBuffer);

        var blockStart = (long)memoryBlockPos.offset;
        var blockEnd = blockStart + (long)memoryBlockPos.size;
        // The read must start inside the block and fit before its end. Example: offset 1000 and
        // size 20000 end at 21000, so a read starting at 14312 may take at most 6688 bytes;
        // anything longer throws instead of reading past the block.
        if (num5 < blockStart || (long)bytesCount < 0L || (long)bytesCount > blockEnd - num5)
            throw new IOException($"Error reading image data for scope {scope}: requested data lies outside the memory block.");

        var bytes = Module1.bat(dataBuffer);
        this.ReadData(num5, bytes, bytesCount);
        GC.KeepAlive(this);
    }

    /// <summary>
    /// Always throws, whatever arguments it receives.
    /// </summary>
    private unsafe void getPixelImageData(DataBuffer* dataBuffer, int channel, int plane, int frame, int scope, int tile, int firstRow, int rowCount)
    {
        throw new IOException("Unsupported dimension order");
    }

    /// <summary>
    /// Reads the header length at byte offset 9, then that many characters. It returns false when
    /// the text cannot fit in the rest of the stream or does not parse.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    private bool ReadXmlInfo()
    {
        this.m_filereader.BaseStream.Seek(9L, SeekOrigin.Begin);
        var c = this.m_filereader.ReadUInt32();
        var remaining = this.m_filereader.BaseStream.Length - this.m_filereader.BaseStream.Position;
        // The length is a character count, and the check allows two bytes per character, the same
        // width ReadImageOffsets uses to skip the header.
        if ((long)c * 2L > remaining)
            return false;
        var chArray = new char[(int)c - 1 + 1];
        int num = this.m_filereader.Read(chArray, 0, (int)c);
        var xmlHeader = new string(chArray);
        // xml is assigned only after parsing succeeds, so a failed header leaves the previous
        // value in place.
        if (!this.ParseXMLHeader(xmlHeader))
            return false;
        this.xml = xmlHeader;
        return true;
    }

    /// <summary>
    /// Walks every block record after the header and records where each image's data starts. It
    /// depends on m_versionLIF and m_images, so ParseXMLHeader must have run first.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    private bool ReadImageOffsets()
    {
        if (this.m_imageOffsetsLoaded)
            return true;

        // The flag is set before scanning, so a later call returns true even if this pass stopped
        // early.
        this.m_imageOffsetsLoaded = true;
        this.m_filereader.BaseStream.Seek(9L, SeekOrigin.Begin);
        var num1 = this.m_filereader.ReadUInt32();
        // Skips the header using the same length field ReadXmlInfo read, counting two bytes per
        // character.
        this.m_filereader.BaseStream.Seek(num1 * 2L, SeekOrigin.Current);

        while (this.m_filereader.BaseStream.Position < this.m_filereader.BaseStream.Length)
        {
            // Each record is: an int32 that must be 112, an ignored int32, a byte that must be 42,
            // the block size, a second byte that must be 42, an int32 character count and a UTF-16
            // block ID. The data follows directly.
            var num2 = this.m_filereader.ReadInt32();
            this.m_filereader.ReadInt32();
            if (num2 != 112)
            {
                GC.KeepAlive(this);
                return false;
            }

            var num3 = this.m_filereader.ReadByte();
            ulong num4;
            // Versions below 2 store the block size in 32 bits; later versions use 64 bits.
            if (this.m_versionLIF < 2)
            {
                num4 = this.m_filereader.ReadUInt32();
            }
            else
            {
                num4 = this.m_filereader.ReadUInt64();
            }

            var num5 = this.m_filereader.ReadByte();
            var count = this.m_filereader.ReadInt32();
            var bytes = this.m_filereader.ReadBytes(count * 2);
            // The two marker bytes are checked only after the whole record header has been
            // consumed. A mismatch ends the scan, and later blocks stay unmapped.
            if (num3 != 42 || num5 != 42)
            {
                GC.KeepAlive(this);
                return false;
            }

            var memoryBlockId = Encoding.Unicode.GetString(bytes);
            var imageForMemId = this.FindImage(memoryBlockId);

            // The stored offset is the stream position right after the ID, where the data begins.
            // Blocks whose ID matches no image are skipped without being recorded.
            if (imageForMemId != null)
            {
                imageForMemId.MemoryBlockPos = new LIFImageOffset
                {
                    offset = (ulong)this.m_filereader.BaseStream.Position,
                    size = num4
                };
            }

            // Seeks past the data to the next record. The loop ends once the position reaches the
            // stream length.
            this.m_filereader.BaseStream.Seek((long)num4, SeekOrigin.Current);
        }

        GC.KeepAlive(this);
        return true;
    }

    /// <summary>
    /// Loads the header, reads the root Version attribute, builds one descriptor per image node and
    /// then assigns scope ranges. It returns false on malformed XML or when no image is found.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    private bool ParseXMLHeader(string xmlHeader)
    {
        if (xmlHeader is null)
        {
            GC.KeepAlive(this);
            return false;
        }

        var xmlDoc = new XmlDocument();

        try
        {
            xmlDoc.LoadXml(xmlHeader);
            var attribute = xmlDoc.DocumentElement.GetAttribute("Version");
            // Only XmlException is caught here, and m_versionLIF decides the width of the size
            // field in ReadImageOffsets.
            m_versionLIF = XmlConvert.ToInt32(attribute);
        }
        catch (XmlException)
        {
            return false;
        }

        // Matches every Image under the Data of an Element that has a Name, at any depth, in
        // document order.
        var selectNodes = xmlDoc.SelectNodes("//Element[@Name]/Data/Image");
        if (selectNodes.Count == 0)
        {
            GC.KeepAlive(this);
            return false;
        }

        var index1 = 0;
        for (var count = selectNodes.Count; index1 < count; ++index1)
            this.ParseImage(selectNodes[index1]);

        // Each image's FirstScope is the running total of the ScopeCount values before it, read
        // after CheckScopes has run on that image. This is what keeps the ranges searched by
        // FindImageForScope consecutive and non-overlapping.
        var firstScope = 0;
        var index2 = 0;
        for (var count = this.m_images.Count; index2 < count; ++index2)
        {
            var image = this.m_images[index2];
            image.FirstScope = firstScope;
            image.CheckScopes();
            firstScope += image.ScopeCount;
        }

        GC.KeepAlive(this);
        return true;
    }

    /// <summary>
    /// Returns the first image whose MemoryBlockID equals the ID exactly, or null if none does.
    /// </summary>
    private LIFImageDescriptor FindImage(string memoryBlockId)
    {
        var index = 0;
        for (var count = this.m_images.Count; index < count; ++index)
        {
            var image = this.m_images[index];
            if (image.MemoryBlockID == memoryBlockId)
            {
                GC.KeepAlive(this);
                return image;
            }
        }

        GC.KeepAlive(this);
        return null;
    }

    /// <summary>
    /// Returns the image whose range [FirstScope, FirstScope + ScopeCount) holds the index. For
    /// out-of-range or negative indexes it returns null, and callers that dereference the result
    /// directly will throw.
    /// </summary>
    private LIFImageDescriptor FindImageForScope(int scopeIndex)
    {
        var index = 0;
        for (var count = this.m_images.Count; index < count; ++index)
        {
            var image = this.m_images[index];
            if (image.FirstScope <= scopeIndex && scopeIndex < image.ScopeCount + image.FirstScope)
            {
                GC.KeepAlive(this);
                return image;
            }
        }

        GC.KeepAlive(this);
        return null;
    }

    /// <summary>
    /// Appends one channel per ChannelDescription under each Channels node, and one dimension per
    /// DimensionDescription under each Dimensions node, in document order. The attribute helpers
    /// convert the values.
    /// </summary>
    private void ParseImageDescription(XmlNode elementImageDescription, LIFImageDescriptor imageDescr)
    {
        var selectNodes1 = elementImageDescription.SelectNodes("Channels");
        var selectNodes2 = elementImageDescription.SelectNodes("Dimensions");
        if (selectNodes1 == null)
            GC.KeepAlive(this);
        else if (selectNodes2 == null)
            GC.KeepAlive(this);
        else
        {
            var enumerator1 = selectNodes1.GetEnumerator();
            while (enumerator1.MoveNext())
            {
                var enumerator2 = ((XmlNode)enumerator1.Current).SelectNodes("ChannelDescription").GetEnumerator();
                try
                {
                    while (enumerator2.MoveNext())
                    {
                        var channelDescription = (XmlNode)enumerator2.Current;
                        var lifImageChannel = new LIFImageChannel
                        {
                            DataType = this.getInt32Value(channelDescription, "DataType"),
                            ChannelTag = this.getInt32Value(channelDescription, "ChannelTag"),
                            Resolution = this.getInt32Value(channelDescription, "Resolution"),
                            NameOfMeasuredQuantity = this.getStringValue(channelDescription, "NameOfMeasuredQuantity"),
                            Min = this.getDoubleValue(channelDescription, "Min"),
                            Max = this.getDoubleValue(channelDescription, "Max"),
                            Unit = this.getStringValue(channelDescription, "Unit"),
                            LUTName = this.getStringValue(channelDescription, "LUTName"),
                            IsLUTInverted = this.getInt32Value(channelDescription, "IsLUTInverted"),
                            BytesInc = this.getInt64Value(channelDescription, "BytesInc"),
                            BitInc = this.getInt32Value(channelDescription, "BitInc")
                        };

                        imageDescr.channels.Add(lifImageChannel);
                    }
                }
                finally
                {
                    var num = enumerator2 as IDisposable;
                    if (num != null)
                        num.Dispose();
                }
            }

            var enumerator3 = selectNodes2.GetEnumerator();
            while (enumerator3.MoveNext())
            {
                var enumerator2 = ((XmlNode)enumerator3.Current).SelectNodes("DimensionDescription").GetEnumerator();
                try
                {
                    while (enumerator2.MoveNext())
                    {
                        var dimensionDescription = (XmlNode)enumerator2.Current;
                        var imageDimension = new LIFImageDimension();
                        imageDimension.DimID = this.getInt32Value(dimensionDescription, "DimID");
                        imageDimension.NumberOfElements = this.getInt32Value(dimensionDescription, "NumberOfElements");
                        imageDimension.Origin = this.getDoubleValue(dimensionDescription, "Origin");
                        imageDimension.Length = this.getDoubleValue(dimensionDescription, "Length");
                        imageDimension.Unit = this.getStringValue(dimensionDescription, "Unit");
                        imageDimension.BytesInc = this.getInt64Value(dimensionDescription, "BytesInc");
                        imageDimension.BitInc = this.getInt32Value(dimensionDescription, "BitInc");
                        imageDescr.dimensions.Add(imageDimension);
                    }
                }
                finally
                {
                    var num = enumerator2 as IDisposable;
                    if (num != null)
                        num.Dispose();
                }
            }

            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Builds a descriptor from one Image node: its path name, memory block ID, dimensions, time
    /// stamps, scanner and filter settings, and tiling. The descriptor is validated and always
    /// appended.
    /// </summary>
    private void ParseImage(XmlNode elementImage)
    {
        var inst1 = new LIFImageDescriptor();
        // Starts at the owning Element, two levels up through Data, and prefixes the names of
        // enclosing collection Elements. Example: "Series1" inside an Element "Project" that has
        // Data/Collection becomes "Project/Series1".
        var parentNode = elementImage.ParentNode.ParentNode;
        if (parentNode != null)
        {
            do
            {
                var attributes = parentNode.Attributes;
                var attribute = attributes != null ? attributes["Name"] : null;

                if (attribute != null)
                {
                    if (string.IsNullOrEmpty(inst1.Name))
                        inst1.Name = attribute.Value;
                    else
                        inst1.Name = string.Concat(attribute.Value, "/", inst1.Name);
                }

                // Moves to the Element above the current node's parent container, and only if that
                // Element has Data/Collection. The walk stops at the first ancestor that does not
                // qualify.
                parentNode = parentNode.SelectSingleNode("../parent::Element[Data/Collection]");
            }
            while (parentNode != null);
        }

        // The ID comes from the Memory child of the same Element. Without it the image never
        // matches a block and its reads fail.
        var singleNode1 = elementImage.SelectSingleNode("../../Memory/@MemoryBlockID");
        if (singleNode1 != null)
            inst1.MemoryBlockID = singleNode1.Value;
        var singleNode2 = elementImage.SelectSingleNode("ImageDescription");

        if (singleNode2 != null)
            this.ParseImageDescription(singleNode2, inst1);

        this.ParseTimeStampList(elementImage.SelectSingleNode("TimeStampList"), inst1);
        this.ParseScannerSettings(elementImage, inst1.scannerSettings);
        this.ParseFilterSettings(elementImage, inst1.filterSettings);
        // Tiling is read before Validate, so validation sees the complete descriptor. An invalid
        // image is still added so that scope numbering stays intact, and getImageData rejects it
        // later through IsValid.
        inst1.tileScanInfo = this.ReadTilingInformation(elementImage, inst1);
        inst1.Validate();
        this.m_images.Add(inst1);
        GC.KeepAlive(this);
    }

    /// <summary>
    /// Visits every ScannerSettingRecord under every ScannerSetting and copies its Variant into the
    /// field named by its Identifier. When an identifier appears more than once, the last record
    /// wins.
    /// </summary>
    private void ParseScannerSettings(XmlNode elementImage, LIFScannerSettings settings)
    {
        var selectNodes1 = elementImage.SelectNodes(".//HardwareSetting/ScannerSetting");
        if (selectNodes1 == null)
        {
            GC.KeepAlive(this);
        }
        else
        {
            var enumerator1 = selectNodes1.GetEnumerator();
            while (enumerator1.MoveNext())
            {
                var enumerator2 = ((XmlNode)enumerator1.Current).SelectNodes(".//ScannerSettingRecord").GetEnumerator();
                try
                {
                    while (enumerator2.MoveNext())
                    {
                        var settingRecord = (XmlNode)enumerator2.Current;
                        var stringValue = this.getStringValue(settingRecord, "Identifier");
                        // Identifiers are matched exactly and case-sensitively, and unknown ones
                        // are ignored. getStringValue returns an empty string for a missing
                        // attribute, so Equals never runs on null. nDelayTime_s is parsed as a
                        // double and truncated toward zero, so 2.9 becomes 2.
                        if (stringValue.Equals("SystemType"))
                            settings.SystemType = this.getStringValue(settingRecord, "Variant");
                        else if (stringValue.Equals("csScanMode"))
                            settings.ScanMode = this.getStringValue(settingRecord, "Variant");
                        else if (stringValue.Equals("dblPinhole"))
                            settings.DblPinhole = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("dblPinholeAiry"))
                            settings.DblPinholeAirY = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("dblAFFocusRange"))
                            settings.DblAFFocusRange = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("dblZoom"))
                            settings.DblZoom = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("dblStepSize"))
                            settings.DblStepSize = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("dblSizeX"))
                            settings.DblSizeX = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("dblSizeY"))
                            settings.DblSizeY = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("dblSizeZ"))
                            settings.DblSizeZ = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("dblVoxelX"))
                            settings.DblVoxelX = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("dblVoxelY"))
                            settings.DblVoxelY = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("dblVoxelZ"))
                            settings.DblVoxelZ = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("nDelayTime_s"))
                            settings.DelayTime = (int)this.getDoubleValue(settingRecord, "Variant");
                    }
                }
                finally
                {
                    var num = enumerator2 as IDisposable;
                    if (num != null)
                        num.Dispose();
                }
            }

            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Works like ParseScannerSettings, but matches on each FilterSettingRecord's Description, and
    /// the last matching record wins.
    /// </summary>
    private void ParseFilterSettings(XmlNode elementImage, LIFFilterSettings settings)
    {
        var selectNodes1 = elementImage.SelectNodes(".//HardwareSetting/FilterSetting");
        if (selectNodes1 == null)
        {
            GC.KeepAlive(this);
        }
        else
        {
            var enumerator1 = selectNodes1.GetEnumerator();
            while (enumerator1.MoveNext())
            {
                var enumerator2 = ((XmlNode)enumerator1.Current).SelectNodes(".//FilterSettingRecord").GetEnumerator();
                try
                {
                    while (enumerator2.MoveNext())
                    {
                        var settingRecord = (XmlNode)enumerator2.Current;
                        // Exact matches cover the objective and the cut-in, cut-out and stain
                        // values for mirror channels 1 to 4. The order number matches by substring
                        // under either spelling.
                        var stringValue = this.getStringValue(settingRecord, "Description");
                        if (stringValue.Equals("Objective"))
                            settings.Objective = this.getStringValue(settingRecord, "Variant");
                        else if (stringValue.Equals("Refraction index"))
                            settings.RefractionIndex = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("Numerical aperture (Obj.)"))
                            settings.NumericalAperture = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Contains("OrderNumber (Obj.)") || stringValue.Contains("Order number (Obj.)"))
                            settings.OrderNumber = this.getStringValue(settingRecord, "Variant");
                        else if (stringValue.Equals("SP Mirror Channel 1 (left)"))
                            settings.CutIn1 = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("SP Mirror Channel 1 (right)"))
                            settings.CutOut1 = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("SP Mirror Channel 2 (left)"))
                            settings.CutIn2 = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("SP Mirror Channel 2 (right)"))
                            settings.CutOut2 = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("SP Mirror Channel 3 (left)"))
                            settings.CutIn3 = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("SP Mirror Channel 3 (right)"))
                            settings.CutOut3 = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("SP Mirror Channel 4 (left)"))
                            settings.CutIn4 = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("SP Mirror Channel 4 (right)"))
                            settings.CutOut4 = this.getDoubleValue(settingRecord, "Variant");
                        else if (stringValue.Equals("SP Mirror Channel 1 (stain)"))
                            settings.channelName1 = this.getStringValue(settingRecord, "Variant");
                        else if (stringValue.Equals("SP Mirror Channel 2 (stain)"))
                            settings.channelName2 = this.getStringValue(settingRecord, "Variant");
                        else if (stringValue.Equals("SP Mirror Channel 3 (stain)"))
                            settings.channelName3 = this.getStringValue(settingRecord, "Variant");
                        else if (stringValue.Equals("SP Mirror Channel 4 (stain)"))
                            settings.channelName4 = this.getStringValue(settingRecord, "Variant");
                    }
                }
                finally
                {
                    var num = enumerator2 as IDisposable;
                    if (num != null)
                        num.Dispose();
                }
            }

            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Swaps before flipping, and swaps the tile maxima first, so the flips use the extents of the
    /// swapped axes. The position bounds themselves are not swapped.
    /// </summary>
    private void ApplySwappingAndFlipping(
        TileScanInfo tileScanInfo,
        int maxTileX,
        int maxTileY,
        int minPosX,
        int maxPosX,
        int minPosY,
        int maxPosY)
    {
        if (tileScanInfo.SwapXY)
        {
            var num1 = maxTileX;
            var num2 = maxTileY;
            maxTileX = num2;
            maxTileY = num1;
        }

        var enumerator = tileScanInfo.Tiles.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var current = enumerator.Current;

            if (tileScanInfo.SwapXY)
            {
                var fieldX = current.FieldX;
                var fieldY = current.FieldY;
                current.FieldX = fieldY;
                current.FieldY = fieldX;
                var posX = current.PosX;
                var posY = current.PosY;
                current.PosX = posY;
                current.PosY = posX;
            }

            // Mirrors within the range: FieldX becomes maxTileX − FieldX, and PosX is reflected
            // across [minPosX, maxPosX]. Example: min 0, max 1000 and PosX 200 give 800.
            if (tileScanInfo.FlipX)
            {
                current.FieldX = maxTileX - current.FieldX;
                current.PosX = minPosX + maxPosX - current.PosX;
            }

            if (tileScanInfo.FlipY)
            {
                current.FieldY = maxTileY - current.FieldY;
                current.PosY = minPosY + maxPosY - current.PosY;
            }
        }

        GC.KeepAlive(this);
    }

    /// <summary>
    /// Returns the attribute value, or an empty string when the node is null, the attribute is
    /// missing or any exception occurs, for example on a node without an attribute collection.
    /// </summary>
    private string getStringValue(XmlNode node, string attributeName)
    {
        try
        {
            if (node is null)
                return string.Empty;
            else
            {
                var namedItem = node.Attributes[attributeName];
                if (namedItem != null)
                {
                    var result = namedItem.Value;
                    GC.KeepAlive(this);
                    return result;
                }
                else
                    return string.Empty;
            }
        }
        catch (Exception)
        {
            GC.KeepAlive(this);
            return string.Empty;
        }
    }
}
