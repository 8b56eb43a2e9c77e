/*
 * Stand-in for the native image core ImageCoreC (the maker's library behind 069_imagecore).
 * It keeps image stacks in memory: scopes with their pixel data, channel names and settings,
 * plane/frame names and times, revisions (undo/redo), snapshots and an audit trail. Save writes
 * the stack to its file in a plain format of this stand-in, open reads such a file back.
 * Rendering (ReadRgb, ChannelSettings_Apply) is plain: range-normalised intensity through the
 * channel gradient, channels merged by maximum. Metadata entries, snapshots and the audit trail
 * are kept while the stack is open (not in the file). Multi-resolution pyramids are not kept: a
 * scope is never multi-resolution.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

typedef enum { RC_OK = 0, RC_ERROR = 1, RC_OUT_OF_BOUNDS = 2, RC_NOT_SUPPORTED = 3, RC_INVALID = 4, RC_FORBIDDEN = 5 } rc_t;

typedef struct { int x, y, width, height; } rect_t;
typedef struct { int argb; float position; } gradient_point_t;
typedef struct { float pos, value; } curve_point_t;
typedef struct { uint8_t blue, green, red, alpha; } rgba_t;
typedef struct { int year, month, day, hour, min, sec; } time_t6;

#pragma pack(push, 4)
typedef struct {
    float gamma, brightness, contrast;
    double rangeMin, rangeMax;
    int useGradationCurve;
    int nameLength; char *name;
    int gradientLength; gradient_point_t *gradient;
    int gammaCurveLength; curve_point_t *gammaCurve;
} channel_settings_t;
#pragma pack(pop)

typedef struct {
    char *id, *name;
    int pixelType, x, y, sizeX, sizeY, sizeZ, sizeT, sizeC;
    double pixelSizeX, pixelSizeY, pixelSizeZ;
} scope_structure_t;

typedef struct { int compression, usetiling; } stack_params_t;
typedef struct { double x, y, z; int unit; } pixel_size_t;
typedef struct { int width, height, interleavedComponentCount; void *buffer; } buffer_t;

typedef struct {
    int64_t Id, ParentId; time_t6 Time; char *Name; char *Description; int NameLength, DescrLength, IsRestorable;
} snapshot_t;

typedef void (*logger_t)(int level, const char *message);
typedef int (*error_handler_t)(int code, int possible, const char *details);

enum { PT_UINT8 = 0, PT_UINT16 = 1, PT_UINT32 = 2, PT_FLOAT = 3 };

/* ------------------------------------------------------------------ model */

typedef struct {
    float gamma, brightness, contrast;
    double rangeMin, rangeMax;
    int useCurve;
    char *name;
    int gradientLength; gradient_point_t *gradient;
    int curveLength; curve_point_t *curve;
} channel_t;

struct stack;

typedef struct scope {
    struct stack *stack;
    char *id, *name;
    int64_t numericId;
    int pixelType, x, y, sizeX, sizeY, sizeZ, sizeT, sizeC;
    double px, py, pz;
    int inverted;
    double maxIntensity;
    channel_t *channels;
    char **planeNames;   /* sizeT*sizeZ */
    char **frameNames;   /* sizeT */
    int64_t *frameTicks; /* sizeT, 0 = none */
    int64_t startTicks, intervalTicks;
    uint8_t *data;       /* [t][z][c][y][x] */
} scope_t;

typedef struct { uint32_t revision; int count; scope_t **scopes; } revision_t;

typedef struct { int64_t id, parentId; char *name, *descr; time_t6 time; revision_t state; } snap_t;

typedef struct { int64_t id; char *value; } audit_t;

typedef struct stack {
    char *filename;
    int readOnly, needsSaving, writeMode, codec;
    time_t6 created, modified;
    int count; scope_t **scopes; int defaultScope;
    int64_t nextNumericId;
    uint32_t revision, nextRevision;
    int historyCount; revision_t *history;
    int snapCount; snap_t *snaps; int64_t nextSnapId;
    int auditCount; audit_t *audit; int64_t nextAuditId;
} stack_t2;

typedef struct { logger_t logger; error_handler_t errorHandler; int64_t cacheSize; int undoSteps, threads, rgbMerge; uint8_t caching; } core_t;

typedef struct { int count; snapshot_t *items; } snapshot_query_t;

static __thread char g_lastError[512];

static rc_t fail(rc_t rc, const char *msg) { snprintf(g_lastError, sizeof g_lastError, "%s", msg); return rc; }

static char *dupstr(const char *s) { if (!s) return NULL; size_t n = strlen(s); char *r = malloc(n + 1); memcpy(r, s, n + 1); return r; }
static void setstr(char **dst, const char *s) { free(*dst); *dst = dupstr(s); }
static void outstr(const char *s, const char **out, int *size) { *out = s ? s : ""; *size = s ? (int)strlen(s) : 0; }

static time_t6 now6(void) {
    time_t t = time(NULL); struct tm tm; gmtime_r(&t, &tm);
    time_t6 r = { tm.tm_year + 1900, tm.tm_mon + 1, tm.tm_mday, tm.tm_hour, tm.tm_min, tm.tm_sec };
    return r;
}

static int sample_size(int pt) {
    switch (pt) { case PT_UINT8: return 1; case PT_UINT16: return 2; case PT_UINT32: case PT_FLOAT: return 4; default: return 0; }
}

static size_t plane_bytes(const scope_t *s) { return (size_t)s->sizeX * s->sizeY * sample_size(s->pixelType); }
static uint8_t *plane_ptr(const scope_t *s, int t, int z, int c) {
    return s->data + ((((size_t)t * s->sizeZ + z) * s->sizeC + c) * plane_bytes(s));
}

static double max_of_type(int pt) {
    switch (pt) { case PT_UINT8: return 255; case PT_UINT16: return 65535; case PT_UINT32: return 4294967295.0; default: return 1; }
}

static void channel_default(channel_t *ch, int pt) {
    memset(ch, 0, sizeof *ch);
    ch->gamma = 1; ch->rangeMin = 0; ch->rangeMax = max_of_type(pt);
}

static void channel_free(channel_t *ch) { free(ch->name); free(ch->gradient); free(ch->curve); }

static void channel_copy(channel_t *dst, const channel_t *src) {
    *dst = *src;
    dst->name = dupstr(src->name);
    dst->gradient = NULL; dst->curve = NULL;
    if (src->gradientLength) { dst->gradient = malloc(sizeof(gradient_point_t) * src->gradientLength); memcpy(dst->gradient, src->gradient, sizeof(gradient_point_t) * src->gradientLength); }
    if (src->curveLength) { dst->curve = malloc(sizeof(curve_point_t) * src->curveLength); memcpy(dst->curve, src->curve, sizeof(curve_point_t) * src->curveLength); }
}

static scope_t *scope_new(stack_t2 *st, const char *id, const char *name, int pt, int x, int y, int sx, int sy, int sz, int stt, int sc) {
    scope_t *s = calloc(1, sizeof *s);
    s->stack = st; s->id = dupstr(id ? id : ""); s->name = dupstr(name ? name : (id ? id : ""));
    s->numericId = st->nextNumericId++;
    s->pixelType = pt; s->x = x; s->y = y; s->sizeX = sx; s->sizeY = sy; s->sizeZ = sz; s->sizeT = stt; s->sizeC = sc;
    s->px = s->py = s->pz = 1;
    s->maxIntensity = max_of_type(pt);
    s->channels = calloc(sc > 0 ? sc : 1, sizeof(channel_t));
    for (int c = 0; c < sc; c++) channel_default(&s->channels[c], pt);
    s->planeNames = calloc((size_t)stt * sz + 1, sizeof(char *));
    s->frameNames = calloc(stt + 1, sizeof(char *));
    s->frameTicks = calloc(stt + 1, sizeof(int64_t));
    s->data = calloc((size_t)stt * sz * sc * plane_bytes(s) + 1, 1);
    return s;
}

static scope_t *scope_clone(const scope_t *src) {
    scope_t *s = malloc(sizeof *s);
    *s = *src;
    s->id = dupstr(src->id); s->name = dupstr(src->name);
    s->channels = calloc(src->sizeC > 0 ? src->sizeC : 1, sizeof(channel_t));
    for (int c = 0; c < src->sizeC; c++) channel_copy(&s->channels[c], &src->channels[c]);
    size_t np = (size_t)src->sizeT * src->sizeZ;
    s->planeNames = calloc(np + 1, sizeof(char *));
    for (size_t i = 0; i < np; i++) s->planeNames[i] = dupstr(src->planeNames[i]);
    s->frameNames = calloc(src->sizeT + 1, sizeof(char *));
    for (int i = 0; i < src->sizeT; i++) s->frameNames[i] = dupstr(src->frameNames[i]);
    s->frameTicks = calloc(src->sizeT + 1, sizeof(int64_t));
    memcpy(s->frameTicks, src->frameTicks, sizeof(int64_t) * src->sizeT);
    size_t nb = np * src->sizeC * plane_bytes(src);
    s->data = malloc(nb + 1); memcpy(s->data, src->data, nb);
    return s;
}

static void scope_free(scope_t *s) {
    if (!s) return;
    for (int c = 0; c < s->sizeC; c++) channel_free(&s->channels[c]);
    for (size_t i = 0; i < (size_t)s->sizeT * s->sizeZ; i++) free(s->planeNames[i]);
    for (int i = 0; i < s->sizeT; i++) free(s->frameNames[i]);
    free(s->channels); free(s->planeNames); free(s->frameNames); free(s->frameTicks); free(s->data);
    free(s->id); free(s->name); free(s);
}

static revision_t state_capture(stack_t2 *st) {
    revision_t r; r.revision = st->revision; r.count = st->count;
    r.scopes = calloc(st->count + 1, sizeof(scope_t *));
    for (int i = 0; i < st->count; i++) r.scopes[i] = scope_clone(st->scopes[i]);
    return r;
}

static void state_free(revision_t *r) { for (int i = 0; i < r->count; i++) scope_free(r->scopes[i]); free(r->scopes); r->scopes = NULL; r->count = 0; }

/* Replaces the stack's scopes with copies of the state; handles stay valid for scopes whose
   numeric id is kept (their content is swapped in place). */
static void state_restore(stack_t2 *st, const revision_t *r) {
    scope_t **next = calloc(r->count + 1, sizeof(scope_t *));
    for (int i = 0; i < r->count; i++) {
        scope_t *copy = scope_clone(r->scopes[i]);
        scope_t *live = NULL;
        for (int j = 0; j < st->count; j++) if (st->scopes[j] && st->scopes[j]->numericId == copy->numericId) { live = st->scopes[j]; st->scopes[j] = NULL; }
        if (live) {
            scope_t tmp = *live; *live = *copy; *copy = tmp;
            scope_free(copy);
            copy = live;
        }
        copy->stack = st;
        next[i] = copy;
    }
    for (int j = 0; j < st->count; j++) scope_free(st->scopes[j]);
    free(st->scopes);
    st->scopes = next; st->count = r->count;
    if (st->defaultScope >= st->count) st->defaultScope = 0;
    st->revision = r->revision;
    st->needsSaving = 1;
}

static int scope_index(stack_t2 *st, scope_t *s) { for (int i = 0; i < st->count; i++) if (st->scopes[i] == s) return i; return -1; }

static revision_t state_capture(stack_t2 *st);

/* The state of the current revision is recorded as it is when the revision is left (a new revision
   is made, or Undo/Redo goes to another): Undo(rev) and Redo(rev) go back to the state at the end
   of rev, with the changes of later revisions taken out. */
static void record_revision(stack_t2 *st) {
    for (int i = 0; i < st->historyCount; i++) if (st->history[i].revision == st->revision) {
        state_free(&st->history[i]);
        st->history[i] = state_capture(st);
        return;
    }
    st->history = realloc(st->history, sizeof(revision_t) * (st->historyCount + 1));
    st->history[st->historyCount++] = state_capture(st);
}

static rc_t check_write(stack_t2 *st, int flag) {
    if (st->readOnly || (st->writeMode & flag) != flag) return fail(RC_FORBIDDEN, "The image stack does not allow this modification");
    return RC_OK;
}

static void touch(stack_t2 *st) { st->needsSaving = 1; st->modified = now6(); }

/* ------------------------------------------------------------------ core */

EXPORT void ImageCore_GetVersion(int info, const char **version, int *size) {
    static const char *shortV = "1.0", *longV = "1.0 (ImageCoreC stand-in)", *build = "stand-in";
    outstr(info == 1 ? shortV : info == 4 ? build : longV, version, size);
}

EXPORT void ImageCore_GetLastError(const char **error, int *size) { outstr(g_lastError, error, size); }

EXPORT void *ImageCore_Create(const char *apiKey) { (void)apiKey; core_t *c = calloc(1, sizeof *c); c->undoSteps = 10; c->caching = 1; return c; }
EXPORT void ImageCore_Release(void *h) { free(h); }

typedef struct { int64_t MaximumCacheSize; int UndoSteps, CompressionThreadCount, RgbMergeMode; uint8_t CachingEnabled; } settings_t;

EXPORT rc_t ImageCore_GetSettings(core_t *c, settings_t *s) {
    if (!c) return fail(RC_INVALID, "No image core");
    s->MaximumCacheSize = c->cacheSize; s->UndoSteps = c->undoSteps; s->CompressionThreadCount = c->threads; s->RgbMergeMode = c->rgbMerge; s->CachingEnabled = c->caching;
    return RC_OK;
}

EXPORT rc_t ImageCore_SetSettings(core_t *c, int fields, const settings_t *s) {
    if (!c) return fail(RC_INVALID, "No image core");
    if (fields & 1) c->cacheSize = s->MaximumCacheSize;
    if (fields & 2) c->undoSteps = s->UndoSteps;
    if (fields & 4) c->threads = s->CompressionThreadCount;
    if (fields & 8) c->rgbMerge = s->RgbMergeMode;
    if (fields & 16) c->caching = s->CachingEnabled;
    return RC_OK;
}

EXPORT rc_t ImageCore_SetLogger(core_t *c, logger_t l) { if (c) c->logger = l; return RC_OK; }
EXPORT rc_t ImageCore_SetErrorHandler(core_t *c, error_handler_t h) { if (c) c->errorHandler = h; return RC_OK; }

static stack_t2 *stack_new(const char *filename, int readOnly, int codec) {
    stack_t2 *st = calloc(1, sizeof *st);
    st->filename = dupstr(filename ? filename : "");
    st->readOnly = readOnly; st->writeMode = readOnly ? 0 : 0x1F; st->codec = codec;
    st->created = st->modified = now6();
    st->nextNumericId = 1; st->nextRevision = 1; st->nextSnapId = 1; st->nextAuditId = 1;
    return st;
}

static void md_store_drop(stack_t2 *st);

static void stack_free(stack_t2 *st) {
    md_store_drop(st);
    for (int i = 0; i < st->count; i++) scope_free(st->scopes[i]);
    free(st->scopes);
    for (int i = 0; i < st->historyCount; i++) state_free(&st->history[i]);
    free(st->history);
    for (int i = 0; i < st->snapCount; i++) { free(st->snaps[i].name); free(st->snaps[i].descr); state_free(&st->snaps[i].state); }
    free(st->snaps);
    for (int i = 0; i < st->auditCount; i++) free(st->audit[i].value);
    free(st->audit);
    free(st->filename); free(st);
}

static scope_t *stack_add(stack_t2 *st, const scope_structure_t *d) {
    /* A scope without extent (a description with its channels and pixel type only) is an empty
       scope: a container that its caller fills or replaces later. */
    if (!sample_size(d->pixelType) || d->sizeX < 0 || d->sizeY < 0 || d->sizeZ < 0 || d->sizeT < 0 || d->sizeC <= 0) return NULL;
    scope_t *s = scope_new(st, d->id, d->name, d->pixelType, d->x, d->y, d->sizeX, d->sizeY, d->sizeZ, d->sizeT, d->sizeC);
    if (d->pixelSizeX > 0) s->px = d->pixelSizeX;
    if (d->pixelSizeY > 0) s->py = d->pixelSizeY;
    if (d->pixelSizeZ > 0) s->pz = d->pixelSizeZ;
    st->scopes = realloc(st->scopes, sizeof(scope_t *) * (st->count + 1));
    st->scopes[st->count++] = s;
    touch(st);
    return s;
}

EXPORT rc_t ImageCore_CreateImageStack(core_t *c, const char *filename, const stack_params_t *params, const scope_structure_t *scope, stack_t2 **out) {
    (void)c;
    *out = NULL;
    if (!filename || !*filename) return fail(RC_INVALID, "No file name");
    FILE *f = fopen(filename, "wb");
    if (!f) return fail(RC_ERROR, "Cannot create the image stack file");
    fclose(f);
    stack_t2 *st = stack_new(filename, 0, params ? params->compression : 0);
    if (scope && !stack_add(st, scope)) { stack_free(st); return fail(RC_INVALID, "Invalid scope structure"); }
    *out = st;
    return RC_OK;
}

/* ---- file format of this stand-in */
static const char MAGIC[8] = { 'I', 'C', 'S', 'T', 'U', 'B', '0', '1' };

static void wstr(FILE *f, const char *s) { int n = s ? (int)strlen(s) : -1; fwrite(&n, 4, 1, f); if (n > 0) fwrite(s, 1, n, f); }
static char *rstr(FILE *f) { int n; if (fread(&n, 4, 1, f) != 1 || n < 0) return NULL; char *s = malloc(n + 1); if (n && fread(s, 1, n, f) != (size_t)n) { free(s); return NULL; } s[n] = 0; return s; }

static int stack_write(stack_t2 *st) {
    FILE *f = fopen(st->filename, "wb");
    if (!f) return 0;
    fwrite(MAGIC, 1, 8, f);
    fwrite(&st->codec, 4, 1, f); fwrite(&st->created, sizeof(time_t6), 1, f); fwrite(&st->modified, sizeof(time_t6), 1, f);
    fwrite(&st->count, 4, 1, f); fwrite(&st->defaultScope, 4, 1, f); fwrite(&st->nextNumericId, 8, 1, f);
    for (int i = 0; i < st->count; i++) {
        scope_t *s = st->scopes[i];
        wstr(f, s->id); wstr(f, s->name);
        fwrite(&s->numericId, 8, 1, f);
        int dims[9] = { s->pixelType, s->x, s->y, s->sizeX, s->sizeY, s->sizeZ, s->sizeT, s->sizeC, s->inverted };
        fwrite(dims, 4, 9, f);
        double ps[4] = { s->px, s->py, s->pz, s->maxIntensity }; fwrite(ps, 8, 4, f);
        fwrite(&s->startTicks, 8, 1, f); fwrite(&s->intervalTicks, 8, 1, f);
        for (int c = 0; c < s->sizeC; c++) {
            channel_t *ch = &s->channels[c];
            fwrite(&ch->gamma, 4, 1, f); fwrite(&ch->brightness, 4, 1, f); fwrite(&ch->contrast, 4, 1, f);
            fwrite(&ch->rangeMin, 8, 1, f); fwrite(&ch->rangeMax, 8, 1, f); fwrite(&ch->useCurve, 4, 1, f);
            wstr(f, ch->name);
            fwrite(&ch->gradientLength, 4, 1, f); fwrite(ch->gradient, sizeof(gradient_point_t), ch->gradientLength, f);
            fwrite(&ch->curveLength, 4, 1, f); fwrite(ch->curve, sizeof(curve_point_t), ch->curveLength, f);
        }
        for (int t = 0; t < s->sizeT; t++) { wstr(f, s->frameNames[t]); fwrite(&s->frameTicks[t], 8, 1, f); }
        for (int p = 0; p < s->sizeT * s->sizeZ; p++) wstr(f, s->planeNames[p]);
        fwrite(s->data, 1, (size_t)s->sizeT * s->sizeZ * s->sizeC * plane_bytes(s), f);
    }
    int ok = !ferror(f);
    fclose(f);
    return ok;
}

static stack_t2 *stack_read(const char *filename, int readOnly) {
    FILE *f = fopen(filename, "rb");
    if (!f) return NULL;
    char magic[8];
    stack_t2 *st = NULL;
    if (fread(magic, 1, 8, f) != 8 || memcmp(magic, MAGIC, 8) != 0) goto done;
    st = stack_new(filename, readOnly, 0);
    int count = 0, ok = 1;
    ok &= fread(&st->codec, 4, 1, f) == 1; ok &= fread(&st->created, sizeof(time_t6), 1, f) == 1; ok &= fread(&st->modified, sizeof(time_t6), 1, f) == 1;
    ok &= fread(&count, 4, 1, f) == 1; ok &= fread(&st->defaultScope, 4, 1, f) == 1; ok &= fread(&st->nextNumericId, 8, 1, f) == 1;
    for (int i = 0; ok && i < count; i++) {
        char *id = rstr(f), *name = rstr(f);
        int64_t nid = 0; int dims[9]; double ps[4];
        ok &= fread(&nid, 8, 1, f) == 1; ok &= fread(dims, 4, 9, f) == 9; ok &= fread(ps, 8, 4, f) == 4;
        if (!ok || !sample_size(dims[0])) { free(id); free(name); ok = 0; break; }
        scope_t *s = scope_new(st, id, name, dims[0], dims[1], dims[2], dims[3], dims[4], dims[5], dims[6], dims[7]);
        free(id); free(name);
        s->numericId = nid; s->inverted = dims[8]; s->px = ps[0]; s->py = ps[1]; s->pz = ps[2]; s->maxIntensity = ps[3];
        ok &= fread(&s->startTicks, 8, 1, f) == 1; ok &= fread(&s->intervalTicks, 8, 1, f) == 1;
        for (int c = 0; ok && c < s->sizeC; c++) {
            channel_t *ch = &s->channels[c];
            ok &= fread(&ch->gamma, 4, 1, f) == 1; ok &= fread(&ch->brightness, 4, 1, f) == 1; ok &= fread(&ch->contrast, 4, 1, f) == 1;
            ok &= fread(&ch->rangeMin, 8, 1, f) == 1; ok &= fread(&ch->rangeMax, 8, 1, f) == 1; ok &= fread(&ch->useCurve, 4, 1, f) == 1;
            ch->name = rstr(f);
            ok &= fread(&ch->gradientLength, 4, 1, f) == 1;
            if (ok && ch->gradientLength > 0) { ch->gradient = malloc(sizeof(gradient_point_t) * ch->gradientLength); ok &= fread(ch->gradient, sizeof(gradient_point_t), ch->gradientLength, f) == (size_t)ch->gradientLength; }
            ok &= fread(&ch->curveLength, 4, 1, f) == 1;
            if (ok && ch->curveLength > 0) { ch->curve = malloc(sizeof(curve_point_t) * ch->curveLength); ok &= fread(ch->curve, sizeof(curve_point_t), ch->curveLength, f) == (size_t)ch->curveLength; }
        }
        for (int t = 0; ok && t < s->sizeT; t++) { s->frameNames[t] = rstr(f); ok &= fread(&s->frameTicks[t], 8, 1, f) == 1; }
        for (int p = 0; ok && p < s->sizeT * s->sizeZ; p++) s->planeNames[p] = rstr(f);
        size_t nb = (size_t)s->sizeT * s->sizeZ * s->sizeC * plane_bytes(s);
        ok &= fread(s->data, 1, nb, f) == nb;
        st->scopes = realloc(st->scopes, sizeof(scope_t *) * (st->count + 1));
        st->scopes[st->count++] = s;
    }
    if (!ok) { stack_free(st); st = NULL; }
    else st->needsSaving = 0;
done:
    fclose(f);
    return st;
}

EXPORT rc_t ImageCore_OpenImageStack(core_t *c, const char *filename, int readOnly, error_handler_t fp, stack_t2 **out) {
    (void)c; (void)fp;
    *out = NULL;
    if (!filename) return fail(RC_INVALID, "No file name");
    FILE *f = fopen(filename, "rb");
    if (!f) return fail(RC_ERROR, "The image stack file cannot be opened");
    fclose(f);
    stack_t2 *st = stack_read(filename, readOnly);
    if (!st) return fail(RC_NOT_SUPPORTED, "The file is not an image stack");
    *out = st;
    return RC_OK;
}

EXPORT rc_t ImageCore_CloseImageStack(core_t *c, stack_t2 *st) { (void)c; if (!st) return fail(RC_INVALID, "No image stack"); stack_free(st); return RC_OK; }

EXPORT rc_t ImageCore_SaveImageStack(core_t *c, stack_t2 *st) {
    (void)c;
    if (!st) return fail(RC_INVALID, "No image stack");
    if (st->readOnly) return fail(RC_FORBIDDEN, "The image stack is open read-only");
    if (!stack_write(st)) return fail(RC_ERROR, "The image stack file cannot be written");
    st->needsSaving = 0;
    return RC_OK;
}

EXPORT rc_t ImageCore_GetDefragInfo(core_t *c, stack_t2 *st, int64_t *full, int64_t *fast) { (void)c; (void)st; *full = 0; *fast = 0; return RC_OK; }
EXPORT rc_t ImageCore_DefragFile(core_t *c, stack_t2 *st, int32_t fill, void (*progress)(int64_t, int64_t), int (*cancel)(void)) {
    (void)c; (void)st; (void)fill; (void)cancel; if (progress) progress(1, 1); return RC_OK;
}
EXPORT rc_t ImageCore_MemSet(void *ptr, uint8_t value, int64_t num) { memset(ptr, value, (size_t)num); return RC_OK; }

/* ------------------------------------------------------------------ stack */

EXPORT rc_t ImageStack_GetScopeCount(stack_t2 *st, int *count) { *count = st ? st->count : 0; return st ? RC_OK : fail(RC_INVALID, "No image stack"); }
EXPORT rc_t ImageStack_GetScopeAt(stack_t2 *st, int i, scope_t **out) {
    *out = NULL;
    if (!st || i < 0 || i >= st->count) return fail(RC_OUT_OF_BOUNDS, "Scope index out of range");
    *out = st->scopes[i]; return RC_OK;
}
EXPORT rc_t ImageStack_GetScopeForNumericId(stack_t2 *st, int64_t id, scope_t **out) {
    *out = NULL;
    for (int i = 0; st && i < st->count; i++) if (st->scopes[i]->numericId == id) *out = st->scopes[i];
    return RC_OK;
}
EXPORT rc_t ImageStack_GetScopeForId(stack_t2 *st, const char *id, scope_t **out) {
    *out = NULL;
    for (int i = 0; st && id && i < st->count; i++) if (strcmp(st->scopes[i]->id, id) == 0) { *out = st->scopes[i]; break; }
    return RC_OK;
}
EXPORT rc_t ImageStack_GetFilename(stack_t2 *st, const char **name, int *size) { outstr(st->filename, name, size); return RC_OK; }
EXPORT rc_t ImageStack_NeedsSaving(stack_t2 *st, int *needs) { *needs = st->needsSaving; return RC_OK; }
EXPORT rc_t ImageStack_GetDefaultScope(stack_t2 *st, scope_t **out) { *out = st->count ? st->scopes[st->defaultScope] : NULL; return RC_OK; }
EXPORT rc_t ImageStack_SetDefaultScope(stack_t2 *st, scope_t *s) {
    int i = scope_index(st, s);
    if (i < 0) return fail(RC_INVALID, "The scope is not part of the stack");
    st->defaultScope = i; touch(st); return RC_OK;
}
EXPORT rc_t ImageStack_AddScope(stack_t2 *st, const scope_structure_t *d, scope_t **out) {
    *out = NULL;
    rc_t rc = check_write(st, 0x10); if (rc) return rc;
    for (int i = 0; d->id && i < st->count; i++) if (strcmp(st->scopes[i]->id, d->id) == 0) return fail(RC_INVALID, "A scope with this id exists");
    scope_t *s = stack_add(st, d);
    if (!s) return fail(RC_INVALID, "Invalid scope structure");
    *out = s; return RC_OK;
}
EXPORT rc_t ImageStack_RemoveScope(stack_t2 *st, scope_t *s) {
    rc_t rc = check_write(st, 0x10); if (rc) return rc;
    int i = scope_index(st, s);
    if (i < 0) return fail(RC_INVALID, "The scope is not part of the stack");
    scope_free(s);
    memmove(&st->scopes[i], &st->scopes[i + 1], sizeof(scope_t *) * (st->count - i - 1));
    st->count--;
    if (st->defaultScope >= st->count) st->defaultScope = 0;
    touch(st); return RC_OK;
}

/* A revision is a state of all scopes. Changes made after CreateNewRevision belong to the new
   revision; Undo/Redo go back to the state a revision had when it was left. */
EXPORT rc_t ImageStack_CreateNewRevision(stack_t2 *st, uint32_t *rev) {
    record_revision(st);
    st->revision = st->nextRevision++;
    *rev = st->revision; return RC_OK;
}
EXPORT rc_t ImageStack_GetCurrentRevision(stack_t2 *st, uint32_t *rev) { *rev = st->revision; return RC_OK; }
static rc_t goto_revision(stack_t2 *st, uint32_t rev) {
    if (rev == st->revision) return RC_OK;
    for (int i = 0; i < st->historyCount; i++) if (st->history[i].revision == rev) {
        record_revision(st);
        state_restore(st, &st->history[i]);
        return RC_OK;
    }
    return fail(RC_OUT_OF_BOUNDS, "Unknown revision");
}
EXPORT rc_t ImageStack_Undo(stack_t2 *st, uint32_t rev) { return goto_revision(st, rev); }
EXPORT rc_t ImageStack_Redo(stack_t2 *st, uint32_t rev) { return goto_revision(st, rev); }
EXPORT rc_t ImageStack_IsDeletedOnClose(stack_t2 *st, int *del) { (void)st; *del = 0; return RC_OK; }
EXPORT rc_t ImageStack_GetWriteMode(stack_t2 *st, int *mode) { *mode = st->writeMode; return RC_OK; }
EXPORT rc_t ImageStack_SetWriteMode(stack_t2 *st, int mode) {
    if (st->readOnly && mode != 0) return fail(RC_FORBIDDEN, "The image stack is open read-only");
    st->writeMode = mode; return RC_OK;
}
EXPORT rc_t ImageStack_GetSisVersion(stack_t2 *st, int *v) { (void)st; *v = 3; return RC_OK; }
EXPORT rc_t ImageStack_GetCompressionCodec(stack_t2 *st, int *codec) { *codec = st->codec; return RC_OK; }
EXPORT rc_t ImageStack_GetUnusedFileSpaceRatio(stack_t2 *st, double *r) { (void)st; *r = 0; return RC_OK; }
EXPORT rc_t ImageStack_GetTime(stack_t2 *st, int type, time_t6 *t) {
    if (type == 1) *t = st->created; else if (type == 2) *t = st->modified; else return fail(RC_INVALID, "Unknown time type");
    return RC_OK;
}
EXPORT rc_t ImageStack_GetDefaultPlaneRect(stack_t2 *st, rect_t *r) {
    if (!st->count) { memset(r, 0, sizeof *r); return RC_OK; }
    scope_t *s = st->scopes[st->defaultScope];
    r->x = s->x; r->y = s->y; r->width = s->sizeX; r->height = s->sizeY; return RC_OK;
}

static snapshot_t to_snapshot(const snap_t *s) {
    snapshot_t r; r.Id = s->id; r.ParentId = s->parentId; r.Time = s->time;
    r.Name = s->name; r.Description = s->descr; r.NameLength = (int)strlen(s->name); r.DescrLength = (int)strlen(s->descr); r.IsRestorable = 1;
    return r;
}

EXPORT rc_t ImageStack_CreateSnapshot(stack_t2 *st, const char *name, const char *descr, snapshot_query_t **out) {
    st->snaps = realloc(st->snaps, sizeof(snap_t) * (st->snapCount + 1));
    snap_t *s = &st->snaps[st->snapCount++];
    s->id = st->nextSnapId++; s->parentId = st->snapCount > 1 ? st->snaps[st->snapCount - 2].id : 0;
    s->name = dupstr(name ? name : ""); s->descr = dupstr(descr ? descr : ""); s->time = now6(); s->state = state_capture(st);
    snapshot_query_t *q = calloc(1, sizeof *q);
    q->count = 1; q->items = malloc(sizeof(snapshot_t)); q->items[0] = to_snapshot(s);
    *out = q; return RC_OK;
}
EXPORT rc_t ImageStack_QuerySnapshots(stack_t2 *st, snapshot_query_t **out) {
    snapshot_query_t *q = calloc(1, sizeof *q);
    q->count = st->snapCount; q->items = malloc(sizeof(snapshot_t) * (st->snapCount + 1));
    for (int i = 0; i < st->snapCount; i++) q->items[i] = to_snapshot(&st->snaps[i]);
    *out = q; return RC_OK;
}
EXPORT rc_t SnapshotQuery_GetCount(snapshot_query_t *q, int *count) { *count = q->count; return RC_OK; }
EXPORT rc_t SnapshotQuery_GetSnapshot(snapshot_query_t *q, int i, snapshot_t *out) {
    if (i < 0 || i >= q->count) return fail(RC_OUT_OF_BOUNDS, "Snapshot index out of range");
    *out = q->items[i]; return RC_OK;
}
EXPORT rc_t SnapshotQuery_Release(snapshot_query_t *q) { if (q) { free(q->items); free(q); } return RC_OK; }
static int snap_index(stack_t2 *st, int64_t id) { for (int i = 0; i < st->snapCount; i++) if (st->snaps[i].id == id) return i; return -1; }
EXPORT rc_t ImageStack_RemoveRestorePoint(stack_t2 *st, int64_t id) {
    int i = snap_index(st, id);
    if (i < 0) return fail(RC_INVALID, "Unknown restore point");
    free(st->snaps[i].name); free(st->snaps[i].descr); state_free(&st->snaps[i].state);
    memmove(&st->snaps[i], &st->snaps[i + 1], sizeof(snap_t) * (st->snapCount - i - 1));
    st->snapCount--; return RC_OK;
}
EXPORT rc_t ImageStack_RevertToRestorePoint(stack_t2 *st, int64_t id) {
    int i = snap_index(st, id);
    if (i < 0) return fail(RC_INVALID, "Unknown restore point");
    state_restore(st, &st->snaps[i].state); return RC_OK;
}

/* ------------------------------------------------------------------ audit trail */

EXPORT rc_t Audittrail_Count(stack_t2 *st, int *count) { *count = st->auditCount; return RC_OK; }
EXPORT rc_t Audittrail_Add(stack_t2 *st, const char *user, const char *time, const char *value, int64_t *id) {
    (void)user; (void)time; /* kept by the caller inside the value */
    char *v = dupstr(value ? value : "");
    st->audit = realloc(st->audit, sizeof(audit_t) * (st->auditCount + 1));
    st->audit[st->auditCount].id = st->nextAuditId++; st->audit[st->auditCount].value = v;
    *id = st->audit[st->auditCount++].id; touch(st); return RC_OK;
}
EXPORT rc_t Audittrail_GetAt(stack_t2 *st, int i, int64_t *id, const char **value, int *size) {
    if (i < 0 || i >= st->auditCount) return fail(RC_OUT_OF_BOUNDS, "Audit trail index out of range");
    *id = st->audit[i].id; outstr(st->audit[i].value, value, size); return RC_OK;
}
EXPORT rc_t Audittrail_GetById(stack_t2 *st, int64_t id, const char **value, int *size) {
    for (int i = 0; i < st->auditCount; i++) if (st->audit[i].id == id) { outstr(st->audit[i].value, value, size); return RC_OK; }
    return fail(RC_INVALID, "Unknown audit trail entry");
}
EXPORT rc_t Audittrail_GetIds(stack_t2 *st, int64_t *ids, int count) {
    for (int i = 0; i < count && i < st->auditCount; i++) ids[i] = st->audit[i].id;
    return RC_OK;
}
EXPORT rc_t Audittrail_Remove(stack_t2 *st, int64_t id, int *result) {
    *result = 0;
    for (int i = 0; i < st->auditCount; i++) if (st->audit[i].id == id) {
        free(st->audit[i].value);
        memmove(&st->audit[i], &st->audit[i + 1], sizeof(audit_t) * (st->auditCount - i - 1));
        st->auditCount--; *result = 1; touch(st); break;
    }
    return RC_OK;
}

/* ------------------------------------------------------------------ scope */

EXPORT rc_t Scope_GetId(scope_t *s, const char **id, int *size) { outstr(s->id, id, size); return RC_OK; }
EXPORT rc_t Scope_GetNumericId(scope_t *s, int64_t *id) { *id = s->numericId; return RC_OK; }
EXPORT rc_t Scope_GetName(scope_t *s, const char **name, int *size) { outstr(s->name, name, size); return RC_OK; }
EXPORT rc_t Scope_SetName(scope_t *s, const char *name) { rc_t rc = check_write(s->stack, 4); if (rc) return rc; setstr(&s->name, name); touch(s->stack); return RC_OK; }
EXPORT rc_t Scope_GetPixelType(scope_t *s, int *pt) { *pt = s->pixelType; return RC_OK; }
EXPORT rc_t Scope_GetBounds(scope_t *s, rect_t *r) { r->x = s->x; r->y = s->y; r->width = s->sizeX; r->height = s->sizeY; return RC_OK; }
EXPORT rc_t Scope_GetBounds_T(scope_t *s, int t, rect_t *r) { if (t < 0 || t >= s->sizeT) return fail(RC_OUT_OF_BOUNDS, "Frame out of range"); return Scope_GetBounds(s, r); }
EXPORT rc_t Scope_GetBounds_ZT(scope_t *s, int z, int t, rect_t *r) { if (z < 0 || z >= s->sizeZ) return fail(RC_OUT_OF_BOUNDS, "Plane out of range"); return Scope_GetBounds_T(s, t, r); }
EXPORT rc_t Scope_SetPlaneOffset(scope_t *s, int x, int y) { rc_t rc = check_write(s->stack, 0x10); if (rc) return rc; s->x = x; s->y = y; touch(s->stack); return RC_OK; }

EXPORT rc_t Scope_GetFrameTime(scope_t *s, int t, int64_t *ticks) {
    if (t < 0 || t >= s->sizeT) return fail(RC_OUT_OF_BOUNDS, "Frame out of range");
    *ticks = s->frameTicks[t] ? s->frameTicks[t] : s->startTicks + s->intervalTicks * t; return RC_OK;
}
EXPORT rc_t Scope_GetRelativeTime(scope_t *s, int t, int64_t *ticks) {
    int64_t abs0, abst; rc_t rc = Scope_GetFrameTime(s, 0, &abs0); if (rc) return rc;
    rc = Scope_GetFrameTime(s, t, &abst); if (rc) return rc;
    *ticks = abst - abs0; return RC_OK;
}
EXPORT rc_t Scope_SetFrameTime(scope_t *s, int t, int64_t ticks) {
    rc_t rc = check_write(s->stack, 4); if (rc) return rc;
    if (t < 0 || t >= s->sizeT) return fail(RC_OUT_OF_BOUNDS, "Frame out of range");
    s->frameTicks[t] = ticks; touch(s->stack); return RC_OK;
}
EXPORT rc_t Scope_GetEquidistantTime(scope_t *s, int *is, int64_t *interval) { *is = s->intervalTicks != 0; *interval = s->intervalTicks; return RC_OK; }
EXPORT rc_t Scope_SetEquidistantTime(scope_t *s, int64_t start, int64_t interval) {
    rc_t rc = check_write(s->stack, 4); if (rc) return rc;
    s->startTicks = start; s->intervalTicks = interval; memset(s->frameTicks, 0, sizeof(int64_t) * s->sizeT); touch(s->stack); return RC_OK;
}
EXPORT rc_t Scope_HasIndividualFrameTime(scope_t *s, int t, int *has) {
    if (t < 0 || t >= s->sizeT) return fail(RC_OUT_OF_BOUNDS, "Frame out of range");
    *has = s->frameTicks[t] != 0; return RC_OK;
}
EXPORT rc_t Scope_IsInverted(scope_t *s, int *inv) { *inv = s->inverted; return RC_OK; }
EXPORT rc_t Scope_SetInverted(scope_t *s, int inv) { rc_t rc = check_write(s->stack, 4); if (rc) return rc; s->inverted = inv; touch(s->stack); return RC_OK; }
EXPORT rc_t Scope_GetPixelSize(scope_t *s, pixel_size_t *ps) { ps->x = s->px; ps->y = s->py; ps->z = s->pz; ps->unit = 1; return RC_OK; }
EXPORT rc_t Scope_SetPixelSize(scope_t *s, double x, double y, double z) {
    rc_t rc = check_write(s->stack, 4); if (rc) return rc;
    s->px = x; s->py = y; s->pz = z; touch(s->stack); return RC_OK;
}
EXPORT rc_t Scope_GetImageStack(scope_t *s, stack_t2 **st) { *st = s->stack; return RC_OK; }
EXPORT rc_t Scope_GetSizeZ(scope_t *s, int *n) { *n = s->sizeZ; return RC_OK; }
EXPORT rc_t Scope_GetSizeZ_T(scope_t *s, int t, int *n) { if (t < 0 || t >= s->sizeT) return fail(RC_OUT_OF_BOUNDS, "Frame out of range"); *n = s->sizeZ; return RC_OK; }
EXPORT rc_t Scope_GetSizeT(scope_t *s, int *n) { *n = s->sizeT; return RC_OK; }
EXPORT rc_t Scope_GetSizeC(scope_t *s, int *n) { *n = s->sizeC; return RC_OK; }
EXPORT rc_t Scope_GetChannelName(scope_t *s, int c, const char **name, int *size) {
    if (c < 0 || c >= s->sizeC) return fail(RC_OUT_OF_BOUNDS, "Channel out of range");
    outstr(s->channels[c].name, name, size); return RC_OK;
}
EXPORT rc_t Scope_SetChannelName(scope_t *s, int c, const char *name) {
    rc_t rc = check_write(s->stack, 4); if (rc) return rc;
    if (c < 0 || c >= s->sizeC) return fail(RC_OUT_OF_BOUNDS, "Channel out of range");
    setstr(&s->channels[c].name, name); touch(s->stack); return RC_OK;
}
EXPORT rc_t Scope_GetPlaneName(scope_t *s, int z, int t, const char **name, int *size) {
    if (z < 0 || z >= s->sizeZ || t < 0 || t >= s->sizeT) return fail(RC_OUT_OF_BOUNDS, "Plane out of range");
    outstr(s->planeNames[t * s->sizeZ + z], name, size); return RC_OK;
}
EXPORT rc_t Scope_SetPlanelName(scope_t *s, int z, int t, const char *name) {
    rc_t rc = check_write(s->stack, 4); if (rc) return rc;
    if (z < 0 || z >= s->sizeZ || t < 0 || t >= s->sizeT) return fail(RC_OUT_OF_BOUNDS, "Plane out of range");
    setstr(&s->planeNames[t * s->sizeZ + z], name); touch(s->stack); return RC_OK;
}
EXPORT rc_t Scope_GetFrameName(scope_t *s, int t, const char **name, int *size) {
    if (t < 0 || t >= s->sizeT) return fail(RC_OUT_OF_BOUNDS, "Frame out of range");
    outstr(s->frameNames[t], name, size); return RC_OK;
}
EXPORT rc_t Scope_SetFrameName(scope_t *s, int t, const char *name) {
    rc_t rc = check_write(s->stack, 4); if (rc) return rc;
    if (t < 0 || t >= s->sizeT) return fail(RC_OUT_OF_BOUNDS, "Frame out of range");
    setstr(&s->frameNames[t], name); touch(s->stack); return RC_OK;
}

/* Structure changes rebuild the scope with the new sizes and copy over what stays; MAP gives
   the old index of a new index, or -1 for an inserted slot. */
static rc_t rebuild(scope_t *s, int nz, int nt, int nc, int zPos, int zCnt, int zIns, int tPos, int tCnt, int tIns, int cPos, int cCnt, int cIns, int onlyT) {
    size_t pb = plane_bytes(s);
    uint8_t *data = calloc((size_t)nt * nz * nc * pb + 1, 1);
    char **planeNames = calloc((size_t)nt * nz + 1, sizeof(char *));
    char **frameNames = calloc(nt + 1, sizeof(char *));
    int64_t *frameTicks = calloc(nt + 1, sizeof(int64_t));
    channel_t *channels = calloc(nc > 0 ? nc : 1, sizeof(channel_t));
#define MAP(i, pos, cnt, ins) ((ins) ? ((i) < (pos) ? (i) : (i) < (pos) + (cnt) ? -1 : (i) - (cnt)) : ((i) < (pos) ? (i) : (i) + (cnt)))
    for (int c = 0; c < nc; c++) {
        int oc = MAP(c, cPos, cCnt, cIns);
        if (oc < 0) channel_default(&channels[c], s->pixelType); else channel_copy(&channels[c], &s->channels[oc]);
    }
    for (int t = 0; t < nt; t++) {
        int ot = MAP(t, tPos, tCnt, tIns);
        if (ot >= 0) { frameNames[t] = dupstr(s->frameNames[ot]); frameTicks[t] = s->frameTicks[ot]; }
        for (int z = 0; z < nz; z++) {
            int oz = (onlyT >= 0 && t != onlyT) ? z : MAP(z, zPos, zCnt, zIns);
            if (ot < 0 || oz < 0) continue;
            planeNames[t * nz + z] = dupstr(s->planeNames[ot * s->sizeZ + oz]);
            for (int c = 0; c < nc; c++) {
                int oc = MAP(c, cPos, cCnt, cIns);
                if (oc < 0) continue;
                memcpy(data + ((((size_t)t * nz + z) * nc + c) * pb), plane_ptr(s, ot, oz, oc), pb);
            }
        }
    }
#undef MAP
    for (int c = 0; c < s->sizeC; c++) channel_free(&s->channels[c]);
    for (size_t i = 0; i < (size_t)s->sizeT * s->sizeZ; i++) free(s->planeNames[i]);
    for (int i = 0; i < s->sizeT; i++) free(s->frameNames[i]);
    free(s->channels); free(s->planeNames); free(s->frameNames); free(s->frameTicks); free(s->data);
    s->channels = channels; s->planeNames = planeNames; s->frameNames = frameNames; s->frameTicks = frameTicks; s->data = data;
    s->sizeZ = nz; s->sizeT = nt; s->sizeC = nc;
    touch(s->stack);
    return RC_OK;
}

EXPORT rc_t Scope_RemovePlanes(scope_t *s, int t, int z, int count) {
    rc_t rc = check_write(s->stack, 0x10); if (rc) return rc;
    (void)t; /* planes are kept equal in every frame; all may go, as before new ones are put in */
    if (z < 0 || count <= 0 || z + count > s->sizeZ) return fail(RC_OUT_OF_BOUNDS, "Planes out of range");
    return rebuild(s, s->sizeZ - count, s->sizeT, s->sizeC, z, count, 0, 0, 0, 0, 0, 0, 0, -1);
}
EXPORT rc_t Scope_InsertPlanes(scope_t *s, int t, int z, int count, const rect_t *rect) {
    rc_t rc = check_write(s->stack, 0x10); if (rc) return rc;
    (void)t;
    if (z < 0 || z > s->sizeZ || count <= 0) return fail(RC_OUT_OF_BOUNDS, "Planes out of range");
    /* the first planes of a scope without any set its plane rectangle */
    if (s->sizeZ == 0 && rect && rect->width > 0 && rect->height > 0) { s->x = rect->x; s->y = rect->y; s->sizeX = rect->width; s->sizeY = rect->height; }
    return rebuild(s, s->sizeZ + count, s->sizeT, s->sizeC, z, count, 1, 0, 0, 0, 0, 0, 0, -1);
}
EXPORT rc_t Scope_RemoveFrames(scope_t *s, int t, int count) {
    rc_t rc = check_write(s->stack, 0x10); if (rc) return rc;
    if (t < 0 || count <= 0 || t + count > s->sizeT) return fail(RC_OUT_OF_BOUNDS, "Frames out of range"); /* all may go, as before new ones are put in */
    return rebuild(s, s->sizeZ, s->sizeT - count, s->sizeC, 0, 0, 0, t, count, 0, 0, 0, 0, -1);
}
EXPORT rc_t Scope_InsertFrames(scope_t *s, int t, int count) {
    rc_t rc = check_write(s->stack, 0x10); if (rc) return rc;
    if (t < 0 || t > s->sizeT || count <= 0) return fail(RC_OUT_OF_BOUNDS, "Frames out of range");
    /* frames put into a scope without any start with no planes */
    return rebuild(s, s->sizeT == 0 ? 0 : s->sizeZ, s->sizeT + count, s->sizeC, 0, 0, 0, t, count, 1, 0, 0, 0, -1);
}
EXPORT rc_t Scope_RemoveChannels(scope_t *s, int c, int count) {
    rc_t rc = check_write(s->stack, 0x10); if (rc) return rc;
    if (c < 0 || count <= 0 || c + count > s->sizeC || count >= s->sizeC) return fail(RC_OUT_OF_BOUNDS, "Channels out of range");
    return rebuild(s, s->sizeZ, s->sizeT, s->sizeC - count, 0, 0, 0, 0, 0, 0, c, count, 0, -1);
}
EXPORT rc_t Scope_InsertChannels(scope_t *s, int c, int count) {
    rc_t rc = check_write(s->stack, 0x10); if (rc) return rc;
    if (c < 0 || c > s->sizeC || count <= 0) return fail(RC_OUT_OF_BOUNDS, "Channels out of range");
    return rebuild(s, s->sizeZ, s->sizeT, s->sizeC + count, 0, 0, 0, 0, 0, 0, c, count, 1, -1);
}
EXPORT rc_t Scope_GetTileSize(scope_t *s, int t, int z, rect_t *size) { (void)t; (void)z; size->x = size->y = 0; size->width = s->sizeX < 512 ? s->sizeX : 512; size->height = s->sizeY < 512 ? s->sizeY : 512; return RC_OK; }
EXPORT rc_t Scope_GetMaxIntensityValue(scope_t *s, double *v) { *v = s->maxIntensity; return RC_OK; }
EXPORT rc_t Scope_SetMaxIntensityValue(scope_t *s, double v) { rc_t rc = check_write(s->stack, 4); if (rc) return rc; s->maxIntensity = v; touch(s->stack); return RC_OK; }

/* ---- pixel access */

static double sample_get(const uint8_t *p, int pt, size_t i) {
    switch (pt) {
    case PT_UINT8: return p[i];
    case PT_UINT16: return ((const uint16_t *)p)[i];
    case PT_UINT32: return ((const uint32_t *)p)[i];
    default: return ((const float *)p)[i];
    }
}

/* region is given in the zoomed coordinates of zoomed (the scope bounds scaled to the view);
   each target pixel takes the nearest source pixel; pixels outside the scope read as 0. */
static int read_plane(scope_t *s, const rect_t *zoomed, const rect_t *region, uint8_t *buffer, int t, int z, int c) {
    if (t < 0 || t >= s->sizeT || z < 0 || z >= s->sizeZ || c < 0 || c >= s->sizeC) return -1;
    if (zoomed->width <= 0 || zoomed->height <= 0) return -1;
    int ss = sample_size(s->pixelType);
    const uint8_t *src = plane_ptr(s, t, z, c);
    double fx = (double)s->sizeX / zoomed->width, fy = (double)s->sizeY / zoomed->height;
    for (int ry = 0; ry < region->height; ry++) {
        int sy = (int)floor((region->y + ry - zoomed->y + 0.5) * fy);
        for (int rx = 0; rx < region->width; rx++) {
            int sx = (int)floor((region->x + rx - zoomed->x + 0.5) * fx);
            uint8_t *dst = buffer + ((size_t)ry * region->width + rx) * ss;
            if (sx < 0 || sy < 0 || sx >= s->sizeX || sy >= s->sizeY) memset(dst, 0, ss);
            else memcpy(dst, src + ((size_t)sy * s->sizeX + sx) * ss, ss);
        }
    }
    return 1;
}

/* region is in image coordinates (including the scope offset); the buffer is packed row by row */
static int write_plane(scope_t *s, const rect_t *region, const uint8_t *buffer, int t, int z, int c) {
    if (t < 0 || t >= s->sizeT || z < 0 || z >= s->sizeZ || c < 0 || c >= s->sizeC) return -1;
    int ss = sample_size(s->pixelType);
    uint8_t *dst = plane_ptr(s, t, z, c);
    for (int ry = 0; ry < region->height; ry++) {
        int y = region->y + ry - s->y;
        if (y < 0 || y >= s->sizeY) continue;
        for (int rx = 0; rx < region->width; rx++) {
            int x = region->x + rx - s->x;
            if (x < 0 || x >= s->sizeX) continue;
            memcpy(dst + ((size_t)y * s->sizeX + x) * ss, buffer + ((size_t)ry * region->width + rx) * ss, ss);
        }
    }
    touch(s->stack);
    return 1;
}

EXPORT rc_t Scope_Read(scope_t *s, const rect_t *zoomed, const rect_t *region, void *buffer, int t, int z, int c, int interpolation, int *result) {
    (void)interpolation;
    int r = read_plane(s, zoomed, region, buffer, t, z, c);
    *result = r > 0;
    return r < 0 ? fail(RC_OUT_OF_BOUNDS, "Plane or channel out of range") : RC_OK;
}
static int read_typed(scope_t *s, int pt, const rect_t *zoomed, const rect_t *region, void *buffer, int t, int z, int c) {
    if (s->pixelType != pt) { fail(RC_INVALID, "Pixel type mismatch"); return 0; }
    return read_plane(s, zoomed, region, buffer, t, z, c) > 0;
}
EXPORT int Scope_Read_UInt8(scope_t *s, const rect_t *zr, const rect_t *r, void *b, int t, int z, int c, int i) { (void)i; return read_typed(s, PT_UINT8, zr, r, b, t, z, c); }
EXPORT int Scope_Read_UInt16(scope_t *s, const rect_t *zr, const rect_t *r, void *b, int t, int z, int c, int i) { (void)i; return read_typed(s, PT_UINT16, zr, r, b, t, z, c); }
EXPORT int Scope_Read_UInt32(scope_t *s, const rect_t *zr, const rect_t *r, void *b, int t, int z, int c, int i) { (void)i; return read_typed(s, PT_UINT32, zr, r, b, t, z, c); }
EXPORT int Scope_Read_F32(scope_t *s, const rect_t *zr, const rect_t *r, void *b, int t, int z, int c, int i) { (void)i; return read_typed(s, PT_FLOAT, zr, r, b, t, z, c); }

EXPORT rc_t Scope_Write(scope_t *s, const rect_t *region, const void *buffer, int t, int z, int c, int *result) {
    *result = 0;
    rc_t rc = check_write(s->stack, 1); if (rc) return rc;
    int r = write_plane(s, region, buffer, t, z, c);
    *result = r > 0;
    return r < 0 ? fail(RC_OUT_OF_BOUNDS, "Plane or channel out of range") : RC_OK;
}
static int write_typed(scope_t *s, int pt, const rect_t *r, const void *b, int t, int z, int c) {
    if (s->pixelType != pt) { fail(RC_INVALID, "Pixel type mismatch"); return 0; }
    if (check_write(s->stack, 1)) return 0;
    return write_plane(s, r, b, t, z, c) > 0;
}
EXPORT int Scope_Write_UInt8(scope_t *s, const rect_t *r, const void *b, int t, int z, int c) { return write_typed(s, PT_UINT8, r, b, t, z, c); }
EXPORT int Scope_Write_UInt16(scope_t *s, const rect_t *r, const void *b, int t, int z, int c) { return write_typed(s, PT_UINT16, r, b, t, z, c); }
EXPORT int Scope_Write_UInt32(scope_t *s, const rect_t *r, const void *b, int t, int z, int c) { return write_typed(s, PT_UINT32, r, b, t, z, c); }
EXPORT int Scope_Write_F32(scope_t *s, const rect_t *r, const void *b, int t, int z, int c) { return write_typed(s, PT_FLOAT, r, b, t, z, c); }

/* ---- channel settings and plain rendering */

enum { F_MODIFIER = 1, F_COLORMODE = 2, F_RANGE = 4, F_NAME = 8, F_GRADIENT = 16, F_CURVE = 32 };

EXPORT rc_t Scope_GetChannelSettings(scope_t *s, int c, int fields, channel_settings_t *out) {
    memset(out, 0, sizeof *out);
    if (c < 0 || c >= s->sizeC) return fail(RC_OUT_OF_BOUNDS, "Channel out of range");
    channel_t *ch = &s->channels[c];
    out->gamma = ch->gamma; out->brightness = ch->brightness; out->contrast = ch->contrast;
    out->rangeMin = ch->rangeMin; out->rangeMax = ch->rangeMax; out->useGradationCurve = ch->useCurve;
    if ((fields & F_NAME) && ch->name) { out->name = ch->name; out->nameLength = (int)strlen(ch->name); }
    if ((fields & F_GRADIENT) && ch->gradient) { out->gradient = ch->gradient; out->gradientLength = ch->gradientLength; }
    if ((fields & F_CURVE) && ch->curve) { out->gammaCurve = ch->curve; out->gammaCurveLength = ch->curveLength; }
    return RC_OK;
}

EXPORT rc_t Scope_SetChannelSettings(scope_t *s, int c, int fields, const channel_settings_t *in) {
    rc_t rc = check_write(s->stack, 4); if (rc) return rc;
    if (c < 0 || c >= s->sizeC) return fail(RC_OUT_OF_BOUNDS, "Channel out of range");
    channel_t *ch = &s->channels[c];
    if (fields & F_MODIFIER) { ch->gamma = in->gamma; ch->brightness = in->brightness; ch->contrast = in->contrast; }
    if (fields & F_COLORMODE) ch->useCurve = in->useGradationCurve;
    if (fields & F_RANGE) { ch->rangeMin = in->rangeMin; ch->rangeMax = in->rangeMax; }
    if (fields & F_NAME) {
        free(ch->name); ch->name = NULL;
        if (in->name) { ch->name = malloc(in->nameLength + 1); memcpy(ch->name, in->name, in->nameLength); ch->name[in->nameLength] = 0; }
    }
    if (fields & F_GRADIENT) {
        free(ch->gradient); ch->gradient = NULL; ch->gradientLength = 0;
        if (in->gradient && in->gradientLength > 0) { ch->gradientLength = in->gradientLength; ch->gradient = malloc(sizeof(gradient_point_t) * in->gradientLength); memcpy(ch->gradient, in->gradient, sizeof(gradient_point_t) * in->gradientLength); }
    }
    if (fields & F_CURVE) {
        free(ch->curve); ch->curve = NULL; ch->curveLength = 0;
        if (in->gammaCurve && in->gammaCurveLength > 0) { ch->curveLength = in->gammaCurveLength; ch->curve = malloc(sizeof(curve_point_t) * in->gammaCurveLength); memcpy(ch->curve, in->gammaCurve, sizeof(curve_point_t) * in->gammaCurveLength); }
    }
    touch(s->stack);
    return RC_OK;
}

EXPORT rc_t Scope_CopyChannelSettings(scope_t *s, int sc, scope_t *target, int tc) {
    if (sc < 0 || sc >= s->sizeC || tc < 0 || tc >= target->sizeC) return fail(RC_OUT_OF_BOUNDS, "Channel out of range");
    rc_t rc = check_write(target->stack, 4); if (rc) return rc;
    channel_t copy; channel_copy(&copy, &s->channels[sc]);
    channel_free(&target->channels[tc]); target->channels[tc] = copy;
    touch(target->stack);
    return RC_OK;
}

static rgba_t gradient_at(const gradient_point_t *g, int n, float pos) {
    rgba_t r;
    uint32_t argb;
    if (!g || n == 0) {
        uint8_t v = (uint8_t)(pos <= 0 ? 0 : pos >= 1 ? 255 : lrintf(pos * 255));
        r.red = r.green = r.blue = v; r.alpha = 255; return r;
    }
    if (pos <= g[0].position) argb = (uint32_t)g[0].argb;
    else if (pos >= g[n - 1].position) argb = (uint32_t)g[n - 1].argb;
    else {
        int i = 1; while (i < n && pos > g[i].position) i++;
        float span = g[i].position - g[i - 1].position, f = span > 0 ? (pos - g[i - 1].position) / span : 1;
        uint32_t a = (uint32_t)g[i - 1].argb, b = (uint32_t)g[i].argb; argb = 0;
        for (int sh = 0; sh < 32; sh += 8) {
            float ca = (a >> sh) & 0xFF, cb = (b >> sh) & 0xFF;
            argb |= ((uint32_t)lrintf(ca + (cb - ca) * f) & 0xFF) << sh;
        }
    }
    r.alpha = argb >> 24; r.red = (argb >> 16) & 0xFF; r.green = (argb >> 8) & 0xFF; r.blue = argb & 0xFF;
    return r;
}

static float intensity(float v, float gamma, float brightness, float contrast) {
    if (v < 0) v = 0;
    if (v > 1) v = 1;
    float r = powf(v, gamma > 0 ? gamma : 1);
    r = (r - 0.5f) * (1 + contrast) + 0.5f + brightness;
    return r < 0 ? 0 : r > 1 ? 1 : r;
}

static float curve(const curve_point_t *c, int n, float v) {
    if (!c || n == 0) return 0;
    if (v <= c[0].pos) return c[0].value;
    for (int i = 1; i < n; i++) if (v <= c[i].pos) { float span = c[i].pos - c[i - 1].pos; float f = span > 0 ? (v - c[i - 1].pos) / span : 1; return c[i - 1].value + (c[i].value - c[i - 1].value) * f; }
    return c[n - 1].value;
}

static float map_value(const channel_settings_t *cs, double v) {
    double span = cs->rangeMax - cs->rangeMin;
    float n = (float)(span != 0 ? (v - cs->rangeMin) / span : 0);
    if (n < 0) n = 0;
    if (n > 1) n = 1;
    return cs->useGradationCurve ? curve(cs->gammaCurve, cs->gammaCurveLength, n) : intensity(n, cs->gamma, cs->brightness, cs->contrast);
}

/* rgbMode bits: ARGB 1, BGRA 2, RGBA 4. Output is 4 bytes per pixel; merged by maximum. */
static void put_pixel(uint8_t *dst, rgba_t c, int rgbMode, float opacity, int merge) {
    uint8_t a = (uint8_t)lrintf(255 * opacity), o[4];
    if (rgbMode & 4) { o[0] = c.red; o[1] = c.green; o[2] = c.blue; o[3] = a; }
    else if (rgbMode & 1) { o[0] = a; o[1] = c.red; o[2] = c.green; o[3] = c.blue; }
    else { o[0] = c.blue; o[1] = c.green; o[2] = c.red; o[3] = a; }
    for (int k = 0; k < 4; k++) dst[k] = merge && dst[k] > o[k] ? dst[k] : o[k];
}

EXPORT rc_t ChannelSettings_Apply(const channel_settings_t *cs, const void *src, int pixelType, int count, void *target, int rgbMode, float opacity) {
    if (!sample_size(pixelType)) return fail(RC_NOT_SUPPORTED, "Pixel type not supported");
    uint8_t *dst = target;
    for (int i = 0; i < count; i++) put_pixel(dst + 4 * (size_t)i, gradient_at(cs->gradient, cs->gradientLength, map_value(cs, sample_get(src, pixelType, i))), rgbMode, opacity, 0);
    return RC_OK;
}

EXPORT rc_t Scope_ReadRgb(scope_t *s, const rect_t *zoomed, const rect_t *region, void *buffer, int t, int z, int rgbMode, int interpolation, float opacity, const int *channels, int channelCount, int *result) {
    (void)interpolation;
    *result = 0;
    int ss = sample_size(s->pixelType);
    size_t n = (size_t)region->width * region->height;
    uint8_t *plane = malloc(n * ss + 1);
    memset(buffer, 0, n * 4);
    /* No channel list (count -1): all channels are drawn. */
    if (!channels && channelCount < 0) channelCount = s->sizeC;
    for (int k = 0; k < channelCount; k++) {
        int c = channels ? channels[k] : k;
        if (read_plane(s, zoomed, region, plane, t, z, c) < 0) { free(plane); return fail(RC_OUT_OF_BOUNDS, "Plane or channel out of range"); }
        channel_settings_t cs; Scope_GetChannelSettings(s, c, 0x3F, &cs);
        for (size_t i = 0; i < n; i++) put_pixel((uint8_t *)buffer + 4 * i, gradient_at(cs.gradient, cs.gradientLength, map_value(&cs, sample_get(plane, s->pixelType, i))), rgbMode, opacity, k > 0);
    }
    free(plane);
    *result = 1;
    return RC_OK;
}

EXPORT rc_t Gradient_Apply(const gradient_point_t *g, int n, const float *pos, int count, rgba_t *out) {
    for (int i = 0; i < count; i++) out[i] = gradient_at(g, n, pos[i]);
    return RC_OK;
}
EXPORT rc_t Curve_Transform(const curve_point_t *c, int n, const float *pos, int count, float *out) {
    for (int i = 0; i < count; i++) out[i] = curve(c, n, pos[i]);
    return RC_OK;
}
EXPORT rc_t Intensity_Transform(const float *pos, int count, float gamma, float brightness, float contrast, float *out) {
    for (int i = 0; i < count; i++) out[i] = intensity(pos[i], gamma, brightness, contrast);
    return RC_OK;
}

/* A gradient from a palette: one control point per palette entry whose colour differs from the
   line between its neighbours by more than distanceFactor (of the colour range). */
static __thread gradient_point_t *g_paletteGradient;
EXPORT rc_t Gradient_FromRGB(const uint8_t *red, const uint8_t *green, const uint8_t *blue, int length, float distanceFactor, channel_settings_t *out) {
    memset(out, 0, sizeof *out);
    if (length <= 0) return fail(RC_INVALID, "Empty palette");
    free(g_paletteGradient);
    g_paletteGradient = malloc(sizeof(gradient_point_t) * length);
    int n = 0;
    for (int i = 0; i < length; i++) {
        int keep = i == 0 || i == length - 1;
        if (!keep) {
            const uint8_t *ch[3] = { red, green, blue };
            for (int k = 0; k < 3 && !keep; k++) {
                float mid = (ch[k][i - 1] + ch[k][i + 1]) / 2.0f;
                keep = fabsf(ch[k][i] - mid) > distanceFactor * 255;
            }
        }
        if (keep) {
            g_paletteGradient[n].argb = (int)(0xFF000000u | ((uint32_t)red[i] << 16) | ((uint32_t)green[i] << 8) | blue[i]);
            g_paletteGradient[n].position = length > 1 ? (float)i / (length - 1) : 0;
            n++;
        }
    }
    out->gamma = 1; out->rangeMax = 1;
    out->gradient = g_paletteGradient; out->gradientLength = n;
    return RC_OK;
}

/* ------------------------------------------------------------------ metadata */

enum { MD_ID = 1, MD_VALUE = 2, MD_TAGS = 4, MD_NAME = 8, MD_RECT = 16, MD_PLANE = 32, MD_TICK = 64, MD_SCOPE = 128, MD_CHANNEL = 256 };
enum { RQ_NAME = 1, RQ_TAG = 2, RQ_SCOPE = 4, RQ_Z = 8, RQ_T = 16, RQ_CHANNEL = 32, RQ_BOUNDS = 64 };
static const char *INTERNAL_TAG = "$$calnera.browser.internal";

typedef struct {
    int64_t id; char *scopeId; char *name; uint8_t *value; int valueSize; int tagCount;
    int z1, z2, t1, t2, channel; rect_t bounds; int fields;
} md_entry_t;

typedef struct {
    int64_t id; char *scopeId, *name; uint8_t *value; int valueSize;
    int tagCount; char **tags;
    int z1, z2, t1, t2, channel; rect_t bounds; int fields;
} md_t;

typedef struct {
    char *name, *tag, *scopeid; int z1, z2, t1, t2, channel; rect_t bounds; int excludeInternal; int requestFields; int resultFields;
} md_request_t;

typedef struct { stack_t2 *stack; int count; md_t **items; int pos; int resultFields; } md_query_t;
typedef struct { stack_t2 *stack; md_t entry; int64_t insertId; } md_update_t;

/* metadata lives in a side table keyed by stack */
typedef struct md_store { stack_t2 *stack; int count; md_t **items; int64_t nextId; struct md_store *next; } md_store_t;
static md_store_t *g_stores;

static md_store_t *md_store(stack_t2 *st) {
    for (md_store_t *m = g_stores; m; m = m->next) if (m->stack == st) return m;
    md_store_t *m = calloc(1, sizeof *m); m->stack = st; m->nextId = 1; m->next = g_stores; g_stores = m;
    return m;
}

static void md_free(md_t *m) {
    if (!m) return;
    free(m->scopeId); free(m->name); free(m->value);
    for (int i = 0; i < m->tagCount; i++) free(m->tags[i]);
    free(m->tags); free(m);
}

static void md_store_drop(stack_t2 *st) {
    for (md_store_t **p = &g_stores; *p; p = &(*p)->next) if ((*p)->stack == st) {
        md_store_t *m = *p; *p = m->next;
        for (int i = 0; i < m->count; i++) md_free(m->items[i]);
        free(m->items); free(m);
        return;
    }
}

static int has_tag(const md_t *m, const char *tag) { for (int i = 0; i < m->tagCount; i++) if (m->tags[i] && strcmp(m->tags[i], tag) == 0) return 1; return 0; }

static int md_matches(const md_t *m, const md_request_t *r) {
    if (r->excludeInternal && has_tag(m, INTERNAL_TAG)) return 0;
    int f = r->requestFields;
    if ((f & RQ_NAME) && (!m->name || !r->name || strcmp(m->name, r->name) != 0)) return 0;
    if ((f & RQ_TAG) && (!r->tag || !has_tag(m, r->tag))) return 0;
    if ((f & RQ_SCOPE) && (!m->scopeId || !r->scopeid || strcmp(m->scopeId, r->scopeid) != 0)) return 0;
    if ((f & RQ_Z) && (m->z2 < r->z1 || m->z1 > r->z2)) return 0;
    if ((f & RQ_T) && (m->t2 < r->t1 || m->t1 > r->t2)) return 0;
    if ((f & RQ_CHANNEL) && m->channel != r->channel) return 0;
    if ((f & RQ_BOUNDS) && (m->bounds.x + m->bounds.width <= r->bounds.x || r->bounds.x + r->bounds.width <= m->bounds.x ||
                            m->bounds.y + m->bounds.height <= r->bounds.y || r->bounds.y + r->bounds.height <= m->bounds.y)) return 0;
    return 1;
}

static md_query_t *md_query_new(stack_t2 *st, int resultFields) { md_query_t *q = calloc(1, sizeof *q); q->stack = st; q->resultFields = resultFields; q->pos = -1; return q; }
static void md_query_add(md_query_t *q, md_t *m) { q->items = realloc(q->items, sizeof(md_t *) * (q->count + 1)); q->items[q->count++] = m; }

EXPORT rc_t Metadata_BeginQuery(stack_t2 *st, const md_request_t *request, md_query_t **out) {
    md_store_t *ms = md_store(st);
    md_query_t *q = md_query_new(st, request->resultFields);
    for (int i = 0; i < ms->count; i++) if (md_matches(ms->items[i], request)) md_query_add(q, ms->items[i]);
    *out = q; return RC_OK;
}
EXPORT rc_t Metadata_FindById(stack_t2 *st, int64_t id, int fields, md_query_t **out) {
    md_store_t *ms = md_store(st);
    md_query_t *q = md_query_new(st, fields);
    for (int i = 0; i < ms->count; i++) if (ms->items[i]->id == id) md_query_add(q, ms->items[i]);
    *out = q; return RC_OK;
}
EXPORT rc_t Metadata_EndQuery(md_query_t *q) { if (q) { free(q->items); free(q); } return RC_OK; }
EXPORT rc_t MetadataQuery_GetCount(md_query_t *q, int *count) { *count = q->count; return RC_OK; }

static rc_t md_fill(md_query_t *q, md_entry_t *e) {
    memset(e, 0, sizeof *e);
    if (q->pos < 0 || q->pos >= q->count) return fail(RC_OUT_OF_BOUNDS, "No more metadata entries");
    md_t *m = q->items[q->pos];
    int f = q->resultFields | MD_ID;
    e->id = m->id; e->fields = f;
    if (f & MD_SCOPE) e->scopeId = m->scopeId;
    if (f & MD_NAME) e->name = m->name;
    if (f & MD_VALUE) { e->value = m->value; e->valueSize = m->valueSize; }
    if (f & MD_TAGS) e->tagCount = m->tagCount;
    if (f & MD_PLANE) { e->z1 = m->z1; e->z2 = m->z2; }
    if (f & MD_TICK) { e->t1 = m->t1; e->t2 = m->t2; }
    if (f & MD_CHANNEL) e->channel = m->channel;
    if (f & MD_RECT) e->bounds = m->bounds;
    e->fields = f & (m->fields | MD_ID | MD_NAME | MD_VALUE | MD_TAGS);
    return RC_OK;
}
EXPORT rc_t MetadataQuery_GetFirstEntry(md_query_t *q, md_entry_t *e) { q->pos = 0; return md_fill(q, e); }
EXPORT rc_t MetadataQuery_GetNextEntry(md_query_t *q, md_entry_t *e) { q->pos++; return md_fill(q, e); }
EXPORT rc_t MetadataQuery_GetTagName(md_query_t *q, int tag, const char **name, int *size) {
    if (q->pos < 0 || q->pos >= q->count) { outstr(NULL, name, size); return fail(RC_OUT_OF_BOUNDS, "No current metadata entry"); }
    md_t *m = q->items[q->pos];
    if (tag < 0 || tag >= m->tagCount) { outstr(NULL, name, size); return fail(RC_OUT_OF_BOUNDS, "Tag index out of range"); }
    outstr(m->tags[tag], name, size); return RC_OK;
}
EXPORT rc_t MetadataQuery_Remove(stack_t2 *st, int64_t id, int *result) {
    md_store_t *ms = md_store(st);
    *result = 0;
    for (int i = 0; i < ms->count; i++) if (ms->items[i]->id == id) {
        md_free(ms->items[i]);
        memmove(&ms->items[i], &ms->items[i + 1], sizeof(md_t *) * (ms->count - i - 1));
        ms->count--; *result = 1; touch(st); break;
    }
    return RC_OK;
}
EXPORT rc_t MetadataQuery_RemoveRange(stack_t2 *st, const int64_t *ids, int count) {
    int r;
    for (int i = 0; i < count; i++) MetadataQuery_Remove(st, ids[i], &r);
    return RC_OK;
}

/* BeginUpdate takes the entry's fields; tags follow with SetTag; EndUpdate stores it as a new
   entry, or in place of entry.id when that id exists. */
EXPORT rc_t Metadata_BeginUpdate(stack_t2 *st, const md_entry_t *e, int64_t insertId, md_update_t **out) {
    *out = NULL;
    if (st->readOnly || (st->writeMode & 4) != 4) return fail(RC_FORBIDDEN, "The image stack does not allow metadata changes");
    md_update_t *u = calloc(1, sizeof *u);
    u->stack = st; u->insertId = insertId;
    u->entry.id = e->id; u->entry.scopeId = dupstr(e->scopeId); u->entry.name = dupstr(e->name);
    if (e->value && e->valueSize > 0) { u->entry.value = malloc(e->valueSize); memcpy(u->entry.value, e->value, e->valueSize); u->entry.valueSize = e->valueSize; }
    u->entry.tagCount = e->tagCount > 0 ? e->tagCount : 0;
    u->entry.tags = calloc(u->entry.tagCount + 1, sizeof(char *));
    u->entry.z1 = e->z1; u->entry.z2 = e->z2; u->entry.t1 = e->t1; u->entry.t2 = e->t2; u->entry.channel = e->channel;
    u->entry.bounds = e->bounds; u->entry.fields = e->fields;
    *out = u; return RC_OK;
}
EXPORT rc_t MetadataUpdate_SetTag(md_update_t *u, int index, const char *tag) {
    if (!u || index < 0 || index >= u->entry.tagCount) return fail(RC_OUT_OF_BOUNDS, "Tag index out of range");
    setstr(&u->entry.tags[index], tag); return RC_OK;
}
EXPORT rc_t Metadata_EndUpdate(md_update_t *u, int64_t *id) {
    *id = 0;
    if (!u) return fail(RC_INVALID, "No metadata update");
    md_store_t *ms = md_store(u->stack);
    md_t *m = malloc(sizeof *m); *m = u->entry;
    int replaced = 0;
    for (int i = 0; m->id > 0 && i < ms->count; i++) if (ms->items[i]->id == m->id) { md_free(ms->items[i]); ms->items[i] = m; replaced = 1; break; }
    if (!replaced) {
        m->id = ms->nextId++;
        int at = ms->count;
        for (int i = 0; u->insertId > 0 && i < ms->count; i++) if (ms->items[i]->id == u->insertId) { at = i; break; }
        ms->items = realloc(ms->items, sizeof(md_t *) * (ms->count + 1));
        memmove(&ms->items[at + 1], &ms->items[at], sizeof(md_t *) * (ms->count - at));
        ms->items[at] = m; ms->count++;
    }
    *id = m->id;
    touch(u->stack);
    free(u);
    return RC_OK;
}

/* ------------------------------------------------------------------ resize, multi-resolution */

EXPORT rc_t MultiInterpolator_Resize(const buffer_t *src, buffer_t *dst, int pixelType, int method, double l, double t, double r, double b) {
    (void)method;
    int ss = sample_size(pixelType);
    if (!ss) return fail(RC_NOT_SUPPORTED, "Pixel type not supported");
    int comp = src->interleavedComponentCount > 0 ? src->interleavedComponentCount : 1;
    double w = src->width - l - r, h = src->height - t - b;
    for (int y = 0; y < dst->height; y++) {
        int sy = (int)floor(t + (y + 0.5) * h / dst->height); if (sy < 0) sy = 0; if (sy >= src->height) sy = src->height - 1;
        for (int x = 0; x < dst->width; x++) {
            int sx = (int)floor(l + (x + 0.5) * w / dst->width); if (sx < 0) sx = 0; if (sx >= src->width) sx = src->width - 1;
            memcpy((uint8_t *)dst->buffer + ((size_t)y * dst->width + x) * ss * comp, (const uint8_t *)src->buffer + ((size_t)sy * src->width + sx) * ss * comp, (size_t)ss * comp);
        }
    }
    return RC_OK;
}

EXPORT rc_t Scope_IsMultiResolution(scope_t *s, int *is) { (void)s; *is = 0; return RC_OK; }
EXPORT rc_t MultiResolution_Suspend(scope_t *s) { (void)s; return RC_OK; }
EXPORT rc_t MultiResolution_Resume(scope_t *s) { (void)s; return RC_OK; }
EXPORT rc_t MultiResolution_GetTileSize(scope_t *s, int z, int t, int ox, int oy, int *sx, int *sy) { (void)s; (void)z; (void)t; (void)ox; (void)oy; *sx = *sy = 0; return fail(RC_NOT_SUPPORTED, "The scope is not multi-resolution"); }
EXPORT rc_t MultiResolution_GetTileCount(scope_t *s, int z, int t, int *cx, int *cy) { (void)s; (void)z; (void)t; *cx = *cy = 0; return fail(RC_NOT_SUPPORTED, "The scope is not multi-resolution"); }
EXPORT rc_t MultiResolution_WriteTile(scope_t *s, int z, int t, int ox, int oy, void **data, int n) { (void)s; (void)z; (void)t; (void)ox; (void)oy; (void)data; (void)n; return fail(RC_NOT_SUPPORTED, "The scope is not multi-resolution"); }
