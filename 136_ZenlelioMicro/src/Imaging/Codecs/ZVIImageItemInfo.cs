/*
 * Holds the header of one stored image item and converts it between a compound-storage token
 * stream and an image sub-block. LoadFromOleStream and SaveToOleStream walk the same token
 * sequence: version, reserved values, names, size, pixel type, count, bit depth, a 16-byte subtype
 * field, eight coordinate ids, layers, tags, scaling and two trailing objects. A change to one of
 * them must be mirrored in the other. InitializeSubBlock maps coordinate ids and stage-position
 * tags onto a sub-block's bounds, and InitializeFromSubBlock writes stage positions and index tags
 * back into the tags. Tags, scaling and layers are created on first access through their
 * properties.
 */
#region

using System;
using System.Windows;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Win32.Storage;

#endregion

namespace Zenlelio.Micro.Imaging.Codecs
{
    public class ZVIImageItemInfo
    {
        #region ctor
        /// <summary>
        /// Starts as an 8-bit grey item, so Stride and ImageDataSize already have values before any
        /// load.
        /// </summary>
        public ZVIImageItemInfo()
        {
            this.pixelType = PixelType.Gray8;
            this.validBitsPerPixel = PixelHelper.GetBitsPerPixel(PixelType.Gray8);
        }
        #endregion

        #region private members
        private string typeDescription;
        private string fileName;
        private int width;
        private int height;
        private int count;
        private PixelType pixelType;
        private int validBitsPerPixel;
        /// <summary>
        /// Written back unchanged on save and replaced by a load. Its value decides whether
        /// LoadFromOleStream runs the GUID check and reads the trailing tokens.
        /// </summary>
        private int version = 0x30001003;
        private GraphicLayerCollection layers;
        private ZviTagCollection zviTags;
        private Scaling scaling;
        /// <summary>
        /// Eight slots indexed by Zi.CoordinateDimensionId. Load and save both loop over exactly 8
        /// entries, so an array assigned through CoordinateIds needs at least that many.
        /// </summary>
        private int[] coordinateIds = new int[8];
        private bool isMosaicImage = false;
        private string documentSubtype = null;
        /// <summary>
        /// Set only when an item of an older version carries one of three listed subtype GUIDs;
        /// otherwise it keeps its default value.
        /// </summary>
        private ImageDimension forceDimension205;
        #endregion

        #region public

        /// <summary>
        /// Row length in bytes with no padding; for example, 1024 pixels of a 2-byte type give
        /// 2048.
        /// </summary>
        public int Stride
        {
            get { return width * PixelHelper.GetBytesPerPixel(this.pixelType); }
        }

        public PixelType PixelType
        {
            get { return pixelType; }
        }

        public int ValidBitsPerPixel
        {
            get { return validBitsPerPixel; }
        }

        public long ImageDataSize
        {
            get { return PixelHelper.GetBytesPerPixel(pixelType) * width * height; }
        }

        public ImageDimension ForceDimension205
        {
            get { return forceDimension205; }
        }

        public string DocumentSubtype
        {
            get { return documentSubtype; }
            set { documentSubtype = value; }
        }
        /// <summary>
        /// InitializeSubBlock also sets this to true when the P coordinate is above 0, and nothing
        /// there clears it. InitializeFromSubBlock writes the P index tag only while this is true.
        /// </summary>
        public bool IsMosaicImage
        {
            get { return isMosaicImage; }
            set { isMosaicImage = value; }
        }

        public int IdZ
        {
            get { return coordinateIds[(int)Zi.CoordinateDimensionId.Z]; }
            set { coordinateIds[(int)Zi.CoordinateDimensionId.Z] = value; }
        }
        public int IdT
        {
            get { return coordinateIds[(int)Zi.CoordinateDimensionId.T]; }
            set { coordinateIds[(int)Zi.CoordinateDimensionId.T] = value; }
        }
        public int IdC
        {
            get { return coordinateIds[(int)Zi.CoordinateDimensionId.C]; }
            set { coordinateIds[(int)Zi.CoordinateDimensionId.C] = value; }
        }
        public int IdP
        {
            get { return coordinateIds[(int)Zi.CoordinateDimensionId.P]; }
            set { coordinateIds[(int)Zi.CoordinateDimensionId.P] = value; }
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }
        public int Height
        {
            get { return height; }
            set { height = value; }
        }
        public int Count
        {
            get { return count; }
            set { count = value; }
        }
        /// <summary>
        /// Creates an empty collection when none exists, so reading tags on a fresh instance never
        /// returns null.
        /// </summary>
        public ZviTagCollection ZviTags
        {
            get
            {
                if (zviTags == null)
                {
                    zviTags = new ZviTagCollection();
                }
                return zviTags;
            }
            set { zviTags = value; }
        }
        public Scaling Scaling
        {
            get
            {
                if (scaling == null)
                {
                    scaling = new Scaling();
                }
                return scaling;
            }
            set { scaling = value; }
        }
        public GraphicLayerCollection Layers
        {
            get
            {
                if (layers == null)
                {
                    layers = new GraphicLayerCollection();
                }
                return layers;
            }
            set { layers = value; }
        }
        public int[] CoordinateIds
        {
            get { return coordinateIds; }
            set { coordinateIds = value; }
        }

        #endregion

        #region static helper methods

        /// <summary>
        /// Converts a stage position, taken in micrometres, into the pixel where the image's left
        /// or top edge starts. It multiplies by pixels per micrometre and subtracts half the image
        /// size (integer division). Example: 0.5 µm per pixel, position 1000 and width 1024 give 2
        /// × 1000 − 512 = 1488.
        /// </summary>
        public static int GetPixelStartFromStagePosition(string dimension, double stagePosition, Scaling scaling, int imageSize)
        {
            double scaleFactor = GetScaleFactor(dimension, scaling, true);
            double start = (scaleFactor * stagePosition) - (imageSize / 2);
            return (int)Math.Round(start);
        }

        /// <summary>
        /// Reads the micrometre length of one pixel along the named axis. A null scaling, a missing
        /// or non-distance entry, or a non-positive length all give 1.0. With invers set the
        /// reciprocal is returned, which turns micrometres per pixel into pixels per micrometre.
        /// </summary>
        public static double GetScaleFactor(string dimension, Scaling scaling, bool invers)
        {
            double scale = 1.0;
            if (scaling != null)
            {
                var distanceUnit = scaling[dimension] as DistanceUnitItem;
                if (distanceUnit != null)
                {
                    if (distanceUnit.TotalMicrometers > 0)
                    {
                        scale = distanceUnit.TotalMicrometers;
                    }
                }
            }
            if (invers)
            {
                scale = 1.0 / scale;
            }
            return scale;
        }

        #endregion

        #region internal methods
        public void InitializeSubBlock(ImageSubBlock subBlock, Scaling scaling)
        {
            // The block is sized first, and then the C, T and Z ids and the P id (as the M start)
            // are copied into its bounds.
            subBlock.Initialize(this.PixelType, this.Width, this.Height);
            subBlock.Bounds.StartC = this.IdC;
            subBlock.Bounds.StartT = this.IdT;
            subBlock.Bounds.StartZ = this.IdZ;
            subBlock.Bounds.StartM = this.IdP;
            if (subBlock.Bounds.StartM > 0)
            {
                this.isMosaicImage = true;
            }
            // StartX and StartY are set only when the matching stage tag exists; otherwise they
            // keep whatever Initialize left.
            if (ZviTags.Contains(ZviTagIds.StageXPosition))
            {
                subBlock.Bounds.StartX = GetPixelStartFromStagePosition("X", ZviTags[ZviTagIds.StageXPosition].DoubleValue, scaling, Width);
            }
            if (ZviTags.Contains(ZviTagIds.StageYPosition))
            {
                subBlock.Bounds.StartY = GetPixelStartFromStagePosition("Y", ZviTags[ZviTagIds.StageYPosition].DoubleValue, scaling, Height);
            }
        }

        /// <summary>
        /// The scaling argument must not be null, because its Items are read directly. Stage
        /// positions are written as the image centre in micrometres, the inverse of
        /// GetPixelStartFromStagePosition. For example, StartX 1488, width 1024 and 0.5 µm per
        /// pixel give 0.5 × (1488 + 512) = 1000.
        /// </summary>
        public void InitializeFromSubBlock(ImageSubBlock subBlock, Scaling scaling, int idP)
        {
            Width = subBlock.PixelBounds.SizeX;
            Height = subBlock.PixelBounds.SizeY;
            this.pixelType = subBlock.PixelType;
            this.validBitsPerPixel = PixelHelper.GetBitsPerPixel(subBlock.PixelType);
            IdC = subBlock.Bounds.StartC;
            IdT = subBlock.Bounds.StartT;
            IdZ = subBlock.Bounds.StartZ;
            IdP = idP;
            double scaleX = 1.0;
            double scaleY = 1.0;
            // An empty scaling keeps both factors at 1.0, so the positions are then in pixels.
            if (scaling.Items.Count > 0)
            {
                scaleX = GetScaleFactor("X", scaling, false);
                scaleY = GetScaleFactor("Y", scaling, false);
            }
            double posX = scaleX * (subBlock.Bounds.StartX + Width / 2);
            MetadataToTagsConverter.SetTagValue(this.ZviTags, ZviTagIds.StageXPosition, posX);
            double posY = scaleY * (subBlock.Bounds.StartY + Height / 2);
            MetadataToTagsConverter.SetTagValue(this.ZviTags, ZviTagIds.StageYPosition, posY);

            // When the block has an OriginalBounds tag with valid X and Y starts, the same centre
            // formula is applied to those starts. The results are stored as the original U/V
            // coordinates, next to the stage positions taken from the current bounds.
            string originalBoundsString = subBlock.Metadata.Tags["OriginalBounds"];
            if (!string.IsNullOrEmpty(originalBoundsString))
            {
                SubsetBounds originalBounds = new SubsetBounds();
                originalBounds.LoadFromXmlString(originalBoundsString);
                if (originalBounds.ValidX && originalBounds.ValidY)
                {
                    posX = scaleX * (originalBounds.StartX + subBlock.PixelBounds.SizeX / 2);
                    posY = scaleY * (originalBounds.StartY + subBlock.PixelBounds.SizeY / 2);
                    MetadataToTagsConverter.SetTagValue(ZviTags, ZviTagIds.ImageOrgCoordinateU, posX);
                    MetadataToTagsConverter.SetTagValue(ZviTags, ZviTagIds.ImageOrgCoordinateV, posY);
                }
            }
            if (subBlock.Bounds.ValidC)
            {
                MetadataToTagsConverter.SetTagValue(this.ZviTags, ZviTagIds.ImageIndexC, subBlock.Bounds.StartC);
            }
            if (subBlock.Bounds.ValidT)
            {
                MetadataToTagsConverter.SetTagValue(this.ZviTags, ZviTagIds.ImageIndexT, subBlock.Bounds.StartT);
            }
            if (subBlock.Bounds.ValidZ)
            {
                MetadataToTagsConverter.SetTagValue(this.ZviTags, ZviTagIds.ImageIndexZ, subBlock.Bounds.StartZ);
            }
            // Depends on IsMosaicImage being set beforehand, either through the property or by an
            // earlier InitializeSubBlock call.
            if (IsMosaicImage)
            {
                MetadataToTagsConverter.SetTagValue(this.ZviTags, ZviTagIds.ImageIndexP, idP);
            }
        }


        public void LoadFromOleStream(OleStream oleStream, OleStorage parentStorage)
        {
            // Tokens must be read in exactly the order SaveToOleStream writes them. The reserved
            // integer and the one after height are read and discarded.
            version = oleStream.ReadIntegerToken();
            oleStream.ReadIntegerToken();
            typeDescription = oleStream.ReadStringToken();
            fileName = oleStream.ReadStringToken();
            width = oleStream.ReadIntegerToken();
            height = oleStream.ReadIntegerToken();
            oleStream.ReadIntegerToken();
            // The pixel type arrives as an object token holding a 64-bit integer and is then
            // mapped to the local pixel type.
            Int64 pixelType = (long)oleStream.ReadObjectToken();
            this.pixelType = ZiplPixelTypeMapper.GetPixelType((int)pixelType);
            count = oleStream.ReadIntegerToken();
            int actualBits = oleStream.ReadIntegerToken();
            // read document subtype
            byte[] documentSubTypeData = oleStream.ReadBinaryToken();
            // A leading zero byte means there is no subtype string, and documentSubtype is left
            // unchanged. Otherwise the bytes up to the first zero are taken one per character; for
            // example, 'T','O','P','O',0 becomes "TOPO".
            if (documentSubTypeData[0] != 0)
            {
                int textLength = 0;
                for (; textLength < documentSubTypeData.Length; textLength++)
                {
                    if (documentSubTypeData[textLength] == 0)
                    {
                        break;
                    }
                }
                char[] chars = new char[textLength];
                for (int idx = 0; idx < textLength; idx++)
                {
                    chars[idx] = (char)documentSubTypeData[idx];
                }

                string subType = new string(chars);
                // For older versions the same bytes are also compared as a GUID against three
                // listed values to choose the forced dimension. The Guid constructor needs the
                // array to be exactly 16 bytes long.
                if (version <= 0x30001001)
                {
                    Guid LTXResidualSignal = new Guid("{ 0xf697770d, 0x21ff, 0x11d2, { 0xbe, 0xc0, 0x00, 0x60, 0x08, 0x49, 0x3c, 0x9b } }");
                    Guid decAxioscopNominalValues = new Guid("{ 0xf6977715, 0x21ff, 0x11d2, { 0xbe, 0xc0, 0x00, 0x60, 0x08, 0x49, 0x3c, 0x9b } }");
                    Guid decObisImageRectified = new Guid("{ 0xf6977717, 0x21ff, 0x11d2, { 0xbe, 0xc0, 0x00, 0x60, 0x08, 0x49, 0x3c, 0x9b } }");
                    this.forceDimension205 = ImageDimension.None;

                    Guid blockTypeGuid = new Guid(documentSubTypeData);
                    if (blockTypeGuid == decObisImageRectified)
                    {
                        this.forceDimension205 = ImageDimension.Z;
                    }
                    else if (blockTypeGuid == decAxioscopNominalValues)
                    {
                        this.forceDimension205 = ImageDimension.C;
                    }
                    else if (blockTypeGuid == LTXResidualSignal)
                    {
                        this.forceDimension205 = ImageDimension.T;
                    }
                }
                // "Complex" is stored as "DFT", the listed names are kept, and any other text
                // clears the subtype so the tag fallback below can apply.
                switch (subType)
                {
                    case "Complex":
                        // ok supported type DFT data
                        this.documentSubtype = "DFT";
                        break;
                    case "DFT":
                    case "PSF":
                    case "TOPO":
                    case "SIM":
                        this.documentSubtype = subType;
                        break;
                    default:
                        this.documentSubtype = null;
                        break;
                }
            }

            // read coordinatess
            byte[] coordinates = oleStream.ReadBinaryToken();
            // Only the first 32 bytes are used: eight Int32 values in the machine's byte order,
            // which is the layout SaveToOleStream writes at the start of its 128-byte block.
            for (int idx = 0; idx < 8; idx++)
            {
                this.coordinateIds[idx] = BitConverter.ToInt32(coordinates, idx * sizeof(Int32));
            }
            // read ziplLayers
            ZiplLayers ziplLayers = new ZiplLayers();
            oleStream.ReadObjectToken(ziplLayers, parentStorage);
            // convert to layers
            if (ziplLayers.Count > 0)
            {
                ZiplLayersToLayersConverter layerConverter = new ZiplLayersToLayersConverter();
                layerConverter.DoConvert(ziplLayers);
                this.layers = layerConverter.Layers;

                // scale annotation strokes with the image for high resolution images
                if (Width * Height > 4000 * 4000)
                {
                    // Above 16,000,000 pixels, every element in the layers found under
                    // "Annotation" is set to scale its stroke with the image.
                    GraphicLayerCollection annotations = layers?.FindLayers("Annotation");
                    if (annotations != null)
                    {
                        foreach (GraphicLayer layer in annotations)
                        {
                            foreach (GraphicElement element in layer.Elements)
                            {
                                element.StrokeZoomWithImage = true;
                            }
                        }
                    }
                }
            }

            // read tags
            zviTags = new ZviTagCollection();
            oleStream.ReadObjectToken(zviTags, parentStorage);
            // read scaling
            scaling = new Scaling();
            oleStream.ReadObjectToken(scaling, parentStorage);
            // Versions whose low 16 bits exceed 0x1001 carry two more object tokens, which are
            // read and dropped.
            if ((version & 0xFFFF) > 0x1001)
            {
                // ExtendedTags, obsolete
                oleStream.ReadObjectToken();
                // unusedExtension
                oleStream.ReadObjectToken();
            }

            int validBitsPerPixel = 0;
            if (zviTags.Contains(ZviTagIds.CameraImageValidBitsPerPixel))
            {
                validBitsPerPixel = zviTags[ZviTagIds.CameraImageValidBitsPerPixel].Int32Value;
            }
            // Valid bits take the larger of the header value and the camera tag; for example,
            // header 8 and tag 12 give 12.
            this.validBitsPerPixel = Math.Max(actualBits, validBitsPerPixel);
            // some clients write the DocumentSubType tag but leave the UID string empty
            if (string.IsNullOrEmpty(documentSubtype))
            {
                // The DocumentSubType tag is used only when the header gave no subtype, and only
                // the value "SIM" is accepted from it.
                if (zviTags.Contains(ZviTagIds.DocumentSubType))
                {
                    string subtypeString = zviTags[ZviTagIds.DocumentSubType].StringValue;
                    if (subtypeString == "SIM")
                    {
                        // just check, in case some bogus tag value is in the file...
                        this.documentSubtype = subtypeString;
                    }
                }
            }
        }

        public void LoadFromOleStorage(OleStorage itemStorage)
        {
            // The item's data sits in a child stream named "contents". The stream is disposed
            // after reading, and the storage itself is passed on for nested objects.
            using (OleStream stream = itemStorage.OpenChildStream("contents"))
            {
                LoadFromOleStream(stream, itemStorage);
            }
        }


        public void SaveToOleStream(OleStream oleStream, OleStorage parentStorage)
        {
            oleStream.WriteIntegerToken(version);
            int reserved = 0;
            oleStream.WriteIntegerToken(reserved);
            oleStream.WriteStringToken(typeDescription);
            oleStream.WriteStringToken(fileName);
            oleStream.WriteIntegerToken(width);
            oleStream.WriteIntegerToken(height);
            // The two reserved integers are written as 0 and 1, and LoadFromOleStream discards
            // both.
            oleStream.WriteIntegerToken(1); // reserved
            oleStream.WriteIntegerToken((int)ZiplPixelTypeMapper.GetZIPixelType(this.pixelType));
            oleStream.WriteIntegerToken(count);
            oleStream.WriteIntegerToken(this.validBitsPerPixel);
            // document sub type UID
            byte[] blockTypeGuid = new byte[16];
            if (documentSubtype != null)
            {
                // Each character goes in as one byte of a zero-filled 16-byte field, cut off after
                // 16 characters. The reader stops at the first zero, so names of up to 16
                // characters round-trip. A subtype that was read as "Complex" is saved as "DFT".
                for (int idx = 0; idx < 16 && idx < documentSubtype.Length; idx++)
                {
                    blockTypeGuid[idx] = (byte)documentSubtype[idx];
                }
            }
            oleStream.WriteBinaryToken(blockTypeGuid, 16);
            // write coordinates
            byte[] coordinateBytes = new byte[128];
            // The eight ids fill the first 32 bytes of a 128-byte block, and the remaining bytes
            // stay zero.
            for (int index = 0; index < 8; index++)
            {
                byte[] coord = BitConverter.GetBytes(coordinateIds[index]);
                coord.CopyTo(coordinateBytes, index * sizeof(int));
            }
            oleStream.WriteBinaryToken(coordinateBytes, 128);
            // write ziplLayers
            ZiplLayers ziplLayers = null;
            if (layers != null && layers.Count > 0)
            {
                LayersToZiplLayersConverter layerConverter = new LayersToZiplLayersConverter();
                layerConverter.DoConvert(layers);
                ziplLayers = layerConverter.Layers;
            }

            // Layers go into a sub-storage named "Layers" only when there is at least one.
            // Otherwise a NULL object token keeps the sequence aligned for the reader.
            if (ziplLayers != null)
            {
                oleStream.WriteStoredObjectToken(ziplLayers, "Layers", parentStorage);
            }
            else
            {
                oleStream.WriteObjectNULLToken();
            }
            // Tags and scaling go into sub-storages named "Tags" and "Scaling", matching the two
            // object tokens LoadFromOleStream reads after the layers.
            oleStream.WriteStoredObjectToken(zviTags, "Tags", parentStorage);
            oleStream.WriteStoredObjectToken(scaling, "Scaling", parentStorage);

            // write extended tags NULL (obsolete)
            oleStream.WriteObjectNULLToken();
            // unused extension NULL
            oleStream.WriteObjectNULLToken();
        }
        #endregion
    }
}
