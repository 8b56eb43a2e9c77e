/*
 * Declares the P/Invoke surface of one native library and the structs exchanged with it. A
 * registry handle comes from MediaHandlerRegistry_Create and is passed first to the other
 * MediaHandlerRegistry_ functions, which hand out factory handles. MediaReaderFactory_Open turns a
 * factory handle into a reader handle, which MediaReaderFactory_Close takes back. Most functions
 * return mh_rc_t, which Check turns into an exception whose text comes from
 * MediaHandlerRegistry_GetLastError. Struct field order, types and Pack must match the native
 * declarations byte for byte, or the exchanged data is read at the wrong offsets.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;


namespace calnera.MediaHandler
{
    class NativeMethods
    {
        /// <summary>
        /// Every DllImport below resolves against this single name; the runtime probes for it with
        /// the platform's usual file-name decorations.
        /// </summary>
        const string DLL_NAME = "MediaHandlerRegistryC";

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern void MediaHandlerRegistry_GetLastError(out IntPtr error, out Int32 size);

        /// <summary>
        /// The folder goes in as UTF-8 because of the LPUTF8Str attribute, which overrides
        /// CharSet.Unicode for this and every other string parameter here. The returned IntPtr is
        /// the handle that Release takes back.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern IntPtr MediaHandlerRegistry_Create([MarshalAs(UnmanagedType.LPUTF8Str)] string mediaHandlerFolder);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaHandlerRegistry_Release(IntPtr handle);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaHandlerRegistry_GetMediaReaderFactory(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName, out IntPtr factory);
        
        /// <summary>
        /// The property list is pinned and passed by reference, but the marshaller does not touch
        /// the memory its fields pointer addresses, so that memory must stay fixed until the call
        /// returns.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaHandlerRegistry_GetMediaReaderFactoryWithProps(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName, ref mh_property_list_t properties, out IntPtr factory);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaHandlerRegistry_GetMediaReaderFactoryById(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, out IntPtr factory);

        /// <summary>
        /// Both delegates are marshaled as function pointers. The runtime keeps them alive only for
        /// this call, so if the native side keeps them, the caller must hold references for as long
        /// as they can be invoked.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaHandlerRegistry_Initialize(IntPtr handle, Callbacks.Progress progress, Callbacks.Log logger);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaHandlerRegistry_GetMediaReaderFactoryCount(IntPtr handle, out int factoryCount);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaHandlerRegistry_GetMediaReaderFactoryAt(IntPtr handle, int index, out IntPtr factory);

        /// <summary>
        /// Factories come back as an unmanaged array of handles, which is why the out parameter is
        /// IntPtr* and the declaration is unsafe.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe mh_rc_t MediaHandlerRegistry_GetMediaReaderFactories(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string contentTypeId, out int factoryCount, out IntPtr* factories);

        /// <summary>
        /// Returns the count directly instead of an mh_rc_t, so Check has no code to inspect here.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern int MediaHandlerRegistry_GetContentTypeCount(IntPtr handle);
        
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaHandlerRegistry_GetContentType(IntPtr handle, int index, ref mh_content_type_t contentType);
        
        /// <summary>
        /// Fills the same mh_content_type_t shape as GetContentType, here for the content type
        /// resolved from the file name.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaHandlerRegistry_ResolveContentType(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName, ref mh_content_type_t contentType);
        
        /// <summary>
        /// With no MarshalAs, this bool return is marshaled as a four-byte value. The same holds
        /// for MediaReaderFactory_IsEnabled, for the bool parameter of SetEnabled and for the out
        /// bool parameters below, unlike the struct fields marked U1.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern bool MediaHandlerRegistry_HasContentTypeReader(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string contentTypeId, [MarshalAs(UnmanagedType.LPUTF8Str)] string factoryId);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaReaderFactory_Open(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName, out IntPtr reader);

        /// <summary>
        /// The same fixed-memory rule as for MediaRegistry_GetMediaReaderFactoryWithProps applies
        /// to the properties' fields pointer.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaReaderFactory_OpenWithProps(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName, ref mh_property_list_t properties, out IntPtr reader);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaReaderFactory_SetOption(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string key, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern bool MediaReaderFactory_IsEnabled(IntPtr handle);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaReaderFactory_SetEnabled(IntPtr handle, bool value);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaReaderFactory_Close(IntPtr handle, IntPtr reader);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaReaderFactory_GetId(IntPtr handle, out IntPtr key);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaReaderFactory_GetName(IntPtr handle, out IntPtr name);

        /// <summary>
        /// The same delegate lifetime rule as for Initialize applies here and to
        /// SetReleaseFileCallback.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaReaderFactory_SetOpenFileCallback(IntPtr handle, Callbacks.OpenFile callback);
        
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t MediaReaderFactory_SetReleaseFileCallback(IntPtr handle, Callbacks.ReleaseFile callback);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_GetScopeCount(IntPtr handle, out int count);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_IsMultiChannelReadingSupported(IntPtr handle, out bool isSupported);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_IsMultiFile(IntPtr handle, out bool isMultiFile);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_GetMultiFileCount(IntPtr handle, out int fileNameCount);

        /// <summary>
        /// A C# char is two bytes, so this char* reads the name as 16-bit units, unlike the UTF-8
        /// strings these declarations send in.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe mh_rc_t ImageReader_GetMultiFile(IntPtr handle, int index, out char* fileName);
        
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern void ImageReader_FreeBuffer(IntPtr buffer);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_IsSparseFile(IntPtr handle, out bool isSparseFile);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_IsTilingSupported(IntPtr handle, out bool isSupported);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_HasWellSetup(IntPtr handle, out bool hasSetup);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_GetScopeInfo(IntPtr handle, Int32 scopeIndex, ref mh_scope_info_t info);

        /// <summary>
        /// Yields a count and an unmanaged array pointer; FreeSparseFileRegions below takes the
        /// same pointer-and-count pair.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_GetSparseFileRegions(IntPtr handle, out Int32 count, out IntPtr regions);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern void ImageReader_FreeSparseFileRegions(IntPtr regions, Int32 count);

        /// <summary>
        /// Fills TiledImageInfo by reference; ReadTile then takes that same struct back together
        /// with tile coordinates.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_GetTileInfo(IntPtr handle, ref mh_image_request_t request, ref TiledImageInfo tileInfo);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_ReadRegion(IntPtr handle, ref mh_image_request_t request, ref mh_rect_t region, ref mh_buffer_t buffer);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_ReadTile(IntPtr handle, ref TiledImageInfo tileInfo, ref mh_image_request_t request, int tileX, int tileY, ref mh_buffer_t buffer);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_GetChannelInfo(IntPtr handle, int scope, int channel, ref mh_channel_settings_t settings);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe mh_rc_t ImageReader_GetWellPlateInfo(IntPtr handle, out char* wellPlateInfo);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe mh_rc_t ImageReader_GetLocationOnPlate(IntPtr handle, int scope, out char* wellDescription);        

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_GetScopeByNumericId(IntPtr handle, int numericScopeId, out int scopeIndex);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_GetPyramidLayers(IntPtr handle, int scope, out Int32 count, out IntPtr pyramidLayers);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_IsMaskingSupported(IntPtr handle, out bool isMaskingSupported);

        /// <summary>
        /// mask is a raw byte pointer, so a managed mask array must be pinned, for example with
        /// fixed, for the whole call.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern unsafe mh_rc_t ImageReader_ReadFromPyramidLayer(IntPtr handle, ref mh_image_request_t request, ref mh_rect_t region, ref mh_pyramid_layer_t pyramidLayer, ref mh_buffer_t buffer, byte* mask);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_GetMetaData(IntPtr handle, ref mh_metadata_t metadata);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
        public static extern mh_rc_t ImageReader_GetScopeMetaData(IntPtr handle, ref mh_scope_metadata_t scopeMetadata);
        
        /// <summary>
        /// Success returns normally; InvalidArgument becomes ArgumentException and StreamChanged
        /// becomes StreamChangedException. Error, or any number outside the enum, falls to the
        /// default branch as a plain Exception. For example, a call returning 2 lands on
        /// InvalidArgument and throws ArgumentException with the native error text.
        /// </summary>
        public static void Check(mh_rc_t rc)
        {
            switch (rc)
            {
                case mh_rc_t.Success:
                    break;
                case mh_rc_t.InvalidArgument:
                    throw new ArgumentException(GetLastError());
                case mh_rc_t.StreamChanged:
                    throw new StreamChangedException(GetLastError());
                default:
                    throw new Exception(GetLastError());
            }
        }

        /// <summary>
        /// The error comes back as a pointer plus a size, which Utf8Strings.PtrToStringUTF8
        /// decodes. The text is fetched only when Check throws, so it reflects what the native side
        /// holds at that moment.
        /// </summary>
        private static string GetLastError()
        {
            MediaHandlerRegistry_GetLastError(out var error, out var size);

            return Utf8Strings.PtrToStringUTF8(error, size);
        }

        /// <summary>
        /// Members are numbered implicitly: Success 0, Error 1, InvalidArgument 2, StreamChanged 3.
        /// The int returned by native code is read directly as these values, so the native
        /// numbering must match.
        /// </summary>
        public enum mh_rc_t
        {
           Success,
           Error,
           InvalidArgument,
           StreamChanged
        }

        /// <summary>
        /// Pack = 4 places rangeMin at offset 12, right after the three floats, instead of 16. On a
        /// 64-bit process colorMode sits at 28, name at 32, gradientLength at 40 and gradient at
        /// 44.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct mh_channel_settings_t
        {
            public float gamma = 0f;
            public float brightness = 0f;
            public float contrast = 0f;
            public double rangeMin = double.NaN;
            public double rangeMax = double.NaN;
            public mh_colormode_t colorMode = mh_colormode_t.Values;
            public unsafe char* name = null;
            public Int32 gradientLength = 0;
            public unsafe mh_gradient_point_t* gradient = null;
            public Int32 gradationCurveLength = 0;
            public unsafe mh_gradation_curve_point_t* gradationCurve = null;
            public unsafe byte* r = null;
            public unsafe byte* g = null;
            public unsafe byte* b = null;

            /// <summary>
            /// Struct field initializers run only through a constructor. This empty one makes new
            /// mh_channel_settings_t() start with NaN ranges, Values mode and null pointers, while
            /// default(mh_channel_settings_t) leaves rangeMin and rangeMax at 0.
            /// </summary>
            public mh_channel_settings_t()
            {
            }
        }

        /// <summary>
        /// Marshaled as a four-byte int: Values is 0 and GradationCurve is 1.
        /// </summary>
        public enum mh_colormode_t
        {
            Values,
            GradationCurve
        }

        /// <summary>
        /// Pack = 1 removes padding: R, G and B take offsets 0 to 2, pos starts at 3 and midpoint
        /// at 7, for 11 bytes instead of 12.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct mh_gradient_point_t
        {
            public byte R;
            public byte G;
            public byte B;
            public float pos;
            public float midpoint;
        }

        /// <summary>
        /// Without a StructLayout attribute this is sequential with default packing: pos at 0,
        /// value at 4, eight bytes per point.
        /// </summary>
        public struct mh_gradation_curve_point_t
        {
            public float pos;
            public float value;
        }

        /// <summary>
        /// These are byte pointers, so the text they address is 8-bit, while mh_field_t below uses
        /// char pointers holding 16-bit units; readers must decode the two differently.
        /// </summary>
        public struct mh_dim_entry_t
        {
            public unsafe byte* dimName;
            public unsafe byte* dimValue;
        }

        public struct mh_field_t
        {
            public unsafe char* key;
            public unsafe char* value;
        }

        /// <summary>
        /// With Pack = 4 the fields pointer follows count at offset 4 instead of 8 on a 64-bit
        /// process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct mh_property_list_t
        {
            public Int32 count = 0;
            public unsafe mh_field_t* fields = null;

            /// <summary>
            /// Needed so that new mh_property_list_t() applies the zero and null initializers
            /// above.
            /// </summary>
            public mh_property_list_t()
            {
            }
        }

        /// <summary>
        /// The two Int32 counts fill the first eight bytes, so both pointers start at offset 8 on a
        /// 64-bit process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct mh_metadata_t
        {
            public Int32 fieldCount = 0;
            public Int32 complexMetadataCount = 0;
            public unsafe mh_field_t* fields = null;
            public unsafe mh_field_t* complexMetadata = null;

            public mh_metadata_t()
            {
            }
        }

        /// <summary>
        /// Three Int32 values take 12 bytes, so Pack = 4 puts fields at 12 rather than 16, and
        /// channelFields at 20 on a 64-bit process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct mh_scope_metadata_t
        {
            public Int32 scope = 0;
            public Int32 fieldCount = 0;
            public Int32 channelCounts = 0;
            public unsafe mh_field_t* fields = null;
            public unsafe mh_channel_field_t* channelFields = null;

            public mh_scope_metadata_t()
            {
            }
        }

        /// <summary>
        /// With Pack = 4 the value pointer sits at offset 4, making each entry 12 bytes on a 64-bit
        /// process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct mh_channel_field_t
        {
            public Int32 idx;
            public unsafe char* value;
        }

        /// <summary>
        /// On a 64-bit process, with Pack = 4, the ten pointer and eight-byte fields end at offset
        /// 80. The eleven Int32 fields run from 80 to 124, and the two bools take 124 and 125, for
        /// a total size of 128.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct mh_scope_info_t
        {
            public unsafe byte* scopeId;
            public Int64 numericScopeId;
            public double pixelSizeX;
            public double pixelSizeY;
            public double pixelSizeZ;
            public double frameDistance;
            public unsafe char* name;
            public unsafe double* deltaT;
            public unsafe byte* startTime;
            public unsafe mh_dim_entry_t* dimensionIds;
            public Int32 minX;
            public Int32 minY;
            public Int32 width;
            public Int32 height;
            public Int32 channelCount;
            public Int32 planeCount;
            public Int32 frameCount;
            public Int32 deltaTCount;
            public Int32 pixelType;
            public Int32 dimCount;
            public Int32 backgroundColor;
            /// <summary>
            /// U1 makes each bool a single byte. Without it a bool field is marshaled as four
            /// bytes, which would shift hasColorSettings and change the struct size.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)] public bool hasAmbiguousStructure;
            [MarshalAs(UnmanagedType.U1)] public bool hasColorSettings;
        }

        /// <summary>
        /// With no StructLayout attribute this is sequential with default packing: eight Int32 take
        /// 32 bytes, so Channels sits at 32 and Transform at 40 on a 64-bit process.
        /// </summary>
        public struct mh_sparse_file_region_t
        {
            public Int32 X;
            public Int32 Y;
            public Int32 Z;
            public Int32 T;
            public Int32 Scope;
            public Int32 Width;
            public Int32 Height;
            public Int32 ChannelCount;
            public unsafe Int32* Channels;
            public unsafe double* Transform;
        }

        /// <summary>
        /// bounds takes 16 bytes, so zoom starts at offset 16.
        /// </summary>
        public struct mh_pyramid_layer_t
        {
            public mh_rect_t bounds;
            public double zoom;
        }

        /// <summary>
        /// The channels pointer follows four Int32 at offset 16 on a 64-bit process; the memory it
        /// addresses must stay fixed for the call.
        /// </summary>
        public struct mh_image_request_t
        {
            public Int32 scope;
            public Int32 timePoint;
            public Int32 plane;
            public Int32 channelCount;
            public unsafe Int32* channels;
        }

        public struct mh_rect_t
        {
            public Int32 x;
            public Int32 y;
            public int width;
            public int height;

            /// <summary>
            /// The conversion copies field by field with no range change, because both sides use
            /// 32-bit ints. For example, Rectangle(10, 20, 300, 200) becomes x 10, y 20, width 300,
            /// height 200, and converting back yields an equal Rectangle.
            /// </summary>
            public static implicit operator mh_rect_t(Rectangle r)
            {
                return new mh_rect_t()
                {
                    x = r.X,
                    y = r.Y,
                    width = r.Width,
                    height = r.Height
                };
            }

            public static implicit operator Rectangle(mh_rect_t r)
            {
               return new Rectangle(r.x, r.y, r.width, r.height);
            }
        }

        /// <summary>
        /// The marshaller passes only the pointer, not the pixels, so the memory buffer addresses
        /// must stay pinned until the read call returns.
        /// </summary>
        public struct mh_buffer_t
        {
            public Int32 width;
            public Int32 height;
            public int channelCount;
            public Int32 pixelType;
            public unsafe void* buffer;
        }

        /// <summary>
        /// On a 64-bit process the three char pointers take 24 bytes. hasReader is one byte at 24,
        /// and the struct pads to 32.
        /// </summary>
        public struct mh_content_type_t
        {
            public unsafe char* id;
            public unsafe char* name;
            public unsafe char* extensions;
            [MarshalAs(UnmanagedType.U1)]
            public bool hasReader;
        }
    }
}
