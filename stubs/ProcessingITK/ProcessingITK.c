/*
 * Stand-in for the native ProcessingITK library (the product's own ITK build) that
 * calnera.processing calls through [DllImport("ProcessingITK")]. It exports the same entry points
 * with the same struct layouts and computes the filters in plain C on the voxel blocks it is
 * handed: threshold, morphology (erosion, dilation, opening, closing, top-hats, Beucher
 * gradient), gaussian, mean, median, bilateral, curvature flow, Canny edges, local threshold,
 * simple normalization,
 * invert, scalar math, clamp, sigmoid, gradient magnitude, Sobel, threshold and label-image
 * segmentation with connected-component labelling, seeded region growing, RGB threshold
 * segmentation, signed Euclidean distance map, extrema / statistics / histogram / bounding box
 * evaluations, channel math and subtraction, and the channel display mapping. Filters it does not
 * compute (membrane enhancement, objectness, texture, anisotropic diffusion, watershed variants …)
 * copy the input through (image filters) or label its connected non-zero voxels (segmenters), and
 * say so once through the logger. The intermediate-steps entry points of image filters give
 * their single "Result" layer; those of segmenters return an error.
 */
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <stdio.h>
#include <stdint.h>
#include <unistd.h>

#if defined(_WIN32)
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

typedef struct { int x, y, z, sizeX, sizeY, sizeZ; double pixelSizeX, pixelSizeY, pixelSizeZ; int t; } BlockBounds;
typedef struct { void *buffer; int pixelType; BlockBounds bounds; } ProcessingBlock;
typedef struct { float *data; int layerCount; int layerSize; BlockBounds bounds; } IntermediateBlock;
typedef struct { int X, Y, Z; } KernelSize;
typedef struct {
    double pixelSizeX, pixelSizeY, pixelSizeZ; int pixelType; KernelSize kernel;
    int minimumResolutionForDimension, maximumVoxelSizeDuringProcessing, overallVoxelSizeDuringProcessing;
} ProcessingProperties;
typedef void (*progress_t)(double);
typedef int (*cancel_t)(void);
typedef void (*logger_t)(const char *);

enum { UChar = 0, UShort = 1, ULong = 2, Float = 3 };

/* settings structs (ItkFilterSettings) */
typedef struct { double minimum, maximum; int binarize; } ThresholdBinarizerSettings;
typedef struct { double minimum, maximum; int connectivity; } ThresholdSegmentationSettings;
typedef struct { double minimum, maximum; } MinMaxSettings;
typedef struct { double radius; int filter; int shape; } MorphologySettings;
typedef struct { double diameter; int useLegacyMode; } DiameterLegacySettings;
typedef struct { double diameter; } DiameterSettings;
typedef struct { double diameter; double rank; } MedianDenoisingSettings;
typedef struct { double scalar; } ScalarSettings;
typedef struct { double diameter, intensityRange; } BilateralSettings;
typedef struct { double diameter, minimum, maximum; } DiameterMinMaxSettings;
typedef struct { double diameter, timeStep; } CurvatureFlowSettings;
typedef struct { double diameter, denoisingFactor, minimumSignalStrength; int brightObjects, binarize; } LocalThresholdSettings;
typedef struct { double diameter, lowerThreshold, upperThreshold, globalMinimum, globalMaximum; } CannySettings;
typedef struct { double mean, difference, minimum, maximum; } SigmoidSettings;
typedef struct { int splitComponents; int connectivity; } LabelImageSegmentationSettings;
typedef struct { double maximumDistance, threshold; int maskSeeds, lowContrastBorders, connectivity; } SeededWatershedSettings;
typedef struct {
    int isRedChannelEnabled, lowerThresholdRed, upperThresholdRed;
    int isGreenChannelEnabled, lowerThresholdGreen, upperThresholdGreen;
    int isBlueChannelEnabled, lowerThresholdBlue, upperThresholdBlue; int connectivity;
} RGBThresholdSegmentationSettings;
typedef struct { double minimum, maximum; int numberOfBins; } HistogramSettings;
typedef struct {
    double constant, rescaleOffset, rescaleFactor, rescaleMinimum, rescaleMaximum;
    int calculationType, input2Type, rescaleType;
} ChannelMathSettings;
typedef struct { double constant, shift; int subtractionType, input2Type; } SubtractionSettings;

/* evaluation results (ItkImageEvaluations) */
typedef struct { double minimum, maximum; } Extrema;
typedef struct { double minimum, maximum, threshold; } ExtremaAndThreshold;
typedef struct { double minimum, maximum, mean, sum, standarddeviation, variance; } Statistics;
typedef struct { double minimum, maximum; int64_t *bins; int binCount; } Histogram;
typedef struct { double dataMinimum, dataMaximum, lOGMinimum, lOGMaximum; } AdvancedNormalizationExtrema;
typedef struct { double originX, originY, originZ, lx, ly, lz, mx, my, mz, sx, sy, sz; } OrientedBoundingBox;

static logger_t g_logger;
static int g_defaultThreads = 1, g_maximumThreads = 1;

static void log_msg(const char *fmt, int id)
{
    char text[256];
    snprintf(text, sizeof text, fmt, id);
    if (g_logger) g_logger(text);
}

static long volume(const BlockBounds *b) { return (long)b->sizeX * b->sizeY * b->sizeZ; }

static double get(const ProcessingBlock *b, long i)
{
    switch (b->pixelType) {
    case UChar: return ((const uint8_t *)b->buffer)[i];
    case UShort: return ((const uint16_t *)b->buffer)[i];
    case ULong: return ((const uint32_t *)b->buffer)[i];
    default: return ((const float *)b->buffer)[i];
    }
}

static double type_max(int type)
{
    switch (type) { case UChar: return 255.0; case UShort: return 65535.0; case ULong: return 4294967295.0; default: return 1.0; }
}

static void set(ProcessingBlock *b, long i, double v)
{
    if (b->pixelType != Float) {
        double m = type_max(b->pixelType);
        v = v < 0 ? 0 : (v > m ? m : v);
        v = floor(v + 0.5);
    }
    switch (b->pixelType) {
    case UChar: ((uint8_t *)b->buffer)[i] = (uint8_t)v; break;
    case UShort: ((uint16_t *)b->buffer)[i] = (uint16_t)v; break;
    case ULong: ((uint32_t *)b->buffer)[i] = (uint32_t)v; break;
    default: ((float *)b->buffer)[i] = (float)v; break;
    }
}

static double *to_double(const ProcessingBlock *b)
{
    long n = volume(&b->bounds);
    double *d = malloc(sizeof(double) * (n ? n : 1));
    for (long i = 0; i < n; i++) d[i] = get(b, i);
    return d;
}

static void from_double(ProcessingBlock *b, const double *d)
{
    long n = volume(&b->bounds);
    for (long i = 0; i < n; i++) set(b, i, d[i]);
}

static int pixels(double extent, double pixelSize)
{
    double p = pixelSize > 0 ? extent / pixelSize : extent;
    return p < 0 ? 0 : (int)floor(p);
}

/* min (erode) or max (dilate) over a box or ball of the given radii */
static void rank_extreme(const double *in, double *out, const BlockBounds *b, int rx, int ry, int rz, int ball, int dilate)
{
    int sx = b->sizeX, sy = b->sizeY, sz = b->sizeZ;
    for (int z = 0; z < sz; z++) for (int y = 0; y < sy; y++) for (int x = 0; x < sx; x++) {
        double best = dilate ? -INFINITY : INFINITY;
        for (int dz = -rz; dz <= rz; dz++) for (int dy = -ry; dy <= ry; dy++) for (int dx = -rx; dx <= rx; dx++) {
            if (ball) {
                double q = (rx ? (double)dx * dx / ((double)rx * rx) : 0) + (ry ? (double)dy * dy / ((double)ry * ry) : 0) + (rz ? (double)dz * dz / ((double)rz * rz) : 0);
                if (q > 1.0) continue;
            }
            int xx = x + dx, yy = y + dy, zz = z + dz;
            if (xx < 0 || yy < 0 || zz < 0 || xx >= sx || yy >= sy || zz >= sz) continue;
            double v = in[((long)zz * sy + yy) * sx + xx];
            if (dilate ? v > best : v < best) best = v;
        }
        out[((long)z * sy + y) * sx + x] = best;
    }
}

static void morphology(double *d, const BlockBounds *b, const MorphologySettings *s)
{
    int rx = pixels(s->radius, b->pixelSizeX), ry = pixels(s->radius, b->pixelSizeY), rz = b->sizeZ > 1 ? pixels(s->radius, b->pixelSizeZ) : 0;
    int ball = s->shape == 0;
    long n = volume(b);
    double *t = malloc(sizeof(double) * (n ? n : 1));
    switch (s->filter) {
    case 0: rank_extreme(d, t, b, rx, ry, rz, ball, 0); memcpy(d, t, sizeof(double) * n); break;
    case 1: rank_extreme(d, t, b, rx, ry, rz, ball, 1); memcpy(d, t, sizeof(double) * n); break;
    case 2: rank_extreme(d, t, b, rx, ry, rz, ball, 0); rank_extreme(t, d, b, rx, ry, rz, ball, 1); break;
    case 3: rank_extreme(d, t, b, rx, ry, rz, ball, 1); rank_extreme(t, d, b, rx, ry, rz, ball, 0); break;
    case 4: case 5: case 6: case 7: {
        /* top-hats: bright = image - opening, dark = closing - image, both = closing - opening;
           Beucher gradient = dilation - erosion */
        double *u = malloc(sizeof(double) * (n ? n : 1)), *open = malloc(sizeof(double) * (n ? n : 1)), *close = malloc(sizeof(double) * (n ? n : 1));
        rank_extreme(d, t, b, rx, ry, rz, ball, 0);
        rank_extreme(t, open, b, rx, ry, rz, ball, 1);
        rank_extreme(d, u, b, rx, ry, rz, ball, 1);
        rank_extreme(u, close, b, rx, ry, rz, ball, 0);
        for (long i = 0; i < n; i++) {
            switch (s->filter) {
            case 4: d[i] = d[i] - open[i]; break;
            case 5: d[i] = close[i] - d[i]; break;
            case 6: d[i] = close[i] - open[i]; break;
            default: d[i] = u[i] - t[i]; break;
            }
        }
        free(u); free(open); free(close);
        break;
    }
    default: log_msg("ProcessingITK stand-in: morphology filter %d is passed through", s->filter); break;
    }
    free(t);
}

/* separable 1D convolution along one axis with a normalised kernel */
static void convolve_axis(double *d, const BlockBounds *b, int axis, const double *k, int r)
{
    int sx = b->sizeX, sy = b->sizeY, sz = b->sizeZ;
    int len = axis == 0 ? sx : axis == 1 ? sy : sz;
    long stride = axis == 0 ? 1 : axis == 1 ? sx : (long)sx * sy;
    double *line = malloc(sizeof(double) * len);
    for (int z = 0; z < (axis == 2 ? 1 : sz); z++) for (int y = 0; y < (axis == 1 ? 1 : sy); y++) for (int x = 0; x < (axis == 0 ? 1 : sx); x++) {
        long base = ((long)z * sy + y) * sx + x;
        for (int i = 0; i < len; i++) line[i] = d[base + i * stride];
        for (int i = 0; i < len; i++) {
            double acc = 0, w = 0;
            for (int j = -r; j <= r; j++) {
                int p = i + j;
                if (p < 0 || p >= len) continue;
                acc += k[j + r] * line[p]; w += k[j + r];
            }
            d[base + i * stride] = w > 0 ? acc / w : line[i];
        }
    }
    free(line);
}

static void smooth(double *d, const BlockBounds *b, double diameter, int gaussian)
{
    double ps[3] = { b->pixelSizeX, b->pixelSizeY, b->pixelSizeZ };
    for (int axis = 0; axis < 3; axis++) {
        int len = axis == 0 ? b->sizeX : axis == 1 ? b->sizeY : b->sizeZ;
        if (len < 2) continue;
        double size = ps[axis] > 0 ? diameter / ps[axis] : diameter;
        int r; double *k;
        if (gaussian) {
            /* the same size <-> sigma relation as KernelSize.SizeToSigma */
            double sigma = size <= 1.0 ? 0.5 : 0.3 * ((size - 1.0) * 0.5 - 1.0) + 0.8;
            r = (int)ceil(3 * sigma);
            k = malloc(sizeof(double) * (2 * r + 1));
            for (int j = -r; j <= r; j++) k[j + r] = exp(-(double)j * j / (2 * sigma * sigma));
        } else {
            r = (int)floor(size / 2);
            k = malloc(sizeof(double) * (2 * r + 1));
            for (int j = 0; j <= 2 * r; j++) k[j] = 1;
        }
        if (r > 0) convolve_axis(d, b, axis, k, r);
        free(k);
    }
}

static int cmp_double(const void *a, const void *b)
{
    double x = *(const double *)a, y = *(const double *)b;
    return x < y ? -1 : x > y;
}

static void median(double *d, const BlockBounds *b, const MedianDenoisingSettings *s)
{
    int rx = pixels(s->diameter, b->pixelSizeX) / 2, ry = pixels(s->diameter, b->pixelSizeY) / 2, rz = b->sizeZ > 1 ? pixels(s->diameter, b->pixelSizeZ) / 2 : 0;
    int sx = b->sizeX, sy = b->sizeY, sz = b->sizeZ;
    long n = volume(b);
    double *out = malloc(sizeof(double) * (n ? n : 1));
    double *win = malloc(sizeof(double) * (2 * rx + 1) * (2 * ry + 1) * (2 * rz + 1));
    double rank = s->rank > 0 && s->rank <= 1 ? s->rank : 0.5;
    for (int z = 0; z < sz; z++) for (int y = 0; y < sy; y++) for (int x = 0; x < sx; x++) {
        int c = 0;
        for (int dz = -rz; dz <= rz; dz++) for (int dy = -ry; dy <= ry; dy++) for (int dx = -rx; dx <= rx; dx++) {
            int xx = x + dx, yy = y + dy, zz = z + dz;
            if (xx < 0 || yy < 0 || zz < 0 || xx >= sx || yy >= sy || zz >= sz) continue;
            win[c++] = d[((long)zz * sy + yy) * sx + xx];
        }
        qsort(win, c, sizeof(double), cmp_double);
        out[((long)z * sy + y) * sx + x] = win[(int)floor(rank * (c - 1) + 0.5)];
    }
    memcpy(d, out, sizeof(double) * n);
    free(out); free(win);
}

static void gradient_magnitude(double *d, const BlockBounds *b, int physical)
{
    int sx = b->sizeX, sy = b->sizeY, sz = b->sizeZ;
    long n = volume(b);
    double *out = malloc(sizeof(double) * (n ? n : 1));
    double ps[3] = { physical && b->pixelSizeX > 0 ? b->pixelSizeX : 1, physical && b->pixelSizeY > 0 ? b->pixelSizeY : 1, physical && b->pixelSizeZ > 0 ? b->pixelSizeZ : 1 };
    for (int z = 0; z < sz; z++) for (int y = 0; y < sy; y++) for (int x = 0; x < sx; x++) {
#define AT(X, Y, Z) d[((long)(Z) * sy + (Y)) * sx + (X)]
        double gx = sx > 1 ? (AT(x < sx - 1 ? x + 1 : x, y, z) - AT(x > 0 ? x - 1 : x, y, z)) / (2 * ps[0]) : 0;
        double gy = sy > 1 ? (AT(x, y < sy - 1 ? y + 1 : y, z) - AT(x, y > 0 ? y - 1 : y, z)) / (2 * ps[1]) : 0;
        double gz = sz > 1 ? (AT(x, y, z < sz - 1 ? z + 1 : z) - AT(x, y, z > 0 ? z - 1 : z)) / (2 * ps[2]) : 0;
#undef AT
        out[((long)z * sy + y) * sx + x] = sqrt(gx * gx + gy * gy + gz * gz);
    }
    memcpy(d, out, sizeof(double) * n);
    free(out);
}

/* bilateral: a Gaussian of the distance (sigma from the diameter) times a Gaussian of the
   intensity difference (sigma intensityRange), normalised over the window */
static void bilateral(double *d, const BlockBounds *b, const BilateralSettings *s)
{
    int sx = b->sizeX, sy = b->sizeY, sz = b->sizeZ;
    double size = b->pixelSizeX > 0 ? s->diameter / b->pixelSizeX : s->diameter;
    double sigma = size <= 1.0 ? 0.5 : 0.3 * ((size - 1.0) * 0.5 - 1.0) + 0.8;
    double range = s->intensityRange > 0 ? s->intensityRange : 1;
    int r = (int)ceil(2 * sigma), rz = sz > 1 ? r : 0;
    long n = volume(b);
    double *out = malloc(sizeof(double) * (n ? n : 1));
    for (int z = 0; z < sz; z++) for (int y = 0; y < sy; y++) for (int x = 0; x < sx; x++) {
        double c = d[((long)z * sy + y) * sx + x], acc = 0, w = 0;
        for (int dz = -rz; dz <= rz; dz++) for (int dy = -r; dy <= r; dy++) for (int dx = -r; dx <= r; dx++) {
            int xx = x + dx, yy = y + dy, zz = z + dz;
            if (xx < 0 || yy < 0 || zz < 0 || xx >= sx || yy >= sy || zz >= sz) continue;
            double v = d[((long)zz * sy + yy) * sx + xx];
            double k = exp(-(double)(dx * dx + dy * dy + dz * dz) / (2 * sigma * sigma) - (v - c) * (v - c) / (2 * range * range));
            acc += k * v; w += k;
        }
        out[((long)z * sy + y) * sx + x] = w > 0 ? acc / w : c;
    }
    memcpy(d, out, sizeof(double) * n);
    free(out);
}

/* curvature flow, plane by plane: I += dt * (Ixx Iy^2 - 2 Ix Iy Ixy + Iyy Ix^2) / (Ix^2 + Iy^2),
   diameter / 2 iterations (in pixels) with the time step divided by 8 */
static void curvature_flow(double *d, const BlockBounds *b, const CurvatureFlowSettings *s)
{
    int sx = b->sizeX, sy = b->sizeY, sz = b->sizeZ;
    double size = b->pixelSizeX > 0 ? s->diameter / b->pixelSizeX : s->diameter;
    int iterations = (int)floor(size / 2 + 0.5);
    double dt = s->timeStep / 8;
    long plane = (long)sx * sy;
    double *t = malloc(sizeof(double) * (plane ? plane : 1));
    for (int z = 0; z < sz; z++) {
        double *p = d + z * plane;
        for (int it = 0; it < iterations; it++) {
            for (int y = 0; y < sy; y++) for (int x = 0; x < sx; x++) {
#define P(X, Y) p[(long)((Y) < 0 ? 0 : (Y) >= sy ? sy - 1 : (Y)) * sx + ((X) < 0 ? 0 : (X) >= sx ? sx - 1 : (X))]
                double c = P(x, y);
                double ix = (P(x + 1, y) - P(x - 1, y)) / 2, iy = (P(x, y + 1) - P(x, y - 1)) / 2;
                double ixx = P(x + 1, y) - 2 * c + P(x - 1, y), iyy = P(x, y + 1) - 2 * c + P(x, y - 1);
                double ixy = (P(x + 1, y + 1) - P(x - 1, y + 1) - P(x + 1, y - 1) + P(x - 1, y - 1)) / 4;
#undef P
                double g = ix * ix + iy * iy;
                t[(long)y * sx + x] = c + (g > 1e-12 ? dt * (ixx * iy * iy - 2 * ix * iy * ixy + iyy * ix * ix) / g : 0);
            }
            memcpy(p, t, sizeof(double) * plane);
        }
    }
    free(t);
}

/* Canny, plane by plane: Gaussian smoothing of the diameter, gradient, thinning to the local
   maxima along the gradient direction, and hysteresis: edges above upper, and those above lower
   connected to them, set to the type's maximum (1 for float) */
static void canny(double *d, const BlockBounds *b, const CannySettings *s, double tmax)
{
    int sx = b->sizeX, sy = b->sizeY, sz = b->sizeZ;
    long plane = (long)sx * sy;
    if (s->diameter > 0) smooth(d, b, s->diameter, 1);
    double *g = malloc(sizeof(double) * (plane ? plane : 1)), *m = malloc(sizeof(double) * (plane ? plane : 1));
    long *stack = malloc(sizeof(long) * (plane ? plane : 1));
    for (int z = 0; z < sz; z++) {
        double *p = d + z * plane;
        for (int y = 0; y < sy; y++) for (int x = 0; x < sx; x++) {
            double gx = (p[(long)y * sx + (x < sx - 1 ? x + 1 : x)] - p[(long)y * sx + (x > 0 ? x - 1 : x)]) / 2;
            double gy = (p[(long)(y < sy - 1 ? y + 1 : y) * sx + x] - p[(long)(y > 0 ? y - 1 : y) * sx + x]) / 2;
            g[(long)y * sx + x] = sqrt(gx * gx + gy * gy);
            m[(long)y * sx + x] = atan2(gy, gx);
        }
        for (int y = 0; y < sy; y++) for (int x = 0; x < sx; x++) {
            long i = (long)y * sx + x;
            double a = m[i] < 0 ? m[i] + M_PI : m[i];
            int dx = 0, dy = 0;
            if (a < M_PI / 8 || a >= 7 * M_PI / 8) dx = 1; else if (a < 3 * M_PI / 8) { dx = 1; dy = 1; } else if (a < 5 * M_PI / 8) dy = 1; else { dx = -1; dy = 1; }
            int x1 = x + dx, y1 = y + dy, x2 = x - dx, y2 = y - dy;
            double n1 = x1 >= 0 && x1 < sx && y1 >= 0 && y1 < sy ? g[(long)y1 * sx + x1] : 0;
            double n2 = x2 >= 0 && x2 < sx && y2 >= 0 && y2 < sy ? g[(long)y2 * sx + x2] : 0;
            p[i] = g[i] >= n1 && g[i] >= n2 && g[i] >= s->lowerThreshold ? g[i] : 0;
        }
        for (long i = 0; i < plane; i++) m[i] = 0;
        for (long i = 0; i < plane; i++) {
            if (m[i] != 0 || p[i] < s->upperThreshold || p[i] == 0) continue;
            long top = 0; stack[top++] = i; m[i] = 1;
            while (top > 0) {
                long j = stack[--top]; int x = (int)(j % sx), y = (int)(j / sx);
                for (int dy = -1; dy <= 1; dy++) for (int dx = -1; dx <= 1; dx++) {
                    int xx = x + dx, yy = y + dy;
                    if (xx < 0 || yy < 0 || xx >= sx || yy >= sy) continue;
                    long k = (long)yy * sx + xx;
                    if (m[k] == 0 && p[k] > 0) { m[k] = 1; stack[top++] = k; }
                }
            }
        }
        for (long i = 0; i < plane; i++) p[i] = m[i] != 0 ? tmax : 0;
    }
    free(g); free(m); free(stack);
}

/* mean-variance local threshold, plane by plane, over a box of the diameter: a pixel is an
   object where it lies above (bright objects; below for dark) the local mean plus K local
   standard deviations plus the minimum signal strength, K = 2 denoisingFactor - 1; objects keep
   their value or, binarized, get the type's maximum, the rest 0 */
static void local_threshold(double *d, const BlockBounds *b, const LocalThresholdSettings *s, double tmax)
{
    int sx = b->sizeX, sy = b->sizeY, sz = b->sizeZ;
    double size = b->pixelSizeX > 0 ? s->diameter / b->pixelSizeX : s->diameter;
    int r = (int)floor(size / 2);
    double k = 2 * s->denoisingFactor - 1;
    long plane = (long)sx * sy;
    double *out = malloc(sizeof(double) * (plane ? plane : 1));
    for (int z = 0; z < sz; z++) {
        double *p = d + z * plane;
        for (int y = 0; y < sy; y++) for (int x = 0; x < sx; x++) {
            double sum = 0, sum2 = 0; int n = 0;
            for (int dy = -r; dy <= r; dy++) for (int dx = -r; dx <= r; dx++) {
                int xx = x + dx, yy = y + dy;
                if (xx < 0 || yy < 0 || xx >= sx || yy >= sy) continue;
                double v = p[(long)yy * sx + xx]; sum += v; sum2 += v * v; n++;
            }
            double mean = sum / n, var = sum2 / n - mean * mean;
            double t = mean + k * sqrt(var > 0 ? var : 0) + s->minimumSignalStrength;
            double v = p[(long)y * sx + x];
            int object = s->brightObjects ? v > t : v < t;
            out[(long)y * sx + x] = object ? (s->binarize ? tmax : v) : 0;
        }
        memcpy(p, out, sizeof(double) * plane);
    }
    free(out);
}

/* Sobel, plane by plane: the magnitude of the 3 x 3 Sobel derivatives (edges replicated) */
static void sobel(double *d, const BlockBounds *b)
{
    int sx = b->sizeX, sy = b->sizeY, sz = b->sizeZ;
    long plane = (long)sx * sy;
    double *out = malloc(sizeof(double) * (plane ? plane : 1));
    for (int z = 0; z < sz; z++) {
        double *p = d + z * plane;
        for (int y = 0; y < sy; y++) for (int x = 0; x < sx; x++) {
#define P(X, Y) p[(long)((Y) < 0 ? 0 : (Y) >= sy ? sy - 1 : (Y)) * sx + ((X) < 0 ? 0 : (X) >= sx ? sx - 1 : (X))]
            double gx = P(x + 1, y - 1) + 2 * P(x + 1, y) + P(x + 1, y + 1) - P(x - 1, y - 1) - 2 * P(x - 1, y) - P(x - 1, y + 1);
            double gy = P(x - 1, y + 1) + 2 * P(x, y + 1) + P(x + 1, y + 1) - P(x - 1, y - 1) - 2 * P(x, y - 1) - P(x + 1, y - 1);
#undef P
            out[(long)y * sx + x] = sqrt(gx * gx + gy * gy);
        }
        memcpy(p, out, sizeof(double) * plane);
    }
    free(out);
}

/* connected components of the voxels where mask[i] != 0; labels 1..n written to out, returns n */
static long label_components(const uint32_t *mask, uint32_t *out, const BlockBounds *b, int connectivity, int sameValue)
{
    int sx = b->sizeX, sy = b->sizeY, sz = b->sizeZ;
    long n = volume(b), count = 0;
    long *queue = malloc(sizeof(long) * (n ? n : 1));
    memset(out, 0, sizeof(uint32_t) * n);
    for (long start = 0; start < n; start++) {
        if (!mask[start] || out[start]) continue;
        long head = 0, tail = 0;
        out[start] = (uint32_t)++count;
        queue[tail++] = start;
        while (head < tail) {
            long i = queue[head++];
            int x = (int)(i % sx), y = (int)((i / sx) % sy), z = (int)(i / ((long)sx * sy));
            for (int dz = -1; dz <= 1; dz++) for (int dy = -1; dy <= 1; dy++) for (int dx = -1; dx <= 1; dx++) {
                int manhattan = abs(dx) + abs(dy) + abs(dz);
                if (manhattan == 0) continue;
                if (connectivity == 0 && manhattan > 1) continue;          /* face */
                if (connectivity == 1 && dz != 0 && manhattan > 1) continue; /* full in XY, face in Z */
                int xx = x + dx, yy = y + dy, zz = z + dz;
                if (xx < 0 || yy < 0 || zz < 0 || xx >= sx || yy >= sy || zz >= sz) continue;
                long j = ((long)zz * sy + yy) * sx + xx;
                if (!mask[j] || out[j]) continue;
                if (sameValue && mask[j] != mask[i]) continue;
                out[j] = (uint32_t)count;
                queue[tail++] = j;
            }
        }
    }
    free(queue);
    return count;
}

static uint32_t *mask_of(const ProcessingBlock *in, double lo, double hi)
{
    long n = volume(&in->bounds);
    uint32_t *m = malloc(sizeof(uint32_t) * (n ? n : 1));
    for (long i = 0; i < n; i++) { double v = get(in, i); m[i] = v >= lo && v <= hi; }
    return m;
}

/* ---- entry points ---- */

EXPORT int ITKInit(logger_t logger)
{
    long cpus = sysconf(_SC_NPROCESSORS_ONLN);
    g_logger = logger;
    g_defaultThreads = g_maximumThreads = cpus > 0 ? (int)cpus : 1;
    return 0;
}

EXPORT int ITKGetGlobalDefaultNumberOfThreads(void) { return g_defaultThreads; }
EXPORT int ITKGetGlobalMaximumNumberOfThreads(void) { return g_maximumThreads; }
EXPORT void ITKSetNumberOfThreads(int globalDefault, int globalMaximum) { g_defaultThreads = globalDefault; g_maximumThreads = globalMaximum; }

static int kernel_pixels(double extent, double pixelSize)
{
    double p = pixelSize > 0 ? extent / pixelSize : extent;
    int k = (int)ceil(p);
    return k < 1 ? 1 : (k > 511 ? 511 : k);
}

/* the border a filter needs around a block: diameter filters their diameter, morphology twice its radius */
static int determine(int id, const void *settings, ProcessingProperties *p, int diameterIds, int radiusIds)
{
    double extent = 0;
    if (settings && diameterIds) extent = *(const double *)settings;
    if (settings && radiusIds) extent = 2 * *(const double *)settings + 1;
    if (extent > 0) {
        p->kernel.X = kernel_pixels(extent, p->pixelSizeX);
        p->kernel.Y = kernel_pixels(extent, p->pixelSizeY);
        p->kernel.Z = kernel_pixels(extent, p->pixelSizeZ);
    } else {
        p->kernel.X = p->kernel.Y = p->kernel.Z = 1;
    }
    if (p->minimumResolutionForDimension <= 0) p->minimumResolutionForDimension = 1;
    /* memory per voxel while filtering: the block is held twice as doubles beside its input and output voxels */
    if (p->maximumVoxelSizeDuringProcessing <= 0) p->maximumVoxelSizeDuringProcessing = (int)sizeof(double);
    if (p->overallVoxelSizeDuringProcessing <= 0) p->overallVoxelSizeDuringProcessing = 2 * (int)sizeof(double) + 2 * 4;
    return 0;
}

static int is_diameter_filter(int id)
{
    switch (id) { case 6: case 7: case 100: case 101: case 102: case 103: case 104: case 105: case 106: case 107: case 200: case 201: case 600: case 601: return 1; default: return 0; }
}

EXPORT int ITKDetermineImageToImageProperties(int id, void *settings, ProcessingProperties *p) { return determine(id, settings, p, is_diameter_filter(id), id == 4); }
EXPORT int ITKDetermineBinaryImageToImageProperties(int id, void *settings, ProcessingProperties *p) { return determine(id, settings, p, 0, 0); }
EXPORT int ITKDetermineImageToLabelProperties(int id, void *settings, ProcessingProperties *p) { return determine(id, settings, p, 0, 0); }
EXPORT int ITKDetermineSeededImageToLabelProperties(int id, void *settings, ProcessingProperties *p) { return determine(id, settings, p, 0, 0); }
EXPORT int ITKDetermineRGBImageToLabelProperties(int id, void *settings, ProcessingProperties *p) { return determine(id, settings, p, 0, 0); }
EXPORT int ITKDetermineImageToDistanceMapProperties(int id, void *settings, ProcessingProperties *p) { return determine(id, settings, p, 1, 0); }
EXPORT int ITKDetermineImageEvaluationProperties(int id, void *settings, ProcessingProperties *p) { return determine(id, settings, p, 0, 0); }
EXPORT int ITKDetermineBinaryImageEvaluationProperties(int id, void *settings, ProcessingProperties *p) { return determine(id, settings, p, 0, 0); }

EXPORT int ITKProcessImageToImage(int id, void *settings, ProcessingBlock *input, ProcessingBlock *output, progress_t progress, cancel_t cancel)
{
    if (cancel && cancel()) return 1;
    const BlockBounds *b = &input->bounds;
    long n = volume(b);
    double *d = to_double(input);
    double tmax = type_max(input->pixelType);
    switch (id) {
    case 5: { /* ThresholdFilter */
        const ThresholdBinarizerSettings *s = settings;
        for (long i = 0; i < n; i++) {
            int inside = d[i] >= s->minimum && d[i] <= s->maximum;
            d[i] = inside ? (s->binarize ? tmax : d[i]) : 0;
        }
        break;
    }
    case 4: morphology(d, b, settings); break;
    case 6: local_threshold(d, b, settings, tmax); break;
    case 603: {
        /* simple normalization: [minimum, maximum] (the block's extrema where not finite) to the
           type's range (0 to 1 for float) */
        const MinMaxSettings *s = settings;
        double lo = s ? s->minimum : -INFINITY, hi = s ? s->maximum : INFINITY;
        if (!isfinite(lo) || !isfinite(hi)) {
            lo = INFINITY; hi = -INFINITY;
            for (long i = 0; i < n; i++) { if (d[i] < lo) lo = d[i]; if (d[i] > hi) hi = d[i]; }
        }
        for (long i = 0; i < n; i++) d[i] = hi > lo ? (d[i] - lo) / (hi - lo) * tmax : 0;
        break;
    }
    case 103: smooth(d, b, ((const DiameterLegacySettings *)settings)->diameter, 1); break;
    case 105: smooth(d, b, ((const DiameterSettings *)settings)->diameter, 0); break;
    case 106: median(d, b, settings); break;
    case 100: bilateral(d, b, settings); break;
    case 102: curvature_flow(d, b, settings); break;
    case 200: canny(d, b, settings, tmax); break;
    case 201: {
        /* Gaussian smoothing of the diameter, then the gradient magnitude; rescaled from
           [minimum, maximum] to the type's range where both are given */
        const DiameterMinMaxSettings *s = settings;
        if (s && s->diameter > 0) smooth(d, b, s->diameter, 1);
        gradient_magnitude(d, b, 1);
        if (s && isfinite(s->minimum) && isfinite(s->maximum) && s->maximum > s->minimum && input->pixelType != Float)
            for (long i = 0; i < n; i++) d[i] = (d[i] - s->minimum) / (s->maximum - s->minimum) * tmax;
        break;
    }
    case 202: sobel(d, b); break;
    case 401: for (long i = 0; i < n; i++) d[i] += ((const ScalarSettings *)settings)->scalar; break;
    case 410: for (long i = 0; i < n; i++) d[i] -= ((const ScalarSettings *)settings)->scalar; break;
    case 406: for (long i = 0; i < n; i++) d[i] *= ((const ScalarSettings *)settings)->scalar; break;
    case 404: { double s = ((const ScalarSettings *)settings)->scalar; for (long i = 0; i < n; i++) d[i] = s != 0 ? d[i] / s : 0; break; }
    case 403: { const MinMaxSettings *s = settings; for (long i = 0; i < n; i++) d[i] = d[i] < s->minimum ? s->minimum : (d[i] > s->maximum ? s->maximum : d[i]); break; }
    case 405: {
        if (input->pixelType == Float) {
            double lo = INFINITY, hi = -INFINITY;
            for (long i = 0; i < n; i++) { if (d[i] < lo) lo = d[i]; if (d[i] > hi) hi = d[i]; }
            for (long i = 0; i < n; i++) d[i] = lo + hi - d[i];
        } else {
            for (long i = 0; i < n; i++) d[i] = tmax - d[i];
        }
        break;
    }
    case 409: {
        const SigmoidSettings *s = settings;
        double diff = s->difference != 0 ? s->difference : 1;
        for (long i = 0; i < n; i++) d[i] = (s->maximum - s->minimum) / (1 + exp(-(d[i] - s->mean) / diff)) + s->minimum;
        break;
    }
    default: log_msg("ProcessingITK stand-in: image filter %d is not computed, the input is passed through", id); break;
    }
    from_double(output, d);
    free(d);
    if (progress) progress(1.0);
    return 0;
}

EXPORT int ITKProcessBinaryImageToImage(int id, void *settings, ProcessingBlock *input1, ProcessingBlock *input2, ProcessingBlock *output, progress_t progress, cancel_t cancel);

/* A filter whose preview has a single layer ("Result"): that layer is the filter's output, in the
   input's pixel type, cropped to the preview block's bounds. Filters with more layers are not
   computed. */
static int result_layer(int id, const ProcessingBlock *input, const ProcessingBlock *result, IntermediateBlock *output)
{
    if (output->layerCount != 1) {
        log_msg("ProcessingITK stand-in: intermediate steps of filter %d are not computed", id);
        return 1;
    }
    const BlockBounds *ib = &input->bounds, *ob = &output->bounds;
    for (int z = 0; z < ob->sizeZ; z++)
        for (int y = 0; y < ob->sizeY; y++)
            for (int x = 0; x < ob->sizeX; x++) {
                int ix = ob->x + x - ib->x, iy = ob->y + y - ib->y, iz = ob->z + z - ib->z;
                long o = ((long)z * ob->sizeY + y) * ob->sizeX + x;
                if (o >= output->layerSize) continue;
                output->data[o] = ix < 0 || iy < 0 || iz < 0 || ix >= ib->sizeX || iy >= ib->sizeY || iz >= ib->sizeZ ? 0
                    : (float)get(result, ((long)iz * ib->sizeY + iy) * ib->sizeX + ix);
            }
    return 0;
}

static ProcessingBlock like(const ProcessingBlock *input)
{
    static const int bytes[] = { 1, 2, 4, 4 };
    ProcessingBlock b = *input;
    long n = volume(&input->bounds);
    b.buffer = malloc((size_t)bytes[input->pixelType & 3] * (n ? n : 1));
    return b;
}

EXPORT int ITKProcessImageToImageWithIntermediateSteps(int id, void *settings, ProcessingBlock *input, IntermediateBlock *output, progress_t progress, cancel_t cancel)
{
    ProcessingBlock result = like(input);
    int rc = ITKProcessImageToImage(id, settings, input, &result, progress, cancel);
    if (rc == 0) rc = result_layer(id, input, &result, output);
    free(result.buffer);
    return rc;
}

EXPORT int ITKProcessBinaryImageToImageWithIntermediateSteps(int id, void *settings, ProcessingBlock *input1, ProcessingBlock *input2, IntermediateBlock *output, progress_t progress, cancel_t cancel)
{
    ProcessingBlock result = like(input1);
    int rc = ITKProcessBinaryImageToImage(id, settings, input1, input2, &result, progress, cancel);
    if (rc == 0) rc = result_layer(id, input1, &result, output);
    free(result.buffer);
    return rc;
}

EXPORT int ITKProcessImageToLabelWithIntermediateSteps(int id, void *settings, ProcessingBlock *input, IntermediateBlock *output, int64_t *count, progress_t progress, cancel_t cancel)
{
    log_msg("ProcessingITK stand-in: intermediate steps of segmenter %d are not computed", id);
    return 1;
}

EXPORT int ITKProcessSeededImageToLabelWithIntermediateSteps(int id, void *settings, ProcessingBlock *input, ProcessingBlock *seeds, IntermediateBlock *output, int64_t *count, progress_t progress, cancel_t cancel)
{
    log_msg("ProcessingITK stand-in: intermediate steps of seeded segmenter %d are not computed", id);
    return 1;
}

EXPORT int ITKProcessImageToLabel(int id, void *settings, ProcessingBlock *input, ProcessingBlock *output, int64_t *count, progress_t progress, cancel_t cancel)
{
    if (cancel && cancel()) return 1;
    const BlockBounds *b = &input->bounds;
    long n = volume(b);
    uint32_t *labels = output->buffer;
    uint32_t *mask;
    int connectivity = 0, sameValue = 0;
    if (id == 2) {
        const ThresholdSegmentationSettings *s = settings;
        mask = mask_of(input, s->minimum, s->maximum);
        connectivity = s->connectivity;
    } else if (id == 1) {
        const LabelImageSegmentationSettings *s = settings;
        mask = malloc(sizeof(uint32_t) * (n ? n : 1));
        for (long i = 0; i < n; i++) mask[i] = (uint32_t)get(input, i);
        connectivity = s->connectivity;
        if (!s->splitComponents) {
            /* one object per label value, numbered in order of appearance */
            uint32_t maxv = 0;
            for (long i = 0; i < n; i++) if (mask[i] > maxv) maxv = mask[i];
            uint32_t *map = calloc((size_t)maxv + 1, sizeof(uint32_t));
            long c = 0;
            for (long i = 0; i < n; i++) {
                if (!mask[i]) { labels[i] = 0; continue; }
                if (!map[mask[i]]) map[mask[i]] = (uint32_t)++c;
                labels[i] = map[mask[i]];
            }
            free(map); free(mask);
            *count = c;
            if (progress) progress(1.0);
            return 0;
        }
        sameValue = 1;
    } else {
        log_msg("ProcessingITK stand-in: segmenter %d labels the connected non-zero voxels", id);
        mask = mask_of(input, 1e-30, INFINITY);
    }
    *count = label_components(mask, labels, b, connectivity, sameValue);
    free(mask);
    if (progress) progress(1.0);
    return 0;
}

EXPORT int ITKProcessSeededImageToLabel(int id, void *settings, ProcessingBlock *input, ProcessingBlock *seeds, ProcessingBlock *output, int64_t *count, progress_t progress, cancel_t cancel)
{
    if (cancel && cancel()) return 1;
    /* region growing from the seed labels into the voxels at or above the threshold */
    const SeededWatershedSettings *s = settings;
    const BlockBounds *b = &input->bounds;
    int sx = b->sizeX, sy = b->sizeY, sz = b->sizeZ;
    long n = volume(b), head = 0, tail = 0;
    uint32_t *labels = output->buffer, maxLabel = 0;
    long *queue = malloc(sizeof(long) * (n ? n : 1));
    for (long i = 0; i < n; i++) {
        labels[i] = (uint32_t)get(seeds, i);
        if (labels[i]) { queue[tail++] = i; if (labels[i] > maxLabel) maxLabel = labels[i]; }
    }
    while (head < tail) {
        long i = queue[head++];
        int x = (int)(i % sx), y = (int)((i / sx) % sy), z = (int)(i / ((long)sx * sy));
        for (int dz = -1; dz <= 1; dz++) for (int dy = -1; dy <= 1; dy++) for (int dx = -1; dx <= 1; dx++) {
            int manhattan = abs(dx) + abs(dy) + abs(dz);
            if (manhattan == 0 || (s->connectivity == 0 && manhattan > 1) || (s->connectivity == 1 && dz != 0 && manhattan > 1)) continue;
            int xx = x + dx, yy = y + dy, zz = z + dz;
            if (xx < 0 || yy < 0 || zz < 0 || xx >= sx || yy >= sy || zz >= sz) continue;
            long j = ((long)zz * sy + yy) * sx + xx;
            if (labels[j] || get(input, j) < s->threshold) continue;
            labels[j] = labels[i];
            queue[tail++] = j;
        }
    }
    free(queue);
    *count = maxLabel;
    if (progress) progress(1.0);
    return 0;
}

EXPORT int ITKProcessRGBImageToLabel(int id, void *settings, ProcessingBlock *input, ProcessingBlock *output, int64_t *count, progress_t progress, cancel_t cancel)
{
    if (cancel && cancel()) return 1;
    const RGBThresholdSegmentationSettings *s = settings;
    long n = volume(&input->bounds);
    const uint32_t *rgb = input->buffer;
    uint32_t *mask = malloc(sizeof(uint32_t) * (n ? n : 1));
    for (long i = 0; i < n; i++) {
        int bl = rgb[i] & 0xff, g = (rgb[i] >> 8) & 0xff, r = (rgb[i] >> 16) & 0xff;
        int in = 1;
        if (s->isRedChannelEnabled) in &= r >= s->lowerThresholdRed && r <= s->upperThresholdRed;
        if (s->isGreenChannelEnabled) in &= g >= s->lowerThresholdGreen && g <= s->upperThresholdGreen;
        if (s->isBlueChannelEnabled) in &= bl >= s->lowerThresholdBlue && bl <= s->upperThresholdBlue;
        mask[i] = in;
    }
    *count = label_components(mask, output->buffer, &input->bounds, s->connectivity, 0);
    free(mask);
    if (progress) progress(1.0);
    return 0;
}

/* squared distance transform of one line (Felzenszwalb-Huttenlocher), spacing h */
static void edt_line(const double *f, double *dOut, int len, double h, int *v, double *zz)
{
    int k = 0;
    v[0] = 0; zz[0] = -INFINITY; zz[1] = INFINITY;
    for (int q = 1; q < len; q++) {
        double s;
        for (;;) {
            int p = v[k];
            s = ((f[q] + (q * h) * (q * h)) - (f[p] + (p * h) * (p * h))) / (2 * h * (q - p));
            if (s <= zz[k] && k > 0) k--; else break;
        }
        if (s <= zz[k]) { v[0] = q; zz[0] = -INFINITY; zz[1] = INFINITY; k = 0; continue; }
        k++; v[k] = q; zz[k] = s; zz[k + 1] = INFINITY;
    }
    k = 0;
    for (int q = 0; q < len; q++) {
        while (zz[k + 1] < q * h) k++;
        double dd = (q - v[k]) * h;
        dOut[q] = dd * dd + f[v[k]];
    }
}

static void edt(double *f, const BlockBounds *b)
{
    int dims[3] = { b->sizeX, b->sizeY, b->sizeZ };
    double hs[3] = { b->pixelSizeX > 0 ? b->pixelSizeX : 1, b->pixelSizeY > 0 ? b->pixelSizeY : 1, b->pixelSizeZ > 0 ? b->pixelSizeZ : 1 };
    int maxLen = dims[0] > dims[1] ? dims[0] : dims[1]; if (dims[2] > maxLen) maxLen = dims[2];
    double *line = malloc(sizeof(double) * maxLen), *out = malloc(sizeof(double) * maxLen), *zz = malloc(sizeof(double) * (maxLen + 1));
    int *v = malloc(sizeof(int) * maxLen);
    for (int axis = 0; axis < 3; axis++) {
        int len = dims[axis];
        if (len < 2) continue;
        long stride = axis == 0 ? 1 : axis == 1 ? dims[0] : (long)dims[0] * dims[1];
        for (int z = 0; z < (axis == 2 ? 1 : dims[2]); z++) for (int y = 0; y < (axis == 1 ? 1 : dims[1]); y++) for (int x = 0; x < (axis == 0 ? 1 : dims[0]); x++) {
            long base = ((long)z * dims[1] + y) * dims[0] + x;
            int any = 0;
            for (int i = 0; i < len; i++) { line[i] = f[base + i * stride]; if (isfinite(line[i])) any = 1; }
            if (!any) continue;
            edt_line(line, out, len, hs[axis], v, zz);
            for (int i = 0; i < len; i++) f[base + i * stride] = out[i];
        }
    }
    free(line); free(out); free(zz); free(v);
}

EXPORT int ITKProcessImageToDistanceMap(int id, void *settings, ProcessingBlock *input, ProcessingBlock *output, progress_t progress, cancel_t cancel)
{
    if (cancel && cancel()) return 1;
    /* signed distance to the object border: negative inside, positive outside */
    long n = volume(&input->bounds);
    double *toObject = malloc(sizeof(double) * (n ? n : 1)), *toBackground = malloc(sizeof(double) * (n ? n : 1));
    for (long i = 0; i < n; i++) {
        int inside = get(input, i) != 0;
        toObject[i] = inside ? 0 : INFINITY;
        toBackground[i] = inside ? INFINITY : 0;
    }
    edt(toObject, &input->bounds);
    edt(toBackground, &input->bounds);
    float *out = output->buffer;
    for (long i = 0; i < n; i++) {
        int inside = get(input, i) != 0;
        double d = inside ? -sqrt(toBackground[i]) : sqrt(toObject[i]);
        out[i] = (float)(isfinite(d) ? d : (inside ? -1e30 : 1e30));
    }
    free(toObject); free(toBackground);
    if (progress) progress(1.0);
    return 0;
}

/* iterates the voxels of region that lie in the block (and in the mask, if any) */
#define FOR_REGION(in, region, mask, body) do { \
    const BlockBounds *bb = &(in)->bounds; \
    for (int z = (region).z; z < (region).z + (region).sizeZ; z++) for (int y = (region).y; y < (region).y + (region).sizeY; y++) for (int x = (region).x; x < (region).x + (region).sizeX; x++) { \
        int lx = x - bb->x, ly = y - bb->y, lz = z - bb->z; \
        if (lx < 0 || ly < 0 || lz < 0 || lx >= bb->sizeX || ly >= bb->sizeY || lz >= bb->sizeZ) continue; \
        long i = ((long)lz * bb->sizeY + ly) * bb->sizeX + lx; \
        if (mask) { const BlockBounds *mb = &(mask)->bounds; int mx = x - mb->x, my = y - mb->y, mz = z - mb->z; \
            if (mx < 0 || my < 0 || mz < 0 || mx >= mb->sizeX || my >= mb->sizeY || mz >= mb->sizeZ) continue; \
            if (get(mask, ((long)mz * mb->sizeY + my) * mb->sizeX + mx) == 0) continue; } \
        double v = get(in, i); body; } } while (0)

static int evaluate(int id, void *settings, ProcessingBlock *input, BlockBounds region, ProcessingBlock *mask, void *result)
{
    double lo = INFINITY, hi = -INFINITY, sum = 0, sq = 0; long cnt = 0;
    FOR_REGION(input, region, mask, { if (v < lo) lo = v; if (v > hi) hi = v; sum += v; sq += v * v; cnt++; });
    if (!cnt) lo = hi = 0;
    switch (id) {
    case 2: {
        Statistics *s = result;
        s->minimum = lo; s->maximum = hi; s->sum = sum; s->mean = cnt ? sum / cnt : 0;
        double num = sq - (cnt ? sum * sum / cnt : 0);
        s->variance = cnt > 1 && num > 0 ? num / (cnt - 1) : 0;
        s->standarddeviation = sqrt(s->variance);
        break;
    }
    case 3: case 4100: {
        Histogram *h = result;
        const HistogramSettings *s = id == 3 ? settings : NULL;
        int bins = s && s->numberOfBins > 0 ? s->numberOfBins : 256;
        double hmin = s ? s->minimum : lo, hmax = s ? s->maximum : hi;
        if (hmax <= hmin) hmax = hmin + 1;
        h->minimum = hmin; h->maximum = hmax; h->binCount = bins;
        h->bins = calloc((size_t)bins, sizeof(int64_t));
        FOR_REGION(input, region, mask, {
            int k = (int)floor((v - hmin) / (hmax - hmin) * bins);
            if (k < 0) k = 0; if (k >= bins) k = bins - 1;
            h->bins[k]++; });
        break;
    }
    case 100: {
        OrientedBoundingBox *o = result;
        double x0 = INFINITY, y0 = INFINITY, z0 = INFINITY, x1 = -INFINITY, y1 = -INFINITY, z1 = -INFINITY;
        FOR_REGION(input, region, mask, { if (v != 0) {
            if (x < x0) x0 = x; if (y < y0) y0 = y; if (z < z0) z0 = z;
            if (x > x1) x1 = x; if (y > y1) y1 = y; if (z > z1) z1 = z; } });
        memset(o, 0, sizeof *o);
        if (x1 >= x0) {
            double ex[3] = { x1 - x0 + 1, y1 - y0 + 1, z1 - z0 + 1 };
            int order[3] = { 0, 1, 2 };
            for (int a = 0; a < 3; a++) for (int c = a + 1; c < 3; c++) if (ex[order[c]] > ex[order[a]]) { int t = order[a]; order[a] = order[c]; order[c] = t; }
            double *vecs[3] = { &o->lx, &o->mx, &o->sx };
            o->originX = x0; o->originY = y0; o->originZ = z0;
            for (int a = 0; a < 3; a++) vecs[a][order[a]] = ex[order[a]];
        }
        break;
    }
    case 2601: { AdvancedNormalizationExtrema *e = result; e->dataMinimum = e->lOGMinimum = lo; e->dataMaximum = e->lOGMaximum = hi; break; }
    case 4005: { ExtremaAndThreshold *e = result; e->minimum = lo; e->maximum = hi; e->threshold = cnt ? sum / cnt : 0; break; }
    case 101: case 2003:
        log_msg("ProcessingITK stand-in: evaluation %d is not computed", id);
        return 0;
    default: { Extrema *e = result; e->minimum = lo; e->maximum = hi; break; }
    }
    return 0;
}

EXPORT int ITKProcessImageEvaluation(int id, void *settings, ProcessingBlock *input, BlockBounds region, void *result, progress_t progress, cancel_t cancel)
{
    if (cancel && cancel()) return 1;
    int rc = evaluate(id, settings, input, region, NULL, result);
    if (progress) progress(1.0);
    return rc;
}

EXPORT int ITKMaskedProcessImageEvaluation(int id, void *settings, ProcessingBlock *input, BlockBounds region, ProcessingBlock *mask, void *result, progress_t progress, cancel_t cancel)
{
    if (cancel && cancel()) return 1;
    int rc = evaluate(id, settings, input, region, mask, result);
    if (progress) progress(1.0);
    return rc;
}

EXPORT void ITKDeleteEvaluationHistogram(Histogram *histogram)
{
    free(histogram->bins);
    histogram->bins = NULL;
    histogram->binCount = 0;
}

static double channel_math(const ChannelMathSettings *s, double a, double b)
{
    if (s->input2Type == 1) b = s->constant;
    switch (s->calculationType) {
    case 0: return a + b;
    case 1: return a - b;
    case 2: return b != 0 ? a / b : 0;
    case 3: return a * b;
    case 4: return (a + b) / 2;
    case 5: return a < b ? a : b;
    case 6: return a > b ? a : b;
    default: return fabs(a - b);
    }
}

EXPORT int ITKProcessBinaryImageToImage(int id, void *settings, ProcessingBlock *input1, ProcessingBlock *input2, ProcessingBlock *output, progress_t progress, cancel_t cancel)
{
    if (cancel && cancel()) return 1;
    long n = volume(&input1->bounds);
    double *d = malloc(sizeof(double) * (n ? n : 1));
    if (id == 1) {
        const ChannelMathSettings *s = settings;
        double lo = INFINITY, hi = -INFINITY;
        for (long i = 0; i < n; i++) {
            d[i] = channel_math(s, get(input1, i), input2->buffer ? get(input2, i) : 0);
            if (d[i] < lo) lo = d[i]; if (d[i] > hi) hi = d[i];
        }
        if (s->rescaleType == 1) {
            for (long i = 0; i < n; i++) d[i] = d[i] * s->rescaleFactor + s->rescaleOffset;
        } else if (s->rescaleType == 2) {
            double tlo = s->rescaleMinimum, thi = s->rescaleMaximum;
            if (thi <= tlo) { tlo = 0; thi = type_max(output->pixelType); }
            for (long i = 0; i < n; i++) d[i] = hi > lo ? tlo + (d[i] - lo) / (hi - lo) * (thi - tlo) : tlo;
        }
    } else if (id == 2) {
        const SubtractionSettings *s = settings;
        for (long i = 0; i < n; i++) {
            double a = get(input1, i), b = s->input2Type == 1 || !input2->buffer ? s->constant : get(input2, i);
            switch (s->subtractionType) {
            case 1: d[i] = b - a + s->shift; break;                 /* preserve dark */
            case 2: case 3: d[i] = fabs(a - b) + s->shift; break;   /* both */
            case 4: d[i] = a - b + s->shift; if (d[i] < 0) d[i] += type_max(output->pixelType) + 1; break;
            default: d[i] = a - b + s->shift; break;                 /* preserve bright */
            }
        }
    } else {
        log_msg("ProcessingITK stand-in: binary filter %d is not computed, the first input is passed through", id);
        for (long i = 0; i < n; i++) d[i] = get(input1, i);
    }
    from_double(output, d);
    free(d);
    if (progress) progress(1.0);
    return 0;
}

EXPORT int ITKProcessBinaryImageEvaluation(int id, void *settings, ProcessingBlock *input1, ProcessingBlock *input2, BlockBounds region, void *result, progress_t progress, cancel_t cancel)
{
    if (cancel && cancel()) return 1;
    const ChannelMathSettings *s = settings;
    Extrema *e = result;
    double lo = INFINITY, hi = -INFINITY; long cnt = 0;
    FOR_REGION(input1, region, (ProcessingBlock *)NULL, {
        double r = channel_math(s, v, input2->buffer ? get(input2, i) : 0);
        if (r < lo) lo = r; if (r > hi) hi = r; cnt++; });
    e->minimum = cnt ? lo : 0; e->maximum = cnt ? hi : 0;
    if (progress) progress(1.0);
    return 0;
}

/* ---- channel display mapping (calnera.processing.rgb) ---- */
typedef struct { int32_t argb; float position; } GradientPoint;
typedef struct { float pos, value; } GammaCurvePoint;
typedef struct {
    float gamma, brightness, contrast; double rangeMin, rangeMax; int colorMode;
    int nameLength; uint8_t *name; int gradientLength; GradientPoint *gradient; int gammaCurveLength; GammaCurvePoint *gammaCurve;
} ChannelSettings;

static double curve(const GammaCurvePoint *c, int n, double x)
{
    if (n <= 0) return x;
    if (x <= c[0].pos) return c[0].value;
    for (int i = 1; i < n; i++)
        if (x <= c[i].pos) {
            double w = c[i].pos > c[i - 1].pos ? (x - c[i - 1].pos) / (c[i].pos - c[i - 1].pos) : 1;
            return c[i - 1].value + w * (c[i].value - c[i - 1].value);
        }
    return c[n - 1].value;
}

static uint32_t gradient_color(const GradientPoint *g, int n, double x)
{
    if (n <= 0) { uint32_t v = (uint32_t)(x * 255 + 0.5); return 0xff000000u | v << 16 | v << 8 | v; }
    if (x <= g[0].position) return (uint32_t)g[0].argb;
    for (int i = 1; i < n; i++)
        if (x <= g[i].position) {
            double w = g[i].position > g[i - 1].position ? (x - g[i - 1].position) / (g[i].position - g[i - 1].position) : 1;
            uint32_t a = (uint32_t)g[i - 1].argb, b = (uint32_t)g[i].argb, out = 0;
            for (int sh = 0; sh < 32; sh += 8) {
                double ca = (a >> sh) & 0xff, cb = (b >> sh) & 0xff;
                out |= (uint32_t)(ca + w * (cb - ca) + 0.5) << sh;
            }
            return out;
        }
    return (uint32_t)g[n - 1].argb;
}

EXPORT int ChannelSettings_Apply(ChannelSettings *s, void *source, int pixelType, int count, void *target, int rgbMode, float opacity)
{
    ProcessingBlock src = { source, pixelType };
    uint32_t *out = target;
    double range = s->rangeMax > s->rangeMin ? s->rangeMax - s->rangeMin : 1;
    uint32_t alpha = (uint32_t)((opacity < 0 ? 0 : opacity > 1 ? 1 : opacity) * 255 + 0.5);
    for (int i = 0; i < count; i++) {
        double x = (get(&src, i) - s->rangeMin) / range;
        x = x < 0 ? 0 : x > 1 ? 1 : x;
        if (s->colorMode == 1) x = curve(s->gammaCurve, s->gammaCurveLength, x);
        else {
            if (s->gamma > 0) x = pow(x, 1.0 / s->gamma);
            x = (x - 0.5) * (s->contrast > 0 ? s->contrast : 1) + 0.5 + s->brightness;
            x = x < 0 ? 0 : x > 1 ? 1 : x;
        }
        out[i] = (gradient_color(s->gradient, s->gradientLength, x) & 0x00ffffffu) | alpha << 24;
    }
    return 0;
}

/* ---- the filters of the ITK bridge (calnera.itkadapter) that have no ProcessingITK id ----
 * ITKAdapterFilter(name, parameters, kernel, input, output, pixelType, width, height) filters one
 * 2D plane. Parameters by name:
 *   BackgroundSubtract {background}: subtracts the constant and stretches the rest to the range.
 *   AdaptiveBackgroundSubtract {radius, scale}: subtracts the local mean over radius / scale.
 *   AdaptiveHistogramEqualization {radius, alpha, beta}: ITK's classic adaptive equalization.
 *   ImageEnhancement {radius, amount, threshold}: unsharp masking with a Gaussian of the radius
 *     where the difference exceeds the threshold.
 *   Sharpening {}: the image minus its Laplacian.
 *   GrayscaleFillHole {fullyConnected}: fills regional minima not connected to the border.
 *   Convolution {normalize} + kernel: the kernel centred on each pixel (border pixels mirrored).
 *   RichardsonLucy {iterations} + kernel: Richardson-Lucy deconvolution.
 *   InverseDeconvolution {zeroMagnitudeThreshold} + kernel: division in the Fourier domain;
 *     frequencies where the kernel's magnitude is below the threshold (of its maximum) are 0. */

static int mirror(int p, int n) { if (n == 1) return 0; while (p < 0 || p >= n) p = p < 0 ? -p - 1 : 2 * n - p - 1; return p; }

static void convolve2d(const double *in, double *out, int w, int h, const double *k, int kc, int kr, int flip)
{
    int cx = kc / 2, cy = kr / 2;
    for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) {
        double acc = 0;
        for (int j = 0; j < kr; j++) for (int i = 0; i < kc; i++) {
            double kv = flip ? k[(kr - 1 - j) * kc + (kc - 1 - i)] : k[j * kc + i];
            acc += kv * in[mirror(y + j - cy, h) * w + mirror(x + i - cx, w)];
        }
        out[y * w + x] = acc;
    }
}

static void box_mean(const double *in, double *out, int w, int h, int r)
{
    double *tmp = malloc(sizeof(double) * w * h);
    for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) {
        double s = 0; int c = 0;
        for (int i = x - r; i <= x + r; i++) if (i >= 0 && i < w) { s += in[y * w + i]; c++; }
        tmp[y * w + x] = s / c;
    }
    for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) {
        double s = 0; int c = 0;
        for (int j = y - r; j <= y + r; j++) if (j >= 0 && j < h) { s += tmp[j * w + x]; c++; }
        out[y * w + x] = s / c;
    }
    free(tmp);
}

static void fft(double *re, double *im, int n, int inverse)
{
    for (int i = 1, j = 0; i < n; i++) {
        int bit = n >> 1;
        for (; j & bit; bit >>= 1) j ^= bit;
        j ^= bit;
        if (i < j) { double t = re[i]; re[i] = re[j]; re[j] = t; t = im[i]; im[i] = im[j]; im[j] = t; }
    }
    for (int len = 2; len <= n; len <<= 1) {
        double a = 2 * M_PI / len * (inverse ? 1 : -1);
        for (int i = 0; i < n; i += len) for (int k = 0; k < len / 2; k++) {
            double wr = cos(a * k), wi = sin(a * k);
            double ur = re[i + k], ui = im[i + k];
            double vr = re[i + k + len / 2] * wr - im[i + k + len / 2] * wi, vi = re[i + k + len / 2] * wi + im[i + k + len / 2] * wr;
            re[i + k] = ur + vr; im[i + k] = ui + vi;
            re[i + k + len / 2] = ur - vr; im[i + k + len / 2] = ui - vi;
        }
    }
    if (inverse) for (int i = 0; i < n; i++) { re[i] /= n; im[i] /= n; }
}

static void fft2d(double *re, double *im, int w, int h, int inverse)
{
    double *lr = malloc(sizeof(double) * (w > h ? w : h)), *li = malloc(sizeof(double) * (w > h ? w : h));
    for (int y = 0; y < h; y++) fft(re + (long)y * w, im + (long)y * w, w, inverse);
    for (int x = 0; x < w; x++) {
        for (int y = 0; y < h; y++) { lr[y] = re[(long)y * w + x]; li[y] = im[(long)y * w + x]; }
        fft(lr, li, h, inverse);
        for (int y = 0; y < h; y++) { re[(long)y * w + x] = lr[y]; im[(long)y * w + x] = li[y]; }
    }
    free(lr); free(li);
}

static int pow2(int n) { int p = 1; while (p < n) p <<= 1; return p; }

static void inverse_deconvolution(double *d, int w, int h, const double *k, int kc, int kr, double threshold)
{
    int pw = pow2(w), ph = pow2(h);
    long n = (long)pw * ph;
    double *ir = calloc(n, sizeof(double)), *ii = calloc(n, sizeof(double)), *kre = calloc(n, sizeof(double)), *kim = calloc(n, sizeof(double));
    for (int y = 0; y < ph; y++) for (int x = 0; x < pw; x++) ir[(long)y * pw + x] = d[mirror(y, h) * w + mirror(x, w)];
    double sum = 0;
    for (int i = 0; i < kc * kr; i++) sum += k[i];
    if (sum == 0) sum = 1;
    for (int j = 0; j < kr; j++) for (int i = 0; i < kc; i++) {
        int x = ((i - kc / 2) % pw + pw) % pw, y = ((j - kr / 2) % ph + ph) % ph;
        kre[(long)y * pw + x] += k[j * kc + i] / sum;
    }
    fft2d(ir, ii, pw, ph, 0);
    fft2d(kre, kim, pw, ph, 0);
    double maximum = 0;
    for (long i = 0; i < n; i++) { double m = hypot(kre[i], kim[i]); if (m > maximum) maximum = m; }
    for (long i = 0; i < n; i++) {
        double m2 = kre[i] * kre[i] + kim[i] * kim[i];
        if (sqrt(m2) < threshold * maximum || m2 == 0) { ir[i] = ii[i] = 0; continue; }
        double r = (ir[i] * kre[i] + ii[i] * kim[i]) / m2, im = (ii[i] * kre[i] - ir[i] * kim[i]) / m2;
        ir[i] = r; ii[i] = im;
    }
    fft2d(ir, ii, pw, ph, 1);
    for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) d[y * w + x] = ir[(long)y * pw + x];
    free(ir); free(ii); free(kre); free(kim);
}

/* morphological reconstruction by erosion of the image from its border */
static void fill_holes(double *d, int w, int h, int fullyConnected)
{
    long n = (long)w * h;
    double *m = malloc(sizeof(double) * n), maximum = 0;
    for (long i = 0; i < n; i++) if (d[i] > maximum) maximum = d[i];
    for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
        m[y * w + x] = (x == 0 || y == 0 || x == w - 1 || y == h - 1) ? d[y * w + x] : maximum;
    for (int changed = 1; changed;) {
        changed = 0;
        for (int pass = 0; pass < 2; pass++)
            for (long s = 0; s < n; s++) {
                long i = pass ? n - 1 - s : s;
                int x = (int)(i % w), y = (int)(i / w);
                double v = m[i];
                for (int dy = -1; dy <= 1; dy++) for (int dx = -1; dx <= 1; dx++) {
                    if ((!dx && !dy) || (!fullyConnected && dx && dy)) continue;
                    int px = x + dx, py = y + dy;
                    if (px < 0 || py < 0 || px >= w || py >= h) continue;
                    if (m[py * w + px] < v) v = m[py * w + px];
                }
                if (v < d[i]) v = d[i];
                if (v != m[i]) { m[i] = v; changed = 1; }
            }
    }
    memcpy(d, m, sizeof(double) * n);
    free(m);
}

static double ahe_cumulative(double u, double v, double alpha, double beta)
{
    double s = u > v ? 1 : (u < v ? -1 : 0), ad = fabs(2.0 * (u - v));
    return 0.5 * s * pow(ad, alpha) - beta * 0.5 * s * ad + beta * u;
}

EXPORT int ITKAdapterFilter(const char *name, const double *p, const double *kernel, int kernelColumns, int kernelRows,
    void *input, void *output, int pixelType, int width, int height)
{
    BlockBounds b = { 0, 0, 0, width, height, 1, 1, 1, 1, 0 };
    ProcessingBlock in = { input, pixelType, b }, out = { output, pixelType, b };
    long n = (long)width * height;
    double *d = to_double(&in), tmax = type_max(pixelType);
    double *t = malloc(sizeof(double) * (n ? n : 1));
    int known = 1;
    if (!strcmp(name, "BackgroundSubtract")) {
        double bg = p[0], stretch = tmax > bg ? tmax / (tmax - bg) : 1;
        for (long i = 0; i < n; i++) d[i] = d[i] > bg ? (d[i] - bg) * stretch : 0;
    } else if (!strcmp(name, "AdaptiveBackgroundSubtract")) {
        int r = (int)ceil(p[0] / (p[1] > 0 ? p[1] : 1));
        box_mean(d, t, width, height, r);
        for (long i = 0; i < n; i++) d[i] = d[i] > t[i] ? d[i] - t[i] : 0;
    } else if (!strcmp(name, "AdaptiveHistogramEqualization")) {
        int r = (int)p[0];
        double lo = INFINITY, hi = -INFINITY;
        for (long i = 0; i < n; i++) { if (d[i] < lo) lo = d[i]; if (d[i] > hi) hi = d[i]; }
        double range = hi > lo ? hi - lo : 1;
        for (long i = 0; i < n; i++) t[i] = (d[i] - lo) / range - 0.5;
        for (int y = 0; y < height; y++) for (int x = 0; x < width; x++) {
            double u = t[y * width + x], s = 0; int c = 0;
            for (int j = y - r; j <= y + r; j++) for (int i = x - r; i <= x + r; i++) {
                if (i < 0 || j < 0 || i >= width || j >= height) continue;
                s += ahe_cumulative(u, t[j * width + i], p[1], p[2]); c++;
            }
            d[y * width + x] = (s / c + 0.5) * range + lo;
        }
    } else if (!strcmp(name, "ImageEnhancement")) {
        memcpy(t, d, sizeof(double) * n);
        smooth(t, &b, 2 * p[0] + 1, 1);
        for (long i = 0; i < n; i++) { double diff = d[i] - t[i]; if (fabs(diff) > p[2]) d[i] += p[1] * diff; }
    } else if (!strcmp(name, "Sharpening")) {
        static const double laplace[9] = { 0, 1, 0, 1, -4, 1, 0, 1, 0 };
        convolve2d(d, t, width, height, laplace, 3, 3, 0);
        for (long i = 0; i < n; i++) d[i] -= t[i];
    } else if (!strcmp(name, "GrayscaleFillHole")) {
        fill_holes(d, width, height, p[0] != 0);
    } else if (!strcmp(name, "Convolution")) {
        double *k = malloc(sizeof(double) * kernelColumns * kernelRows), sum = 0;
        for (int i = 0; i < kernelColumns * kernelRows; i++) sum += kernel[i];
        for (int i = 0; i < kernelColumns * kernelRows; i++) k[i] = p[0] != 0 && sum != 0 ? kernel[i] / sum : kernel[i];
        convolve2d(d, t, width, height, k, kernelColumns, kernelRows, 0);
        memcpy(d, t, sizeof(double) * n);
        free(k);
    } else if (!strcmp(name, "RichardsonLucy")) {
        double *k = malloc(sizeof(double) * kernelColumns * kernelRows), sum = 0;
        double *estimate = malloc(sizeof(double) * n), *ratio = malloc(sizeof(double) * n);
        for (int i = 0; i < kernelColumns * kernelRows; i++) sum += kernel[i];
        for (int i = 0; i < kernelColumns * kernelRows; i++) k[i] = sum != 0 ? kernel[i] / sum : kernel[i];
        memcpy(estimate, d, sizeof(double) * n);
        for (int it = 0; it < (int)p[0]; it++) {
            convolve2d(estimate, t, width, height, k, kernelColumns, kernelRows, 0);
            for (long i = 0; i < n; i++) ratio[i] = t[i] > 0 ? d[i] / t[i] : 0;
            convolve2d(ratio, t, width, height, k, kernelColumns, kernelRows, 1);
            for (long i = 0; i < n; i++) estimate[i] *= t[i];
        }
        memcpy(d, estimate, sizeof(double) * n);
        free(k); free(estimate); free(ratio);
    } else if (!strcmp(name, "InverseDeconvolution")) {
        inverse_deconvolution(d, width, height, kernel, kernelColumns, kernelRows, p[0]);
    } else {
        known = 0;
    }
    if (known) from_double(&out, d);
    free(d); free(t);
    return known ? 0 : 2;
}
