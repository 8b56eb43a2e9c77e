/*
 * Stand-in for MediaHandlerRegistryC, the native media-reader registry behind calnera.MediaHandler
 * (011): a registry with two reader factories, TIFF (over the system's libtiff 6) and PNG (over the
 * system's libpng 1.6). A reader loads the whole file on open: one scope, one time point; a TIFF's
 * pages are its planes and its samples its channels (8, 16, 32 bit unsigned or 32 bit float); a
 * PNG is read as 8 bit grey or 8 bit R, G, B channels. Regions are handed out channel after
 * channel (planar), in the buffer the caller passes when it fits, else in a new one the caller
 * frees with ImageReader_FreeBuffer. Each channel carries its colour as a gradient from black (red,
 * green, blue for an RGB image, else grey). No multi-file, tiled, sparse, pyramid, well-plate or
 * metadata reading: those calls answer "none" or fail with a message. Native reader plug-ins in a
 * folder, Azure access and reader options are not supported; options are accepted and ignored.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdio.h>
#include <stdarg.h>
#include <png.h>

#define EXPORT __attribute__((visibility("default")))

/* the system's libtiff (no headers installed: the few calls used are declared here) */
typedef struct tiff TIFF;
extern TIFF *TIFFOpen(const char *name, const char *mode);
extern void TIFFClose(TIFF *tif);
extern int TIFFGetField(TIFF *tif, uint32_t tag, ...);
extern int TIFFGetFieldDefaulted(TIFF *tif, uint32_t tag, ...);
extern int TIFFReadScanline(TIFF *tif, void *buf, uint32_t row, uint16_t sample);
extern int TIFFReadDirectory(TIFF *tif);
extern int64_t TIFFScanlineSize64(TIFF *tif);
typedef void (*TIFFErrorHandler)(const char *, const char *, va_list);
extern TIFFErrorHandler TIFFSetErrorHandler(TIFFErrorHandler);
extern TIFFErrorHandler TIFFSetWarningHandler(TIFFErrorHandler);
#define TIFFTAG_IMAGEWIDTH 256
#define TIFFTAG_IMAGELENGTH 257
#define TIFFTAG_BITSPERSAMPLE 258
#define TIFFTAG_SAMPLESPERPIXEL 277
#define TIFFTAG_PLANARCONFIG 284
#define TIFFTAG_XRESOLUTION 282
#define TIFFTAG_RESOLUTIONUNIT 296
#define TIFFTAG_SAMPLEFORMAT 339
#define PLANARCONFIG_CONTIG 1
#define SAMPLEFORMAT_IEEEFP 3
#define RESUNIT_INCH 2
#define RESUNIT_CENTIMETER 3

typedef enum { RC_SUCCESS = 0, RC_ERROR = 1, RC_INVALID_ARGUMENT = 2 } mh_rc_t;
/* calnera.MediaHandler.PixelType */
enum { PT_UNKNOWN = 0, PT_UINT8 = 1, PT_UINT16 = 2, PT_UINT32 = 3, PT_FLOAT32 = 4, PT_KEEP = 100 };

#pragma pack(push, 4)
typedef struct { char *key; char *value; } mh_field_t;
typedef struct { int32_t count; mh_field_t *fields; } mh_property_list_t;
typedef struct { int32_t fieldCount; int32_t complexMetadataCount; mh_field_t *fields; mh_field_t *complexMetadata; } mh_metadata_t;
typedef struct { int32_t scope; int32_t fieldCount; int32_t channelCounts; mh_field_t *fields; void *channelFields; } mh_scope_metadata_t;
typedef struct {
    char *scopeId; int64_t numericScopeId;
    double pixelSizeX, pixelSizeY, pixelSizeZ, frameDistance;
    char *name; double *deltaT; char *startTime; void *dimensionIds;
    int32_t minX, minY, width, height, channelCount, planeCount, frameCount, deltaTCount, pixelType, dimCount, backgroundColor;
    uint8_t hasAmbiguousStructure, hasColorSettings;
} mh_scope_info_t;
typedef struct {
    float gamma, brightness, contrast; double rangeMin, rangeMax; int32_t colorMode; char *name;
    int32_t gradientLength; void *gradient; int32_t gradationCurveLength; void *gradationCurve;
    uint8_t *r, *g, *b;
} mh_channel_settings_t;
typedef struct { int32_t scope, timePoint, plane, channelCount; int32_t *channels; } mh_image_request_t;
typedef struct { int32_t x, y, width, height; } mh_rect_t;
typedef struct { int32_t width, height, channelCount, pixelType; void *buffer; } mh_buffer_t;
typedef struct { char *id; char *name; char *extensions; uint8_t hasReader; } mh_content_type_t;
typedef struct { mh_rect_t bounds; double zoom; } mh_pyramid_layer_t;
#pragma pack(pop)
#pragma pack(push, 1)
typedef struct { uint8_t r, g, b; float pos, midpoint; } mh_gradient_point_t;
#pragma pack(pop)

typedef void (*progress_cb)(int64_t totalSteps, int64_t stepsDone);
typedef void (*log_cb)(int level, const char *logger, const char *message);

static __thread char g_error[1024];

static mh_rc_t fail(mh_rc_t rc, const char *fmt, const char *arg)
{
    snprintf(g_error, sizeof g_error, fmt, arg ? arg : "");
    return rc;
}

EXPORT void MediaHandlerRegistry_GetLastError(const char **error, int32_t *size)
{
    *error = g_error;
    *size = (int32_t)strlen(g_error);
}

/* ---- factories and content types ---- */

typedef struct reader reader;
typedef struct {
    const char *id, *name, *contentType, *contentName, *extensions; /* extensions: "*.tif;*.tiff", as file dialogs filter */
    int enabled;
    reader *(*open)(const char *fileName);
} factory;

static reader *open_tiff(const char *fileName);
static reader *open_png(const char *fileName);

typedef struct {
    factory factories[2];
    log_cb log;
} registry;

static int has_extension(const char *fileName, const char *extensions)
{
    const char *dot = strrchr(fileName, '.');
    if (!dot || strchr(dot, '/') || strchr(dot, '\\')) return 0;
    dot++;
    size_t n = strlen(dot);
    const char *p = extensions;
    while (*p) {
        const char *end = strchr(p, ';');
        size_t len = end ? (size_t)(end - p) : strlen(p);
        if (len >= 2 && p[0] == '*' && p[1] == '.') { p += 2; len -= 2; }
        if (len == n && strncasecmp(p, dot, n) == 0) return 1;
        if (!end) break;
        p = end + 1;
    }
    return 0;
}

EXPORT registry *MediaHandlerRegistry_Create(const char *mediaHandlerFolder)
{
    (void)mediaHandlerFolder;
    registry *r = calloc(1, sizeof *r);
    r->factories[0] = (factory){ "TiffReader", "TIFF reader", "TIFF", "Tagged Image File Format", "*.tif;*.tiff", 1, open_tiff };
    r->factories[1] = (factory){ "PngReader", "PNG reader", "PNG", "Portable Network Graphics", "*.png", 1, open_png };
    return r;
}

EXPORT mh_rc_t MediaHandlerRegistry_Release(registry *r)
{
    free(r);
    return RC_SUCCESS;
}

EXPORT mh_rc_t MediaHandlerRegistry_Initialize(registry *r, progress_cb progress, log_cb log)
{
    if (!r) return fail(RC_INVALID_ARGUMENT, "No registry.", NULL);
    r->log = log;
    if (progress) progress(2, 2);
    if (log) log(2, "MediaHandlerRegistry", "Readers: TIFF, PNG");
    return RC_SUCCESS;
}

static mh_rc_t find_factory(registry *r, const char *fileName, factory **out)
{
    *out = NULL;
    if (!r || !fileName) return fail(RC_INVALID_ARGUMENT, "No registry or file name.", NULL);
    for (int i = 0; i < 2; i++)
        if (has_extension(fileName, r->factories[i].extensions)) {
            if (!r->factories[i].enabled) continue; /* a disabled reader is not offered */
            *out = &r->factories[i];
            return RC_SUCCESS;
        }
    return RC_SUCCESS; /* no reader for the file: no factory, not an error */
}

EXPORT mh_rc_t MediaHandlerRegistry_GetMediaReaderFactory(registry *r, const char *fileName, factory **out)
{
    return find_factory(r, fileName, out);
}

EXPORT mh_rc_t MediaHandlerRegistry_GetMediaReaderFactoryWithProps(registry *r, const char *fileName, mh_property_list_t *props, factory **out)
{
    (void)props;
    return find_factory(r, fileName, out);
}

EXPORT mh_rc_t MediaHandlerRegistry_GetMediaReaderFactoryById(registry *r, const char *id, factory **out)
{
    *out = NULL;
    for (int i = 0; r && id && i < 2; i++)
        if (strcmp(r->factories[i].id, id) == 0) { *out = &r->factories[i]; return RC_SUCCESS; }
    return RC_SUCCESS; /* no reader with that id: no factory, not an error (the caller reports null) */
}

EXPORT mh_rc_t MediaHandlerRegistry_GetMediaReaderFactoryCount(registry *r, int32_t *count)
{
    *count = r ? 2 : 0;
    return RC_SUCCESS;
}

EXPORT mh_rc_t MediaHandlerRegistry_GetMediaReaderFactoryAt(registry *r, int32_t index, factory **out)
{
    *out = NULL;
    if (!r || index < 0 || index >= 2) return fail(RC_INVALID_ARGUMENT, "No reader at that index.", NULL);
    *out = &r->factories[index];
    return RC_SUCCESS;
}

EXPORT mh_rc_t MediaHandlerRegistry_GetMediaReaderFactories(registry *r, const char *contentTypeId, int32_t *count, factory ***out)
{
    /* a static array per registry slot: the caller only reads it */
    static __thread factory *list[2];
    *count = 0;
    for (int i = 0; r && contentTypeId && i < 2; i++)
        if (strcmp(r->factories[i].contentType, contentTypeId) == 0) list[(*count)++] = &r->factories[i];
    *out = list;
    return RC_SUCCESS;
}

EXPORT int32_t MediaHandlerRegistry_GetContentTypeCount(registry *r)
{
    return r ? 2 : 0;
}

static void fill_content_type(factory *f, mh_content_type_t *ct)
{
    ct->id = (char *)f->contentType;
    ct->name = (char *)f->contentName;
    ct->extensions = (char *)f->extensions;
    ct->hasReader = 1;
}

EXPORT mh_rc_t MediaHandlerRegistry_GetContentType(registry *r, int32_t index, mh_content_type_t *ct)
{
    if (!r || index < 0 || index >= 2) return fail(RC_INVALID_ARGUMENT, "No content type at that index.", NULL);
    fill_content_type(&r->factories[index], ct);
    return RC_SUCCESS;
}

EXPORT mh_rc_t MediaHandlerRegistry_ResolveContentType(registry *r, const char *fileName, mh_content_type_t *ct)
{
    for (int i = 0; r && fileName && i < 2; i++)
        if (has_extension(fileName, r->factories[i].extensions)) { fill_content_type(&r->factories[i], ct); return RC_SUCCESS; }
    return fail(RC_ERROR, "Unknown content type of '%s'.", fileName);
}

EXPORT int32_t MediaHandlerRegistry_HasContentTypeReader(registry *r, const char *contentTypeId, const char *factoryId)
{
    for (int i = 0; r && contentTypeId && factoryId && i < 2; i++)
        if (strcmp(r->factories[i].contentType, contentTypeId) == 0 && strcmp(r->factories[i].id, factoryId) == 0) return 1;
    return 0;
}

/* ---- readers ---- */

struct reader {
    char *name;       /* file name without folder */
    int width, height, channels, planes, pixelType, bytes;
    double pixelSize; /* micrometres; 1 when the file says nothing */
    uint8_t **data;   /* [plane * channels + channel], width * height * bytes each */
};

static void free_reader(reader *rd)
{
    if (!rd) return;
    for (int i = 0; rd->data && i < rd->planes * rd->channels; i++) free(rd->data[i]);
    free(rd->data);
    free(rd->name);
    free(rd);
}

static reader *new_reader(const char *fileName)
{
    reader *rd = calloc(1, sizeof *rd);
    const char *slash = strrchr(fileName, '/');
    const char *back = strrchr(fileName, '\\');
    if (back > slash) slash = back;
    rd->name = strdup(slash ? slash + 1 : fileName);
    rd->pixelSize = 1.0;
    return rd;
}

static void quiet(const char *module, const char *fmt, va_list ap)
{
    (void)module;
    vsnprintf(g_error, sizeof g_error, fmt, ap);
}

static reader *open_tiff(const char *fileName)
{
    TIFFSetErrorHandler(quiet);
    TIFFSetWarningHandler(NULL);
    TIFF *tif = TIFFOpen(fileName, "r");
    if (!tif) return NULL;
    reader *rd = new_reader(fileName);
    int ok = 1;
    do {
        uint32_t w = 0, h = 0;
        uint16_t bits = 8, spp = 1, planar = PLANARCONFIG_CONTIG, format = 1;
        TIFFGetField(tif, TIFFTAG_IMAGEWIDTH, &w);
        TIFFGetField(tif, TIFFTAG_IMAGELENGTH, &h);
        TIFFGetFieldDefaulted(tif, TIFFTAG_BITSPERSAMPLE, &bits);
        TIFFGetFieldDefaulted(tif, TIFFTAG_SAMPLESPERPIXEL, &spp);
        TIFFGetFieldDefaulted(tif, TIFFTAG_PLANARCONFIG, &planar);
        TIFFGetFieldDefaulted(tif, TIFFTAG_SAMPLEFORMAT, &format);
        int type = bits == 8 ? PT_UINT8 : bits == 16 ? PT_UINT16 : bits == 32 ? (format == SAMPLEFORMAT_IEEEFP ? PT_FLOAT32 : PT_UINT32) : PT_UNKNOWN;
        if (rd->planes == 0) {
            float xres = 0; uint16_t unit = RESUNIT_INCH;
            if (TIFFGetField(tif, TIFFTAG_XRESOLUTION, &xres) && xres > 0) {
                TIFFGetFieldDefaulted(tif, TIFFTAG_RESOLUTIONUNIT, &unit);
                if (unit == RESUNIT_INCH) rd->pixelSize = 25400.0 / xres;
                else if (unit == RESUNIT_CENTIMETER) rd->pixelSize = 10000.0 / xres;
            }
            rd->width = (int)w; rd->height = (int)h; rd->channels = spp; rd->pixelType = type; rd->bytes = bits / 8;
        }
        if (type == PT_UNKNOWN || (int)w != rd->width || (int)h != rd->height || spp != rd->channels || type != rd->pixelType || planar != PLANARCONFIG_CONTIG) {
            snprintf(g_error, sizeof g_error, "The TIFF file '%s' has pages of other sizes or an unsupported sample layout.", fileName);
            ok = 0;
            break;
        }
        int p = rd->planes++;
        rd->data = realloc(rd->data, sizeof(uint8_t *) * rd->planes * rd->channels);
        size_t plane = (size_t)w * h * rd->bytes;
        for (int c = 0; c < rd->channels; c++) rd->data[p * rd->channels + c] = malloc(plane);
        uint8_t *line = malloc((size_t)TIFFScanlineSize64(tif));
        for (uint32_t y = 0; ok && y < h; y++) {
            if (TIFFReadScanline(tif, line, y, 0) < 0) { ok = 0; break; }
            for (uint32_t x = 0; x < w; x++)
                for (int c = 0; c < rd->channels; c++)
                    memcpy(rd->data[p * rd->channels + c] + ((size_t)y * w + x) * rd->bytes, line + ((size_t)x * rd->channels + c) * rd->bytes, rd->bytes);
        }
        free(line);
    } while (ok && TIFFReadDirectory(tif));
    TIFFClose(tif);
    if (!ok) { free_reader(rd); return NULL; }
    return rd;
}

static reader *open_png(const char *fileName)
{
    png_image image;
    memset(&image, 0, sizeof image);
    image.version = PNG_IMAGE_VERSION;
    if (!png_image_begin_read_from_file(&image, fileName)) {
        snprintf(g_error, sizeof g_error, "%s", image.message);
        return NULL;
    }
    int color = (image.format & PNG_FORMAT_FLAG_COLOR) != 0;
    image.format = color ? PNG_FORMAT_RGB : PNG_FORMAT_GRAY;
    size_t size = PNG_IMAGE_SIZE(image);
    uint8_t *pixels = malloc(size);
    if (!png_image_finish_read(&image, NULL, pixels, 0, NULL)) {
        snprintf(g_error, sizeof g_error, "%s", image.message);
        free(pixels);
        png_image_free(&image);
        return NULL;
    }
    reader *rd = new_reader(fileName);
    rd->width = (int)image.width; rd->height = (int)image.height; rd->channels = color ? 3 : 1;
    rd->planes = 1; rd->pixelType = PT_UINT8; rd->bytes = 1;
    rd->data = malloc(sizeof(uint8_t *) * rd->channels);
    size_t n = (size_t)rd->width * rd->height;
    for (int c = 0; c < rd->channels; c++) {
        rd->data[c] = malloc(n);
        for (size_t i = 0; i < n; i++) rd->data[c][i] = pixels[i * rd->channels + c];
    }
    free(pixels);
    return rd;
}

EXPORT mh_rc_t MediaReaderFactory_Open(factory *f, const char *fileName, reader **out)
{
    *out = NULL;
    if (!f || !fileName) return fail(RC_INVALID_ARGUMENT, "No reader or file name.", NULL);
    g_error[0] = 0;
    reader *rd = f->open(fileName);
    if (!rd) {
        if (!g_error[0]) fail(RC_ERROR, "Could not read '%s'.", fileName);
        return RC_ERROR;
    }
    *out = rd;
    return RC_SUCCESS;
}

EXPORT mh_rc_t MediaReaderFactory_OpenWithProps(factory *f, const char *fileName, mh_property_list_t *props, reader **out)
{
    (void)props;
    return MediaReaderFactory_Open(f, fileName, out);
}

EXPORT mh_rc_t MediaReaderFactory_SetOption(factory *f, const char *key, const char *value)
{
    (void)f; (void)key; (void)value;
    return RC_SUCCESS;
}

EXPORT int32_t MediaReaderFactory_IsEnabled(factory *f) { return f && f->enabled; }

EXPORT mh_rc_t MediaReaderFactory_SetEnabled(factory *f, int32_t value)
{
    if (!f) return fail(RC_INVALID_ARGUMENT, "No reader.", NULL);
    f->enabled = value != 0;
    return RC_SUCCESS;
}

EXPORT mh_rc_t MediaReaderFactory_Close(factory *f, reader *rd)
{
    (void)f;
    free_reader(rd);
    return RC_SUCCESS;
}

EXPORT mh_rc_t MediaReaderFactory_GetId(factory *f, const char **id) { *id = f ? f->id : ""; return RC_SUCCESS; }
EXPORT mh_rc_t MediaReaderFactory_GetName(factory *f, const char **name) { *name = f ? f->name : ""; return RC_SUCCESS; }
EXPORT mh_rc_t MediaReaderFactory_SetOpenFileCallback(factory *f, void *cb) { (void)f; (void)cb; return RC_SUCCESS; }
EXPORT mh_rc_t MediaReaderFactory_SetReleaseFileCallback(factory *f, void *cb) { (void)f; (void)cb; return RC_SUCCESS; }

EXPORT mh_rc_t ImageReader_GetScopeCount(reader *rd, int32_t *count) { *count = rd ? 1 : 0; return RC_SUCCESS; }
EXPORT mh_rc_t ImageReader_IsMultiChannelReadingSupported(reader *rd, int32_t *v) { (void)rd; *v = 1; return RC_SUCCESS; }
EXPORT mh_rc_t ImageReader_IsMultiFile(reader *rd, int32_t *v) { (void)rd; *v = 0; return RC_SUCCESS; }
EXPORT mh_rc_t ImageReader_GetMultiFileCount(reader *rd, int32_t *v) { (void)rd; *v = 0; return RC_SUCCESS; }
EXPORT mh_rc_t ImageReader_GetMultiFile(reader *rd, int32_t index, char **name) { (void)rd; (void)index; *name = NULL; return fail(RC_ERROR, "Not a multi-file image.", NULL); }
EXPORT void ImageReader_FreeBuffer(void *buffer) { free(buffer); }
EXPORT mh_rc_t ImageReader_IsSparseFile(reader *rd, int32_t *v) { (void)rd; *v = 0; return RC_SUCCESS; }
EXPORT mh_rc_t ImageReader_IsTilingSupported(reader *rd, int32_t *v) { (void)rd; *v = 0; return RC_SUCCESS; }
EXPORT mh_rc_t ImageReader_HasWellSetup(reader *rd, int32_t *v) { (void)rd; *v = 0; return RC_SUCCESS; }
EXPORT mh_rc_t ImageReader_IsMaskingSupported(reader *rd, int32_t *v) { (void)rd; *v = 0; return RC_SUCCESS; }

static mh_rc_t check_scope(reader *rd, int32_t scope)
{
    if (!rd) return fail(RC_INVALID_ARGUMENT, "No reader.", NULL);
    if (scope != 0) return fail(RC_INVALID_ARGUMENT, "The image has one scope only.", NULL);
    return RC_SUCCESS;
}

EXPORT mh_rc_t ImageReader_GetScopeInfo(reader *rd, int32_t scope, mh_scope_info_t *info)
{
    mh_rc_t rc = check_scope(rd, scope);
    if (rc) return rc;
    memset(info, 0, sizeof *info);
    info->scopeId = "0";
    info->name = rd->name;
    info->pixelSizeX = info->pixelSizeY = rd->pixelSize;
    info->pixelSizeZ = 1.0;
    info->width = rd->width;
    info->height = rd->height;
    info->channelCount = rd->channels;
    info->planeCount = rd->planes;
    info->frameCount = 1;
    info->pixelType = rd->pixelType;
    info->hasColorSettings = 1;
    return RC_SUCCESS;
}

EXPORT mh_rc_t ImageReader_GetSparseFileRegions(reader *rd, int32_t *count, void **regions) { (void)rd; *count = 0; *regions = NULL; return RC_SUCCESS; }
EXPORT void ImageReader_FreeSparseFileRegions(void *regions, int32_t count) { (void)count; free(regions); }
EXPORT mh_rc_t ImageReader_GetTileInfo(reader *rd, mh_image_request_t *request, void *tileInfo) { (void)rd; (void)request; (void)tileInfo; return fail(RC_ERROR, "The image is not tiled.", NULL); }
EXPORT mh_rc_t ImageReader_ReadTile(reader *rd, void *tileInfo, mh_image_request_t *request, int32_t x, int32_t y, mh_buffer_t *buffer) { (void)rd; (void)tileInfo; (void)request; (void)x; (void)y; (void)buffer; return fail(RC_ERROR, "The image is not tiled.", NULL); }

static double get_sample(const uint8_t *p, int type)
{
    switch (type) {
    case PT_UINT8: return *p;
    case PT_UINT16: return *(const uint16_t *)p;
    case PT_UINT32: return *(const uint32_t *)p;
    default: return *(const float *)p;
    }
}

static void put_sample(uint8_t *p, int type, double v)
{
    double max = type == PT_UINT8 ? 255.0 : type == PT_UINT16 ? 65535.0 : 4294967295.0;
    if (type != PT_FLOAT32) v = v < 0 ? 0 : v > max ? max : v;
    switch (type) {
    case PT_UINT8: *p = (uint8_t)v; break;
    case PT_UINT16: *(uint16_t *)p = (uint16_t)v; break;
    case PT_UINT32: *(uint32_t *)p = (uint32_t)v; break;
    default: *(float *)p = (float)v; break;
    }
}

static int bytes_of(int type) { return type == PT_UINT8 ? 1 : type == PT_UINT16 ? 2 : 4; }

EXPORT mh_rc_t ImageReader_ReadRegion(reader *rd, mh_image_request_t *request, mh_rect_t *region, mh_buffer_t *buffer)
{
    mh_rc_t rc = check_scope(rd, request->scope);
    if (rc) return rc;
    if (request->timePoint != 0 || request->plane < 0 || request->plane >= rd->planes)
        return fail(RC_INVALID_ARGUMENT, "No such time point or plane.", NULL);
    if (region->x < 0 || region->y < 0 || region->width <= 0 || region->height <= 0 || region->x + region->width > rd->width || region->y + region->height > rd->height)
        return fail(RC_INVALID_ARGUMENT, "The region lies outside the image.", NULL);
    for (int i = 0; i < request->channelCount; i++)
        if (request->channels[i] < 0 || request->channels[i] >= rd->channels)
            return fail(RC_INVALID_ARGUMENT, "No such channel.", NULL);
    int type = buffer->pixelType == PT_KEEP || buffer->pixelType == PT_UNKNOWN ? rd->pixelType : buffer->pixelType;
    if (type < PT_UINT8 || type > PT_FLOAT32) return fail(RC_INVALID_ARGUMENT, "Unsupported target pixel type.", NULL);
    int bytes = bytes_of(type);
    size_t plane = (size_t)region->width * region->height * bytes;
    if (!buffer->buffer || buffer->width != region->width || buffer->height != region->height || buffer->channelCount != request->channelCount || buffer->pixelType != type)
        buffer->buffer = malloc(plane * request->channelCount);
    buffer->width = region->width;
    buffer->height = region->height;
    buffer->channelCount = request->channelCount;
    buffer->pixelType = type;
    for (int i = 0; i < request->channelCount; i++) {
        const uint8_t *src = rd->data[request->plane * rd->channels + request->channels[i]];
        uint8_t *dst = (uint8_t *)buffer->buffer + plane * i;
        for (int y = 0; y < region->height; y++) {
            const uint8_t *s = src + ((size_t)(region->y + y) * rd->width + region->x) * rd->bytes;
            uint8_t *d = dst + (size_t)y * region->width * bytes;
            if (type == rd->pixelType)
                memcpy(d, s, (size_t)region->width * bytes);
            else
                for (int x = 0; x < region->width; x++) put_sample(d + (size_t)x * bytes, type, get_sample(s + (size_t)x * rd->bytes, rd->pixelType));
        }
    }
    return RC_SUCCESS;
}

EXPORT mh_rc_t ImageReader_GetChannelInfo(reader *rd, int32_t scope, int32_t channel, mh_channel_settings_t *settings)
{
    static const char *rgb[] = { "Red", "Green", "Blue" };
    static __thread char name[32];
    static __thread mh_gradient_point_t gradient[2];
    mh_rc_t rc = check_scope(rd, scope);
    if (rc) return rc;
    if (channel < 0 || channel >= rd->channels) return fail(RC_INVALID_ARGUMENT, "No such channel.", NULL);
    if (rd->channels == 3) snprintf(name, sizeof name, "%s", rgb[channel]);
    else snprintf(name, sizeof name, "Channel %d", channel + 1);
    settings->name = name;
    /* the channel's colour as a gradient from black: red, green, blue for RGB, else grey */
    int c = rd->channels == 3 ? channel : -1;
    gradient[0] = (mh_gradient_point_t){ 0, 0, 0, 0.0f, 0.5f };
    gradient[1] = (mh_gradient_point_t){ c < 0 || c == 0 ? 255 : 0, c < 0 || c == 1 ? 255 : 0, c < 0 || c == 2 ? 255 : 0, 1.0f, 0.5f };
    settings->gradientLength = 2;
    settings->gradient = gradient;
    return RC_SUCCESS;
}

EXPORT mh_rc_t ImageReader_GetWellPlateInfo(reader *rd, char **info) { (void)rd; *info = NULL; return fail(RC_ERROR, "The image has no well plate.", NULL); }
EXPORT mh_rc_t ImageReader_GetLocationOnPlate(reader *rd, int32_t scope, char **info) { (void)rd; (void)scope; *info = NULL; return fail(RC_ERROR, "The image has no well plate.", NULL); }

EXPORT mh_rc_t ImageReader_GetScopeByNumericId(reader *rd, int32_t id, int32_t *scope)
{
    *scope = -1;
    if (!rd || id != 0) return fail(RC_INVALID_ARGUMENT, "No such scope.", NULL);
    *scope = 0;
    return RC_SUCCESS;
}

EXPORT mh_rc_t ImageReader_GetPyramidLayers(reader *rd, int32_t scope, int32_t *count, void **layers) { (void)rd; (void)scope; *count = 0; *layers = NULL; return RC_SUCCESS; }

EXPORT mh_rc_t ImageReader_ReadFromPyramidLayer(reader *rd, mh_image_request_t *request, mh_rect_t *region, mh_pyramid_layer_t *layer, mh_buffer_t *buffer, uint8_t *mask)
{
    (void)layer; (void)mask;
    return ImageReader_ReadRegion(rd, request, region, buffer);
}

EXPORT mh_rc_t ImageReader_GetMetaData(reader *rd, mh_metadata_t *metadata) { (void)rd; memset(metadata, 0, sizeof *metadata); return RC_SUCCESS; }
EXPORT mh_rc_t ImageReader_GetScopeMetaData(reader *rd, mh_scope_metadata_t *metadata) { (void)rd; metadata->fieldCount = 0; metadata->channelCounts = 0; metadata->fields = NULL; metadata->channelFields = NULL; return RC_SUCCESS; }
