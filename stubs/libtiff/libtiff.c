/*
 * Stand-in for the Windows build of libtiff that calnera.tiffwriter (130) calls as "libtiff":
 * a thin layer over the system's libtiff (Debian's libtiff6). It adds what the Windows build
 * has and the system's lacks: TIFFOpenW (a UTF-16 path), and fixed-argument forms of the
 * variadic TIFFSetField, which a P/Invoke cannot call safely. Every other libtiff function
 * (TIFFClose, TIFFWriteScanline, TIFFWriteDirectory ...) is found in the system's libtiff this
 * library links to.
 */
#include <stdint.h>
#include <stdlib.h>

typedef struct tiff TIFF;
extern TIFF *TIFFOpen(const char *name, const char *mode);
extern int TIFFSetField(TIFF *tif, uint32_t tag, ...);

#define EXPORT __attribute__((visibility("default")))

/* UTF-16 path to UTF-8, then the system's TIFFOpen. */
EXPORT TIFF *TIFFOpenW(const uint16_t *path, const char *mode)
{
    size_t n = 0;
    while (path[n]) n++;
    char *utf8 = malloc(n * 3 + 1);
    if (!utf8) return NULL;
    size_t o = 0;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = path[i];
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < n && path[i + 1] >= 0xDC00 && path[i + 1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (path[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80) utf8[o++] = (char)c;
        else if (c < 0x800) { utf8[o++] = (char)(0xC0 | (c >> 6)); utf8[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { utf8[o++] = (char)(0xE0 | (c >> 12)); utf8[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); utf8[o++] = (char)(0x80 | (c & 0x3F)); }
        else { utf8[o++] = (char)(0xF0 | (c >> 18)); utf8[o++] = (char)(0x80 | ((c >> 12) & 0x3F)); utf8[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); utf8[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    utf8[o] = 0;
    TIFF *tif = TIFFOpen(utf8, mode);
    free(utf8);
    return tif;
}

/* TIFFSetField for a tag of one integer value (16 or 32 bit tags both take an int here). */
EXPORT int TIFFSetFieldInt(TIFF *tif, uint32_t tag, uint32_t value)
{
    return TIFFSetField(tif, tag, value);
}

/* TIFFSetField for a tag of one floating point value (resolutions). */
EXPORT int TIFFSetFieldDouble(TIFF *tif, uint32_t tag, double value)
{
    return TIFFSetField(tif, tag, value);
}

/* TIFFSetField for an ASCII tag (image description, software). */
EXPORT int TIFFSetFieldString(TIFF *tif, uint32_t tag, const char *value)
{
    return TIFFSetField(tif, tag, value);
}
