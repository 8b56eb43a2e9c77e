using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace calnera.MediaHandler
{
    /// <summary>
    /// Wraps one native reader handle; every query goes straight to the native library and throws
    /// through Check when the call fails.
    /// </summary>
    internal class ImageReader : IImageReader, IZoomedImageReader
    {
        nint m_handle;
        internal ImageReader(nint handle)
        {
            m_handle = handle;
        }
        internal nint Handle
        {
            get { return m_handle; }
        }

        public bool IsMultiFile
        {
            get
            {
                bool val;
                NativeMethods.Check(NativeMethods.ImageReader_IsMultiFile(m_handle, out val));
                return val;
            }
        }

        public int ScopeCount
        {
            get
            {
                int val;
                NativeMethods.Check(NativeMethods.ImageReader_GetScopeCount(m_handle, out val));
                return val;
            }
        }

        public bool IsSparseFile
        {
            get
            {
                bool val;
                NativeMethods.Check(NativeMethods.ImageReader_IsSparseFile(m_handle, out val));
                return val;
            }
        }

        public bool IsTiled
        {
            get
            {
                bool val;
                NativeMethods.Check(NativeMethods.ImageReader_IsTilingSupported(m_handle, out val));
                return val;
            }
        }

        public bool SupportsMultiChannelRead
        {
            get
            {
                bool val;
                NativeMethods.Check(NativeMethods.ImageReader_IsMultiChannelReadingSupported(m_handle, out val));
                return val;
            }
        }

        public bool HasWellSetup
        {
            get
            {
                bool val;
                NativeMethods.Check(NativeMethods.ImageReader_HasWellSetup(m_handle, out val));
                return val;
            }
        }

        public string[] GetMultiFiles()
        {
            int multiFileCount;
            NativeMethods.Check(NativeMethods.ImageReader_GetMultiFileCount(Handle, out multiFileCount));
            List<string> multifiles = new List<string>(multiFileCount);
            for (int i = 0; i < multiFileCount; ++i)
            {
                unsafe
                {
                    char* filenamePtr;
                    NativeMethods.Check(NativeMethods.ImageReader_GetMultiFile(Handle, i, out filenamePtr));
                    string filename = Utf8Strings.PtrToStringUTF8((nint)filenamePtr);
                    // Empty or null names are skipped, so the result can be shorter than the
                    // native count.
                    if(!string.IsNullOrEmpty(filename))
                    {
                        multifiles.Add(filename);
                    }
                }
            }
            return multifiles.ToArray();
        }

        public ImportScopeInfo GetScopeInfo(int scope)
        {
            NativeMethods.mh_scope_info_t scopeInfo = new NativeMethods.mh_scope_info_t();
            NativeMethods.Check(NativeMethods.ImageReader_GetScopeInfo(m_handle, scope, ref scopeInfo));

            unsafe
            {
                string name = null;
                string scopeId = null;

                double[] timestamps = null;

                DateTime? timeStamp = null;

                if ((nint)scopeInfo.name != 0)
                {
                    name = Utf8Strings.PtrToStringUTF8((nint)scopeInfo.name);
                }

                if ((nint)scopeInfo.scopeId != 0)
                {
                    scopeId = Utf8Strings.PtrToStringUTF8((nint)scopeInfo.scopeId);
                }

                // A missing or unparseable start time leaves timeStamp null; parsing assumes UTC
                // when the text has no zone.
                string startTimeString = Utf8Strings.PtrToStringUTF8((nint)scopeInfo.startTime);
                if (!string.IsNullOrEmpty(startTimeString))
                {
                    // Invariant culture keeps parsing independent of the machine's locale.
                    if (DateTime.TryParse(startTimeString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime initialDateTime))
                    {
                        timeStamp = initialDateTime;
                    }
                }

                // With a zero count the time stamps stay null rather than an empty array.
                if (scopeInfo.deltaTCount > 0)
                {
                    timestamps = new double[scopeInfo.deltaTCount];
                    for (int i = 0; i < timestamps.Length; i++)
                    {
                        timestamps[i] = scopeInfo.deltaT[i];
                    }
                }

                ImportScopeInfo info = new ImportScopeInfo()
                {
                    pixelType = (PixelType)scopeInfo.pixelType,
                    channels = scopeInfo.channelCount,
                    x = scopeInfo.minX,
                    y = scopeInfo.minY,
                    width = scopeInfo.width,
                    height = scopeInfo.height,
                    planes = scopeInfo.planeCount,
                    frames = scopeInfo.frameCount,
                    pixelSizeX = scopeInfo.pixelSizeX,
                    pixelSizeY = scopeInfo.pixelSizeY,
                    pixelSizeZ = scopeInfo.pixelSizeZ,           
                    ambiguousStructure = scopeInfo.hasAmbiguousStructure,
                    hasColorSettings = scopeInfo.hasColorSettings,
                    scope = scope, 
                    numericScopeId = scopeInfo.numericScopeId < 0 ? null : scopeInfo.numericScopeId,
                    scopeId = scopeId,
                    Name = name,
                    frameDistance = scopeInfo.frameDistance,
                    multiscope = ScopeCount > 1,
                    isSparseFile = IsSparseFile,
                    timeStamps = timestamps, 
                    timeStamp = timeStamp,
                    backgroundColor = scopeInfo.backgroundColor,
                    dimensionId = GetDimensionId(ref scopeInfo, scope)
                };
                return info;
            }
        }

        /// <summary>
        /// Builds the dimension id from the named dimension pairs the native scope reports.
        /// </summary>
        unsafe DimensionId GetDimensionId(ref NativeMethods.mh_scope_info_t scopeInfo, int scopeIndex)
        {
            var did = new DimensionId();
            for(int i = 0; i < (int)scopeInfo.dimCount; ++i)
            {
                string name = Utf8Strings.PtrToStringUTF8((nint)scopeInfo.dimensionIds[i].dimName);
                string value = Utf8Strings.PtrToStringUTF8((nint)scopeInfo.dimensionIds[i].dimValue);
                // Entries with a missing name or value are dropped rather than added with a null
                // part.
                if(name != null && value != null)
                {
                    did.Add(name, value);
                }
            }
            if(did.Count == 0)
            {
                // With no named dimension, the scope index becomes the single identifier, so every
                // scope still has a non-empty id; for scope 3 the value is "3".
                did.Add(Dimension.Unspecific, Convert.ToString(scopeIndex));
            }
            return did;
        }

        public SparseFileRegion[] GetSparseFileRegions()
        {
            int regionsCount;
            nint regionsPtr;
            NativeMethods.Check(NativeMethods.ImageReader_GetSparseFileRegions(m_handle, out regionsCount, out regionsPtr));
            try
            {
                unsafe
                {
                    SparseFileRegion[] regions = new SparseFileRegion[regionsCount];
                    nint ptr = regionsPtr;
                    for (int i = 0; i < regionsCount; ++i)
                    {
                        var mhRegion = System.Runtime.InteropServices.Marshal.PtrToStructure<NativeMethods.mh_sparse_file_region_t>((nint)ptr);
                        ptr += System.Runtime.InteropServices.Marshal.SizeOf<NativeMethods.mh_sparse_file_region_t>();

                        var region = new SparseFileRegion()
                        {
                            Scope = mhRegion.Scope,
                            T = mhRegion.T,
                            Z = mhRegion.Z,
                            X = mhRegion.X,
                            Y = mhRegion.Y,
                            Width = mhRegion.Width,
                            Height = mhRegion.Height,
                            Channels = new int[mhRegion.ChannelCount],
                            Transform = mhRegion.Transform == null ? null : new double[6]
                            {
                                mhRegion.Transform[0],
                                mhRegion.Transform[1],
                                mhRegion.Transform[2],
                                mhRegion.Transform[3],
                                mhRegion.Transform[4],
                                mhRegion.Transform[5],
                            }
                        };
                        for(int j = 0; j < mhRegion.ChannelCount; ++j)
                        {
                            region.Channels[j] = mhRegion.Channels[j];
                        }
                        regions[i] = region;
                    }
                    return regions;
                }
            }
            finally
            {
                // The native list is freed even when copying throws; the count is passed back so
                // the library can release each region's own arrays.
                NativeMethods.ImageReader_FreeSparseFileRegions(regionsPtr, regionsCount);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the native call fails, so a channel with no
        /// settings is not an error.
        /// </summary>
        public unsafe ChannelInfo GetChannelInfo(int scope, int channel)
        {
            NativeMethods.mh_channel_settings_t channelSettings = new NativeMethods.mh_channel_settings_t();
            var retVal = NativeMethods.ImageReader_GetChannelInfo(Handle, scope, channel, ref channelSettings);
            if (retVal != NativeMethods.mh_rc_t.Success)
            {
                return null;
            }
            ChannelInfo channelInfo = new ChannelInfo();
            // Zero is treated as unset, so these values stay at the ChannelInfo defaults.
            if (channelSettings.brightness != 0.0f)
            {
                channelInfo.Brightness = channelSettings.brightness;
            }
            if (channelSettings.contrast != 0.0f)
            {
                channelInfo.Contrast = channelSettings.contrast;
            }
            if (channelSettings.gamma != 0.0f)
            {
                channelInfo.Gamma = channelSettings.gamma;
            }
            // A range is kept only when both ends are finite and differ; an empty range such as 0
            // to 0 would give no usable scaling.
            if (!double.IsNaN(channelSettings.rangeMin) && !double.IsInfinity(channelSettings.rangeMin) && !double.IsNaN(channelSettings.rangeMax) && !double.IsInfinity(channelSettings.rangeMax) && channelSettings.rangeMin != channelSettings.rangeMax)
            {
                channelInfo.Minimum = channelSettings.rangeMin;
                channelInfo.Maximum = channelSettings.rangeMax;
            }
            channelInfo.ChannelName = Utf8Strings.PtrToStringUTF8((IntPtr)channelSettings.name);

            // The length applies either to gradient points or to three parallel colour tables;
            // gradient points win when both are present.
            if (channelSettings.gradientLength != 0)
            {
                if ((nint)channelSettings.gradient != 0)
                {
                    IntPtr gradientPtr = (IntPtr)channelSettings.gradient;
                    channelInfo.Intensity = new double[channelSettings.gradientLength];
                    channelInfo.IntensityColor = new int[channelSettings.gradientLength];
                    for (int i = 0; i < channelSettings.gradientLength; i++)
                    {
                        NativeMethods.mh_gradient_point_t gp = System.Runtime.InteropServices.Marshal.PtrToStructure<NativeMethods.mh_gradient_point_t>((IntPtr)gradientPtr);
                        gradientPtr += System.Runtime.InteropServices.Marshal.SizeOf<NativeMethods.mh_gradient_point_t>();
                        channelInfo.Intensity[i] = gp.pos;
                        // Colours are built with full opacity; the components must lie in 0 to 255
                        // or FromArgb throws.
                        channelInfo.IntensityColor[i] = System.Drawing.Color.FromArgb((int)gp.R, (int)gp.G, (int)gp.B).ToArgb();
                    }
                }
                else if ((nint)channelSettings.r != 0 && (nint)channelSettings.g != 0 && (nint)channelSettings.b != 0)
                {
                    channelInfo.R = new byte[channelSettings.gradientLength];
                    channelInfo.G = new byte[channelSettings.gradientLength];
                    channelInfo.B = new byte[channelSettings.gradientLength];
                    System.Runtime.InteropServices.Marshal.Copy((IntPtr)channelSettings.r, channelInfo.R, 0, channelSettings.gradientLength);
                    System.Runtime.InteropServices.Marshal.Copy((IntPtr)channelSettings.g, channelInfo.G, 0, channelSettings.gradientLength);
                    System.Runtime.InteropServices.Marshal.Copy((IntPtr)channelSettings.b, channelInfo.B, 0, channelSettings.gradientLength);
                }
            }
            return channelInfo;
        }

        public ChannelInfo GetChannelInfo(ImageReaderRequest request)
        {
            // Only the first requested channel is described; an empty channel array throws here.
            return GetChannelInfo(request.scope, request.channels[0]);
        }

        /// <summary>
        /// Returns null when the native call fails; field and complex entries are copied out in
        /// native order.
        /// </summary>
        public unsafe Metadata GetMetadata()
        {
            NativeMethods.mh_metadata_t metaDataFields = new NativeMethods.mh_metadata_t();
            var retVal = NativeMethods.ImageReader_GetMetaData(Handle, ref metaDataFields);
            if (retVal != NativeMethods.mh_rc_t.Success)
            {
                return null;
            }
            
            Metadata metadata = new Metadata();
            metadata.Fields = new MetadataField[metaDataFields.fieldCount];

            metadata.Complex = new ComplexMetadata[metaDataFields.complexMetadataCount];

            IntPtr complexMetadata = (IntPtr)metaDataFields.complexMetadata;
            for (int i = 0; i < metaDataFields.complexMetadataCount; i++)
            {
                NativeMethods.mh_field_t cm = System.Runtime.InteropServices.Marshal.PtrToStructure<NativeMethods.mh_field_t>(complexMetadata);
                complexMetadata += System.Runtime.InteropServices.Marshal.SizeOf<NativeMethods.mh_field_t>();
                
                string key = Utf8Strings.PtrToStringUTF8((IntPtr)cm.key);
                string value = Utf8Strings.PtrToStringUTF8((IntPtr)cm.value);
                metadata.Complex[i] = new ComplexMetadata(key, value);
            }

            IntPtr fields = (IntPtr)metaDataFields.fields;
            for (int i = 0; i < metaDataFields.fieldCount; i++)
            {
                NativeMethods.mh_field_t currentField = System.Runtime.InteropServices.Marshal.PtrToStructure<NativeMethods.mh_field_t>(fields);
                fields += System.Runtime.InteropServices.Marshal.SizeOf<NativeMethods.mh_field_t>();

                string key = Utf8Strings.PtrToStringUTF8((IntPtr)currentField.key);
                string value = Utf8Strings.PtrToStringUTF8((IntPtr)currentField.value);
                metadata.Fields[i] = new MetadataField(key, value);
            }

            return metadata;
        }

        /// <summary>
        /// Returns null when the native call fails; channel fields are keyed and sorted by channel
        /// index.
        /// </summary>
        public unsafe ScopeMetadata GetScopeMetadata(int scope)
        {
            NativeMethods.mh_scope_metadata_t metaData = new NativeMethods.mh_scope_metadata_t();
            // The scope is an input field of the same structure the native call fills.
            metaData.scope = scope;
            var retVal = NativeMethods.ImageReader_GetScopeMetaData(Handle, ref metaData);
            if (retVal != NativeMethods.mh_rc_t.Success)
            {
                return null;
            }

            ScopeMetadata scopeMetadata = new ScopeMetadata();
            scopeMetadata.Fields = new MetadataField[metaData.fieldCount];
            scopeMetadata.ChannelFields = new SortedDictionary<int, string>();

            IntPtr fields = (IntPtr)metaData.fields;
            for (int i = 0; i < metaData.fieldCount; i++)
            {
                NativeMethods.mh_field_t currentField = System.Runtime.InteropServices.Marshal.PtrToStructure<NativeMethods.mh_field_t>(fields);
                fields += System.Runtime.InteropServices.Marshal.SizeOf<NativeMethods.mh_field_t>();

                string key = Utf8Strings.PtrToStringUTF8((IntPtr)currentField.key);
                string value = Utf8Strings.PtrToStringUTF8((IntPtr)currentField.value);
                scopeMetadata.Fields[i] = new MetadataField(key, value);
            }

            IntPtr channelField = (IntPtr)metaData.channelFields;
            for (int i = 0; i < metaData.channelCounts; i++)
            {
                NativeMethods.mh_channel_field_t currentChannelField = System.Runtime.InteropServices.Marshal.PtrToStructure<NativeMethods.mh_channel_field_t>(channelField);
                channelField += System.Runtime.InteropServices.Marshal.SizeOf<NativeMethods.mh_channel_field_t>();

                string value = Utf8Strings.PtrToStringUTF8((IntPtr)currentChannelField.value);
                // Add throws on a repeated channel index, so the native list must hold each index
                // at most once.
                scopeMetadata.ChannelFields.Add(currentChannelField.idx, value);
            }

            return scopeMetadata;
        }

        /// <summary>
        /// Reads a region of one scope, time point and plane into the buffer, passing the buffer's
        /// current size and type as a hint.
        /// </summary>
        public unsafe void ReadRegion(ImageReaderRequest request, ImageBuffer imageBuffer)
        {
            NativeMethods.mh_buffer_t ibuf = new NativeMethods.mh_buffer_t()
            {
                buffer = imageBuffer.DataPtr.ToPointer(),
                width = imageBuffer.SizeX,
                height = imageBuffer.SizeY,
                channelCount = imageBuffer.SizeC,
                pixelType = (int)imageBuffer.PixelType
            };
            NativeMethods.mh_rect_t region = new NativeMethods.mh_rect_t()
            {
                x = request.region.X,
                y = request.region.Y,
                width = request.region.Width,
                height = request.region.Height
            };
            // Pinning the first element throws IndexOutOfRangeException when the request has no
            // channels, which is the default for a new request; callers must name at least one
            // channel.
            fixed (int* channels = &request.channels[0])
            {
                var vin = new NativeMethods.mh_image_request_t()
                {
                    scope = request.scope,
                    timePoint = request.tick,
                    plane = request.plane,
                    channelCount = request.channels.Length,
                    channels = channels
                };
                var retVal = NativeMethods.ImageReader_ReadRegion(Handle, ref vin, ref region, ref ibuf);
                // The native call may replace the buffer, so the image buffer is reset from
                // whatever the call left in the descriptor before the return code is checked;
                // checking first would throw and leave the buffer pointing at memory it no longer
                // describes.
                imageBuffer.Reset((PixelType)ibuf.pixelType, ibuf.width, ibuf.height, ibuf.channelCount, new IntPtr(ibuf.buffer), NativeMethods.ImageReader_FreeBuffer);
                NativeMethods.Check(retVal);
            }
        }

        public unsafe TiledImageInfo GetTiledInfo(ImageReaderRequest request)
        {
            // Callers must check IsTiled first; the native tile calls are never reached for
            // untiled files.
            if (!IsTiled)
            {
                throw new InvalidOperationException("GetTiledInfo is not supported when IsTiled is false.");
            }
            fixed (int* channels = &request.channels[0])
            {
                var vin = new NativeMethods.mh_image_request_t()
                {
                    scope = request.scope, 
                    timePoint = request.tick,
                    plane = request.plane,
                    channelCount = request.channels.Length,
                    channels = channels
                };
                TiledImageInfo info = new TiledImageInfo();
                NativeMethods.Check(NativeMethods.ImageReader_GetTileInfo(Handle, ref vin, ref info));
                return info;
            }
        }

        /// <summary>
        /// Reads one tile, given by the request's tile column and row, using tile info from
        /// GetTiledInfo.
        /// </summary>
        public unsafe void ReadTile(TiledImageInfo tileInfo, ImageReaderRequest request, ImageBuffer imageBuffer)
        {
            if (!IsTiled)
            {
                throw new InvalidOperationException("ReadTile is not supported when IsTiled is false.");
            }
            NativeMethods.mh_buffer_t ibuf = new NativeMethods.mh_buffer_t()
            {
                buffer = imageBuffer.DataPtr.ToPointer(),
                width = imageBuffer.SizeX,
                height = imageBuffer.SizeY,
                channelCount = imageBuffer.SizeC,
                pixelType = (int)imageBuffer.PixelType
            };
            fixed (int* channels = &request.channels[0])
            {
                var vin = new NativeMethods.mh_image_request_t()
                {
                    scope = request.scope,
                    timePoint = request.tick,
                    plane = request.plane,
                    channelCount = request.channels.Length,
                    channels = channels
                };
                var retVal = NativeMethods.ImageReader_ReadTile(Handle, ref tileInfo, ref vin, request.tileX, request.tileY, ref ibuf);
                // The buffer is reset before checking the return code so that the native buffer,
                // possibly reallocated, is always adopted with its free function.
                imageBuffer.Reset((PixelType)ibuf.pixelType, ibuf.width, ibuf.height, ibuf.channelCount, new IntPtr(ibuf.buffer), NativeMethods.ImageReader_FreeBuffer);
                NativeMethods.Check(retVal);
            }
        }

        public unsafe WellPlateInfo GetWellPlateInfo()
        {
            // The plate calls are guarded so the native side is only asked for plate data when a
            // well setup exists.
            if (!HasWellSetup)
            {
                throw new InvalidOperationException("GetWellPlateInfo is not supported when HasWellSetup is false.");
            }
            string json = null;
            char* jsonPtr;
            NativeMethods.Check(NativeMethods.ImageReader_GetWellPlateInfo(Handle, out jsonPtr));
            json = Utf8Strings.PtrToStringUTF8((IntPtr)jsonPtr);
            // A null native string gives null rather than a deserialized object.
            if (json != null)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<WellPlateInfo>(json);
            }
            return null;
        }

        public unsafe WellLocation GetWellLocation(int scopeIndex)
        {
            if (!HasWellSetup)
            {
                throw new InvalidOperationException("GetWellLocation is not supported when HasWellSetup is false.");
            }
            string json = null;
            char* jsonPtr;
            NativeMethods.Check(NativeMethods.ImageReader_GetLocationOnPlate(Handle, scopeIndex, out jsonPtr));
            json = Utf8Strings.PtrToStringUTF8((IntPtr)jsonPtr);
            if (json != null)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<WellLocation>(json);
            }
            return null;
        }

        public int GetScopeByNumericId(int numericScopeId)
        {
            int scopeIndex;
            NativeMethods.Check(NativeMethods.ImageReader_GetScopeByNumericId(m_handle, numericScopeId, out scopeIndex));
            return scopeIndex;
        }

        public IEnumerable<PyramidLayer> GetPyramidLayers(int scopeIndex)
        {
            int size;
            IntPtr layerPtr;
            NativeMethods.Check(NativeMethods.ImageReader_GetPyramidLayers(m_handle, scopeIndex, out size, out layerPtr));
            List<PyramidLayer> layers = new List<PyramidLayer>();
            try
            {
                unsafe
                {
                    IntPtr ptr = layerPtr;
                    for (int i = 0; i < size; ++i)
                    {
                        var mhLayer = System.Runtime.InteropServices.Marshal.PtrToStructure<NativeMethods.mh_pyramid_layer_t>((nint)ptr);
                        ptr += System.Runtime.InteropServices.Marshal.SizeOf<NativeMethods.mh_pyramid_layer_t>();

                        var layer = new PyramidLayer() 
                        {
                            Bounds = (Rectangle)mhLayer.bounds,
                            Zoom = mhLayer.zoom,
                        };
                        layers.Add(layer);
                    }
                    return layers;
                }
            }
            finally
            {
                // The layer array is freed in the finally block, so the returned list must hold
                // copied values only, which the loop guarantees by building new layers.
                NativeMethods.ImageReader_FreeBuffer(layerPtr);
            }
        }

        public bool IsMaskingSupported
        {
            get
            {
                bool val;
                NativeMethods.Check(NativeMethods.ImageReader_IsMaskingSupported(m_handle, out val));
                return val;
            }
        }

        /// <summary>
        /// Reads a region at the given pyramid level; the mask is optional and may be null.
        /// </summary>
        public unsafe void ReadFromPyramidLayer(PyramidLayer pyramidLayer, ImageReaderRequest request, ImageBuffer imageBuffer, byte[] mask)
        {
            NativeMethods.mh_buffer_t ibuf = new NativeMethods.mh_buffer_t()
            {
                buffer = imageBuffer.DataPtr.ToPointer(),
                width = imageBuffer.SizeX,
                height = imageBuffer.SizeY,
                channelCount = imageBuffer.SizeC,
                pixelType = (int)imageBuffer.PixelType
            };
            fixed (int* channels = &request.channels[0])
            {
                NativeMethods.mh_rect_t rect = new NativeMethods.mh_rect_t()
                {
                    x = request.region.X,
                    y = request.region.Y,
                    width = request.region.Width,
                    height = request.region.Height
                };
                var vin = new NativeMethods.mh_image_request_t()
                {
                    scope = request.scope,
                    timePoint = request.tick,
                    plane = request.plane,
                    channelCount = request.channels.Length,
                    channels = channels
                };
                var layer = new NativeMethods.mh_pyramid_layer_t()
                {
                    bounds = (NativeMethods.mh_rect_t)pyramidLayer.Bounds,
                    zoom =  pyramidLayer.Zoom
                };
                // A null mask pins to a null pointer, so the native call receives no mask rather
                // than failing here.
                fixed(byte* maskPtr = mask)
                {
                    var retVal = NativeMethods.ImageReader_ReadFromPyramidLayer(Handle, ref vin, ref rect, ref layer, ref ibuf, maskPtr);
                    // As in ReadRegion, the buffer is reset before the return code is checked so
                    // it always matches what the native side left behind.
                    imageBuffer.Reset((PixelType)ibuf.pixelType, ibuf.width, ibuf.height, ibuf.channelCount, new IntPtr(ibuf.buffer), NativeMethods.ImageReader_FreeBuffer);
                    NativeMethods.Check(retVal);
                }
            }
        }
    }

    /// <summary>
    /// The channel array starts empty and must be filled before any read call.
    /// </summary>
    public class ImageReaderRequest
    {
        public int[] channels = new int[0];
        public int plane;
        public int tick;
        public int scope;
        public Rectangle region;
        public int tileX;
        public int tileY;
    }

    public static class ImageType
    {
        public static readonly string Flim = "Flim";
        public static readonly string Brightfield = "Brightfield";
        public static readonly string ConfocalFluorescence = "Confocal fluorescence";
        public static readonly string Image2D = "2D";
        public static readonly string Image3D = "3D";
        public static readonly string UnspecificPrefix = "Unspecific";
    }

    public class ImportScopeInfo
    {
        private string m_directory;
        private string m_filenameNoDir;
        private string m_fullFilename;

        public int channels;
        public int planes;
        public int frames;
        public int width;
        public int height;
        public int x;
        public int y;
        public int scope;
        public long? numericScopeId;
        public string scopeId;
        public string Name;
        public bool hasColorSettings;
        public double pixelSizeX;
        public double pixelSizeY;
        public double pixelSizeZ;
        public double frameDistance;
        public double[] timeStamps;
        public DateTime? timeStamp;
        public bool ambiguousStructure;
        public bool multiscope;
        public bool isSparseFile;
        public PixelType pixelType;
        public DimensionId dimensionId;
        public int backgroundColor;
        public string Filename
        {
            get
            {
                return m_fullFilename;
            }
            set
            {
                // Null is stored as an empty string, so Filename never returns null once set.
                if (value == null)
                {
                    value = String.Empty;
                }
                m_fullFilename = value;
                try
                {
                    m_directory = System.IO.Path.GetDirectoryName(value) ?? String.Empty;
                    m_filenameNoDir = System.IO.Path.GetFileName(value);
                }
                catch
                {
                    m_directory = String.Empty;
                    m_filenameNoDir = value;
                }
            }
        }
        public string Directory
        {
            get
            {
                return m_directory;
            }
        }

        public string FilenameNoDirectory
        {
            get
            {
                return m_filenameNoDir;
            }
        }

        public bool IsOnWellPlate { get; set; }

        public IMediaReaderFactory factory;

        public SparseFileRegion[] Regions { get; set; }

        /// <summary>
        /// Copies references for Regions, dimensionId and timeStamps, so copies share those
        /// objects; backgroundColor and IsOnWellPlate are left at their defaults.
        /// </summary>
        public ImportScopeInfo CreateCopy()
        {
            return new ImportScopeInfo()
            {
                Filename = Filename,
                channels = channels,
                planes = planes,
                frames = frames,
                width = width,
                height = height,
                x = x,
                y = y,
                scope = scope,
                numericScopeId = numericScopeId,
                scopeId = scopeId,
                Name = Name,
                hasColorSettings = hasColorSettings,
                pixelSizeX = pixelSizeX,
                pixelSizeY = pixelSizeY,
                pixelSizeZ = pixelSizeZ,
                frameDistance = frameDistance,
                timeStamp = timeStamp,
                ambiguousStructure = ambiguousStructure,
                pixelType = pixelType,
                factory = factory,
                multiscope = multiscope,
                isSparseFile = isSparseFile,
                Regions = Regions,
                dimensionId = dimensionId,
                timeStamps = timeStamps
            };
        }

        /// <summary>
        /// Sparse files skip the size checks, since their extent comes from regions; the pixel type
        /// must be in 1 to 8 either way.
        /// </summary>
        public bool IsValid()
        {
            if (!this.isSparseFile)
            {
                if (this.channels < 1)
                {
                    return false;
                }
                if (this.planes < 1)
                {
                    return false;
                }
                if (this.frames < 1)
                {
                    return false;
                }
                if (this.width < 1)
                {
                    return false;
                }
                if (this.height < 1)
                {
                    return false;
                }
            }
            if ((int)this.pixelType < 1 || (int)this.pixelType > 8)
            {
                return false;
            }

            return true;
        }
    }

    public record MetadataField(string K, string V);
    public record ComplexMetadata(string Type, string Data);

    public class Metadata
    {
        public ComplexMetadata[] Complex;

        public MetadataField[] Fields;
    }

    public class ScopeMetadata
    {
        public MetadataField[] Fields;

        public SortedDictionary<int, string> ChannelFields;
    }

    public class MetadataKeys
    {
        public static readonly string GENERAL_TITLE = "generalTitle";
        public static readonly string GENERAL_DESCRIPTION = "generalDescription";
        public static readonly string GENERAL_KEYWORDS = "generalKeywords";
        public static readonly string GENERAL_RATING = "generalRating";

        public static readonly string IMAGING_DEVICE = "imagingDevice";
        public static readonly string CAMERA_ADAPTER = "cameraAdapter";
        public static readonly string ACQUISITION_DATE = "imageAcquisitionDateTime";

        public static readonly string IMAGE_APPLICATION = "imageApplication";
        public static readonly string IMAGE_COMMENT = "imageComment";

        public static readonly string MICROSCOPE_NAME = "microscopeName";
        public static readonly string MICROSCOPE_TYPE = "microscopeType";

        public static readonly string OBJECTIVE_NAME = "objectiveName";
        public static readonly string OBJECTIVE_MAGNIFICATION = "objectiveMagnification";

        public static readonly string CHANNEL_CONSTRASTMETHOD = "channelContrastMethod";
        public static readonly string CHANNEL_REFLECTOR = "channelReflector";
        public static readonly string CHANNEL_LIGHTSOURCE = "channelLightSource";

    }

    public static class Projection
    {
        public static readonly string MaximumIntensity = "MaxIntensityProjection";
        public static readonly string SumIntensity = "SumIntensityProjection";
    }

    public class SparseFileRegion
    {
        public int X { get; init; }

        public int Y { get; init; }

        public int Z { get; init; }

        public int T { get; init; }

        public int Scope { get; init; }

        public int Width { get; init; }

        public int Height { get; init; }

        public double[] Transform { get; init; }

        public int[] Channels { get; init; } = Array.Empty<int>();
    }
}
