/*
 * Stand-in for the maker's native library ZenlelioNative.dll (built here as libZenlelioNative.so),
 * which Zenlelio.Micro.Native loads with LoadLibrary/dlopen and binds by export name.
 * Zstd compression and decompression (with the high/low byte packing of 16-bit data) are real,
 * through the system's libzstd. Every other export (LibTiff, LSM import, movie writer, WIC JPEG-XR,
 * URB writer, cracks-to-polygon, memory helpers, key generation and the integrity check
 * "DoInitialize"/"Cleanup") answers with an error: those parts are not available with this stand-in.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* the few libzstd calls used (declared here, libzstd-dev is not installed) */
size_t ZSTD_compress(void *dst, size_t dstCapacity, const void *src, size_t srcSize, int compressionLevel);
size_t ZSTD_decompress(void *dst, size_t dstCapacity, const void *src, size_t compressedSize);
size_t ZSTD_compressBound(size_t srcSize);
unsigned ZSTD_isError(size_t code);
unsigned long long ZSTD_getFrameContentSize(const void *src, size_t srcSize);
int ZSTD_minCLevel(void);
int ZSTD_maxCLevel(void);
int ZSTD_defaultCLevel(void);
#define ZSTD_CONTENTSIZE_UNKNOWN (0ULL - 1)
#define ZSTD_CONTENTSIZE_ERROR (0ULL - 2)

#define EXPORT __attribute__((visibility("default")))

typedef struct
{
    char message[200];
    uint8_t dword_parameter_valid;
    uint32_t dword_parameter;
} error_information;

typedef struct
{
    int minimum_compression_level;
    int maximum_compression_level;
    int default_compression_level;
} compression_constants;

typedef struct
{
    int level;
} compressor;

enum
{
    ErrorOutputBufferTooSmall = 300,
    ErrorContentSizeUnknown = 400,
    ErrorInvalidData = 401,
    ErrorDestinationTooSmall = 402,
    ErrorUnspecified = 403,
    ErrorInvalidArgument = 1,
    ErrorNotAvailable = 2,
};

static int fail(error_information *e, int code, const char *text)
{
    if (e != NULL)
    {
        memset(e, 0, sizeof(*e));
        strncpy(e->message, text, sizeof(e->message) - 1);
    }

    return code;
}

EXPORT void ZenlelioNative_FreeMemory(void *p)
{
    free(p);
}

EXPORT int ZstdGetCompressionConstants(compression_constants *c, error_information *e)
{
    if (c == NULL)
        return fail(e, ErrorInvalidArgument, "null argument");
    c->minimum_compression_level = ZSTD_minCLevel();
    c->maximum_compression_level = ZSTD_maxCLevel();
    c->default_compression_level = ZSTD_defaultCLevel();
    return 0;
}

EXPORT int CreateZstdCompressor(const void *options, void **handle, error_information *e)
{
    compressor *c = (compressor *)calloc(1, sizeof(compressor));
    if (c == NULL)
        return fail(e, ErrorUnspecified, "out of memory");
    c->level = ZSTD_defaultCLevel();
    *handle = c;
    return 0;
}

EXPORT int DestroyZstdCompressor(void *handle, error_information *e)
{
    free(handle);
    return 0;
}

EXPORT int ZstdCompressor_CalculateMaxCompressedSize(void *handle, uint64_t size, uint64_t *max_size, error_information *e)
{
    *max_size = ZSTD_compressBound((size_t)size);
    return 0;
}

static void high_low_byte_pack(const uint8_t *src, size_t size, uint8_t *dst)
{
    size_t half = size / 2;
    for (size_t i = 0; i < half; i++)
    {
        dst[i] = src[2 * i];
        dst[half + i] = src[2 * i + 1];
    }
}

/* options: "compression_level=N;pre_processing_mode=M" (both optional) */
static void parse_options(const char *options, int *level, int *mode)
{
    if (options == NULL)
        return;
    const char *p = strstr(options, "compression_level=");
    if (p != NULL)
        *level = atoi(p + strlen("compression_level="));
    p = strstr(options, "pre_processing_mode=");
    if (p != NULL)
        *mode = atoi(p + strlen("pre_processing_mode="));
}

EXPORT int ZstdCompressor_Compress(void *handle, const void *src, uint64_t size_src, void *dst, uint64_t size_dst,
                                   const char *options, uint64_t *size_out, error_information *e)
{
    compressor *c = (compressor *)handle;
    int level = c != NULL ? c->level : ZSTD_defaultCLevel();
    int mode = 0;
    parse_options(options, &level, &mode);
    const void *input = src;
    uint8_t *packed = NULL;
    if (mode == 1)
    {
        if (size_src % 2 != 0)
            return fail(e, ErrorInvalidArgument, "high/low byte packing needs an even size");
        packed = (uint8_t *)malloc((size_t)size_src);
        if (packed == NULL)
            return fail(e, ErrorUnspecified, "out of memory");
        high_low_byte_pack((const uint8_t *)src, (size_t)size_src, packed);
        input = packed;
    }

    size_t r = ZSTD_compress(dst, (size_t)size_dst, input, (size_t)size_src, level);
    free(packed);
    if (ZSTD_isError(r))
        return fail(e, ErrorOutputBufferTooSmall, "the destination buffer was too small");
    *size_out = r;
    return 0;
}

EXPORT int ZstdSupport_HighLowBytePack(const void *src, size_t size, void *dst, error_information *e)
{
    if (size % 2 != 0)
        return fail(e, ErrorInvalidArgument, "high/low byte packing needs an even size");
    high_low_byte_pack((const uint8_t *)src, size, (uint8_t *)dst);
    return 0;
}

EXPORT int CreateZstdDecompressor(const void *options, void **handle, error_information *e)
{
    *handle = calloc(1, 1);
    return 0;
}

EXPORT int DestroyZstdDecompressor(void *handle, error_information *e)
{
    free(handle);
    return 0;
}

EXPORT int ZstdDecompressor_Decompress(void *handle, const void *src, size_t size_src, void *dst, size_t size_dst,
                                       size_t *size_out, error_information *e)
{
    unsigned long long content = ZSTD_getFrameContentSize(src, size_src);
    if (content == ZSTD_CONTENTSIZE_ERROR)
        return fail(e, ErrorInvalidData, "the data is no zstd frame");
    if (content != ZSTD_CONTENTSIZE_UNKNOWN && content > size_dst)
        return fail(e, ErrorDestinationTooSmall, "the destination buffer is too small");
    size_t r = ZSTD_decompress(dst, size_dst, src, size_src);
    if (ZSTD_isError(r))
        return fail(e, ErrorInvalidData, "the data could not be decompressed");
    *size_out = r;
    return 0;
}

EXPORT int ZstdDecompressor_DetermineDecompressedSize(void *handle, const void *src, size_t size_src, uint64_t *size_out,
                                                      error_information *e)
{
    unsigned long long content = ZSTD_getFrameContentSize(src, size_src);
    if (content == ZSTD_CONTENTSIZE_ERROR)
        return fail(e, ErrorInvalidData, "the data is no zstd frame");
    if (content == ZSTD_CONTENTSIZE_UNKNOWN)
        return fail(e, ErrorContentSizeUnknown, "the frame does not state its content size");
    *size_out = content;
    return 0;
}

/* the exports of the parts this stand-in does not provide */
#define NOT_AVAILABLE(name) \
    EXPORT int name(void) { return ErrorNotAvailable; }

NOT_AVAILABLE(CracksToPolygon)
NOT_AVAILABLE(CreateWicJpgXrEncoder)
NOT_AVAILABLE(DestroyWicJpgXrEncoder)
NOT_AVAILABLE(WicJpgXrEncoder_Encode)
NOT_AVAILABLE(Misc_GenerateKeyForEve)
NOT_AVAILABLE(Misc_SafeMemCpy)
NOT_AVAILABLE(Misc_ProbeMemory)
NOT_AVAILABLE(Imaging_FillBitonal)
NOT_AVAILABLE(LibTiff_GetLastErrorMessage)
NOT_AVAILABLE(CreateLibTiffWriterHandle)
NOT_AVAILABLE(DestroyLibTiffWriterHandle)
NOT_AVAILABLE(LibTiffWriter_WriteEncodedStrip)
NOT_AVAILABLE(LibTiffWriter_WriteRawStrip)
NOT_AVAILABLE(LibTiffWriter_WriteEncodedTile)
NOT_AVAILABLE(LibTiffWriter_WriteRawTile)
NOT_AVAILABLE(LibTiffWriter_SetField)
NOT_AVAILABLE(LibTiffWriter_WriteDirectory)
NOT_AVAILABLE(LibTiffWriter_Close)
NOT_AVAILABLE(LibTiffWriter_DefaultStripSize)
NOT_AVAILABLE(LibTiffWriter_Flush)
NOT_AVAILABLE(LibTiffWriter_ComputeStrip)
NOT_AVAILABLE(LibTiffWriter_ComputeTile)
NOT_AVAILABLE(LibTiffWriter_CheckpointDirectory)
NOT_AVAILABLE(LibTiffWriter_RewriteDirectory)
NOT_AVAILABLE(CreateLibTiffReaderHandle)
NOT_AVAILABLE(DestroyLibTiffReaderHandle)
NOT_AVAILABLE(LibTiffReader_TryGetField)
NOT_AVAILABLE(LibTiffReader_Close)
NOT_AVAILABLE(LibTiffReader_GetIsTiled)
NOT_AVAILABLE(LibTiffReader_ComputeStrip)
NOT_AVAILABLE(LibTiffReader_ComputeTile)
NOT_AVAILABLE(LibTiffReader_GetPixelType)
NOT_AVAILABLE(LibTiffReader_Seek)
NOT_AVAILABLE(LibTiffReader_ReadImage)
NOT_AVAILABLE(CreateAndInitializeUrbWriterHandle)
NOT_AVAILABLE(DestroyUrbWriterHandle)
NOT_AVAILABLE(UrbWriterGetFileSizes)
NOT_AVAILABLE(UrbWriterTryAppendNoWait)
NOT_AVAILABLE(UrbWriterAppendSync)
NOT_AVAILABLE(UrbWriterOverwriteSync)
NOT_AVAILABLE(UrbWriterFlush)
NOT_AVAILABLE(UrbWriterClose)
NOT_AVAILABLE(MovieWriterEnumerator_GetClassInfo)
NOT_AVAILABLE(MovieWriterEnumerator_CreateInstance)
NOT_AVAILABLE(MovieWriter_DestroyInstance)
NOT_AVAILABLE(MovieWriter_Initialize)
NOT_AVAILABLE(MovieWriter_GetInfo)
NOT_AVAILABLE(MovieWriter_Close)
NOT_AVAILABLE(MovieWriter_AddFrame)
NOT_AVAILABLE(LSMImport_CreateInstance)
NOT_AVAILABLE(LSMImport_DestroyInstance)
NOT_AVAILABLE(LSMImport_Open)
NOT_AVAILABLE(LSMImport_GetPixelTypeAndValidBitsPerPixel)
NOT_AVAILABLE(LSMImport_GetInformation)
NOT_AVAILABLE(LSMImport_GetDimensionBounds)
NOT_AVAILABLE(LSMImport_GetTileInfo)
NOT_AVAILABLE(LSMImport_GetSceneInfo)
NOT_AVAILABLE(LSMImport_ReadImage)
NOT_AVAILABLE(LSMImport_GetThumbnail)
NOT_AVAILABLE(LSMImport_GetScalingInfo)
NOT_AVAILABLE(LSMImport_GetSubBlockMetadataInfo)
NOT_AVAILABLE(LSMImport_GetDisplaySettingInfoAsJson)
NOT_AVAILABLE(LSMImport_GetDocumentMetadataAsJson)
NOT_AVAILABLE(DoInitialize)
NOT_AVAILABLE(Cleanup)
