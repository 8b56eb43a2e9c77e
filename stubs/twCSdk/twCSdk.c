/*
 * Stand-in for the Quararex IoT platform's native C SDK (twCSdk.dll) and for the platform
 * server behind it, which is not available here. It exports the entry points the .NET SDK
 * (com.quararex TwApiWrapper) calls. The "platform" is in this process: connecting succeeds
 * and raises the onConnect callback, binding raises the bind callbacks, and every property
 * write, service call, event and file transfer the agent makes is accepted and written as a
 * line to the platform log (file named by TWX_PLATFORM_LOG, else stderr). The services the
 * agent calls on its thing are answered from the platform's thing model (see below); other
 * services return no result table. On Linux it also stands in for the two kernel32 calls the
 * SDK makes (SetDllDirectory, RtlMoveMemory/CopyMemory); com.quararex.dll.config maps them here.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <time.h>

#define TW_OK 0

typedef int (*tw_event_cb)(void *ws, const char *data, size_t length);
typedef void (*tw_bind_cb)(const char *entityName, char isBound, void *userdata);
typedef void (*tw_log_cb)(int level, const char *timestamp, const char *message);
typedef void (*tw_password_cb)(char *password, int maxLength);

static char g_host[256];
static unsigned short g_port;
static int g_connected;
static tw_event_cb g_onConnect, g_onClose;
static tw_log_cb g_logger;
static char g_onBindName[64][256];
static tw_bind_cb g_onBind[64];
static int g_onBindCount;
static int g_transfer;

static void platform_log(const char *fmt, ...)
{
    const char *path = getenv("TWX_PLATFORM_LOG");
    FILE *f = path ? fopen(path, "a") : stderr;
    if (!f) return;
    time_t now = time(NULL);
    char stamp[32];
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", localtime(&now));
    fprintf(f, "%s platform ", stamp);
    va_list ap;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    if (f != stderr) fclose(f); else fflush(f);
}

static char *dup_str(const char *s) { char *r = malloc(strlen(s) + 1); strcpy(r, s); return r; }

/* kernel32 calls of the SDK */
int SetDllDirectory(const char *path) { return 1; }
void RtlMoveMemory(void *dst, const void *src, unsigned int len) { memmove(dst, src, len); }
void CopyMemory(void *dst, const void *src, unsigned int len) { memmove(dst, src, len); }

/* API setup */
int twApi_Initialize(const char *host, unsigned short port, const char *resource, tw_password_cb appKey, const char *gateway)
{
    char key[256] = {0};
    if (!host || !*host) return 101;
    if (appKey) appKey(key, sizeof key - 1);
    snprintf(g_host, sizeof g_host, "%s", host);
    g_port = port;
    platform_log("initialize %s:%u%s (app key %s)", host, port, resource ? resource : "", key[0] ? "given" : "missing");
    return TW_OK;
}
int twApi_InitializeWithProxy(const char *host, unsigned short port, const char *resource, tw_password_cb appKey, const char *gateway)
{
    return twApi_Initialize(host, port, resource, appKey, gateway);
}
int twW_SetApiProperties() { return TW_OK; }
void twW_SetStaticApiProperties() { }
int twW_SetLoggerProperties(int level, unsigned char verbose, tw_log_cb cb) { g_logger = cb; return TW_OK; }
int twW_SetApiCallbackFunctions(tw_event_cb onConnect, tw_event_cb onClose, void *onAuth, void *onRead, void *onWrite, void *onService)
{
    g_onConnect = onConnect;
    g_onClose = onClose;
    return TW_OK;
}
int twW_SetOnBindCallbackFunction(const char *entityName, tw_bind_cb cb)
{
    if (g_onBindCount < 64) {
        snprintf(g_onBindName[g_onBindCount], 256, "%s", entityName ? entityName : "");
        g_onBind[g_onBindCount++] = cb;
    }
    return TW_OK;
}
void twW_DescriptionForErrorCode(int code, const char **description)
{
    static char text[64];
    snprintf(text, sizeof text, "platform stand-in error %d", code);
    *description = text;
}
void twApi_DisableEncryption() { }
int twApi_ClearProxyInfo() { return TW_OK; }
int twApi_SetProxyInfo() { return TW_OK; }
void twWApi_Delete() { g_connected = 0; }

/* connection */
int twApi_Connect(unsigned int timeout, int retries)
{
    if (!g_host[0]) return 205;
    g_connected = 1;
    platform_log("connected %s:%u", g_host, g_port);
    if (g_onConnect) g_onConnect(NULL, "", 0);
    return TW_OK;
}
int twApi_Disconnect(const char *reason)
{
    g_connected = 0;
    platform_log("disconnected (%s)", reason ? reason : "");
    if (g_onClose) g_onClose(NULL, "", 0);
    return TW_OK;
}
unsigned char twApi_isConnected() { return (unsigned char)g_connected; }
unsigned char twApi_ConnectionInProgress() { return 0; }
int twApi_StopConnectionAttempt() { return TW_OK; }

/* things */
static void bound(const char *name, char isBound)
{
    platform_log("%s thing %s", isBound ? "bound" : "unbound", name);
    for (int i = 0; i < g_onBindCount; i++)
        if (g_onBind[i] && (!g_onBindName[i][0] || strcmp(g_onBindName[i], name) == 0))
            g_onBind[i](name, isBound, NULL);
}
int twApi_BindThing(const char *name) { bound(name, 1); return TW_OK; }
int twApi_BindThingWithoutDefaultServices(const char *name) { bound(name, 1); return TW_OK; }
int twWApi_BindThingsWithoutDefaultServices(const char **names, int size)
{
    for (int i = 0; i < size; i++) bound(names[i], 1);
    return TW_OK;
}
int twApi_UnbindThing(const char *name) { bound(name, 0); return TW_OK; }
int twExt_AddEdgeThingShape() { return TW_OK; }
unsigned int twExt_LoadExtensionLibrary() { return TW_OK; }
int twWApi_RegisterProperties(int type, const char *entity) { platform_log("properties registered for %s", entity); return TW_OK; }
int twWApi_RegisterServices(int type, const char *entity) { platform_log("services registered for %s", entity); return TW_OK; }
int twWApi_ReadProperty(int type, const char *entity, const char *property, void **data)
{
    *data = NULL;
    platform_log("read %s.%s", entity, property);
    return TW_OK;
}
int twWApi_WriteProperty(int type, const char *entity, const char *property)
{
    platform_log("property %s.%s", entity, property);
    return TW_OK;
}
/*
 * The platform's thing model: the things it knows and their remote properties, read from the
 * file named by TWX_PLATFORM_THINGS, one entry a line:
 *   thing <identifier> <name>
 *   property <thing name> <property> <STRING|NUMBER|INTEGER|BOOLEAN> <value>
 * Service answers are info tables in the SDK's binary form (big-endian, length-prefixed UTF-8).
 */
typedef struct { char ident[128], name[128]; } thing_t;
typedef struct { char thing[128], name[128], type[16], value[256]; } prop_t;
static thing_t g_things[32];
static prop_t g_props[256];
static int g_nthings, g_nprops, g_modelLoaded;

static void load_model(void)
{
    if (g_modelLoaded) return;
    g_modelLoaded = 1;
    const char *path = getenv("TWX_PLATFORM_THINGS");
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f) return;
    char line[1024];
    while (fgets(line, sizeof line, f))
    {
        if (g_nthings < 32 && sscanf(line, "thing %127s %127s", g_things[g_nthings].ident, g_things[g_nthings].name) == 2)
            g_nthings++;
        else if (g_nprops < 256 && sscanf(line, "property %127s %127s %15s %255s", g_props[g_nprops].thing, g_props[g_nprops].name,
                                          g_props[g_nprops].type, g_props[g_nprops].value) == 4)
            g_nprops++;
    }
    fclose(f);
}

enum { BT_STRING = 0, BT_NUMBER = 1, BT_BOOLEAN = 2, BT_INTEGER = 22 };

static int base_type(const char *name)
{
    if (strcmp(name, "NUMBER") == 0) return BT_NUMBER;
    if (strcmp(name, "BOOLEAN") == 0) return BT_BOOLEAN;
    if (strcmp(name, "INTEGER") == 0) return BT_INTEGER;
    return BT_STRING;
}

typedef struct { unsigned char *p; size_t n, cap; } buf_t;

static void put(buf_t *b, const void *d, size_t n)
{
    if (b->n + n > b->cap) { b->cap = (b->n + n) * 2 + 64; b->p = realloc(b->p, b->cap); }
    memcpy(b->p + b->n, d, n);
    b->n += n;
}
static void put_u8(buf_t *b, unsigned v) { unsigned char c = (unsigned char)v; put(b, &c, 1); }
static void put_be(buf_t *b, unsigned long long v, int bytes) { for (int i = bytes - 1; i >= 0; i--) put_u8(b, (unsigned)(v >> (8 * i)) & 0xff); }
static void put_str(buf_t *b, const char *s)
{
    size_t n = strlen(s);
    if (n < 127) put_u8(b, (unsigned)n); else put_be(b, (unsigned long long)n | 0x80000000ULL, 4);
    put(b, s, n);
}
static void put_value(buf_t *b, int type, const char *value)
{
    put_u8(b, (unsigned)type);
    if (type == BT_BOOLEAN) put_u8(b, strcmp(value, "true") == 0);
    else if (type == BT_INTEGER) put_be(b, (unsigned long long)(unsigned)atoi(value), 4);
    else if (type == BT_NUMBER) { double d = atof(value); unsigned long long u; memcpy(&u, &d, 8); put_be(b, u, 8); }
    else put_str(b, value);
}
/* a field definition without aspects */
static void put_field(buf_t *b, const char *name, int type)
{
    put_u8(b, 1); put_str(b, name); put_str(b, ""); put_u8(b, (unsigned)type); put_be(b, 0, 2);
}

/* the native data block: IsPrimitive, Length, BytesPtr */
typedef struct { unsigned char isPrimitive; int length; void *bytes; } data_block_t;

static void *table_block(buf_t *b)
{
    data_block_t *block = malloc(sizeof *block);
    block->isPrimitive = 0;
    block->length = (int)b->n;
    block->bytes = b->p;
    return block;
}

static size_t get_len(const unsigned char *p, size_t *at)
{
    if (!(p[*at] & 0x80)) return p[(*at)++];
    size_t n = ((size_t)(p[*at] & 0x7f) << 24) | ((size_t)p[*at + 1] << 16) | ((size_t)p[*at + 2] << 8) | p[*at + 3];
    *at += 4;
    return n;
}

/* the string value of a parameter in the first row of the parameter table, or "" */
static void param_string(void *params, const char *wanted, char *out, size_t size)
{
    out[0] = 0;
    data_block_t *block = params;
    if (!block || !block->bytes || block->length <= 0) return;
    const unsigned char *p = block->bytes;
    size_t at = 0, len;
    char names[16][128];
    int types[16], nfields = 0;
    while (p[at] == 1 && nfields < 16)
    {
        at++;
        len = get_len(p, &at);
        snprintf(names[nfields], sizeof names[0], "%.*s", (int)len, (const char *)p + at);
        at += len;
        len = get_len(p, &at); at += len;          /* description */
        types[nfields] = p[at++];
        if (p[at] || p[at + 1]) return;           /* aspects are not read */
        at += 2;
        nfields++;
    }
    at++;                                         /* end of fields */
    if (p[at++] != 1) return;                     /* first row */
    int count = (p[at] << 8) | p[at + 1];
    at += 2;
    for (int i = 0; i < count && i < nfields; i++)
    {
        int type = p[at++];
        if (type != BT_STRING) return;
        len = get_len(p, &at);
        if (strcmp(names[i], wanted) == 0) { snprintf(out, size, "%.*s", (int)len, (const char *)p + at); return; }
        at += len;
        (void)types;
    }
}

int twWApi_InvokeService(int type, const char *entity, const char *service, void *params, void **result)
{
    *result = NULL;
    platform_log("service %s.%s", entity, service);
    load_model();
    buf_t b = { 0 };
    char arg[256];
    if (strcmp(service, "GetThingNameForIdentifier") == 0)
    {
        param_string(params, "identifier", arg, sizeof arg);
        for (int i = 0; i < g_nthings; i++)
            if (strcmp(g_things[i].ident, arg) == 0)
            {
                put_field(&b, "result", BT_STRING); put_u8(&b, 0);
                put_u8(&b, 1); put_be(&b, 1, 2); put_value(&b, BT_STRING, g_things[i].name);
                put_u8(&b, 0);
                *result = table_block(&b);
                platform_log("  %s is %s", arg, g_things[i].name);
            }
    }
    else if (strcmp(service, "GetRemoteProperties") == 0)
    {
        put_field(&b, "name", BT_STRING); put_field(&b, "description", BT_STRING); put_field(&b, "baseType", BT_STRING); put_u8(&b, 0);
        for (int i = 0; i < g_nprops; i++)
            if (strcmp(g_props[i].thing, entity) == 0)
            {
                put_u8(&b, 1); put_be(&b, 3, 2);
                put_value(&b, BT_STRING, g_props[i].name); put_value(&b, BT_STRING, ""); put_value(&b, BT_STRING, g_props[i].type);
            }
        put_u8(&b, 0);
        *result = table_block(&b);
    }
    else if (strcmp(service, "GetPropertyValues") == 0)
    {
        int n = 0;
        for (int i = 0; i < g_nprops; i++)
            if (strcmp(g_props[i].thing, entity) == 0) { put_field(&b, g_props[i].name, base_type(g_props[i].type)); n++; }
        put_u8(&b, 0);
        put_u8(&b, 1); put_be(&b, (unsigned)n, 2);
        for (int i = 0; i < g_nprops; i++)
            if (strcmp(g_props[i].thing, entity) == 0) put_value(&b, base_type(g_props[i].type), g_props[i].value);
        put_u8(&b, 0);
        *result = table_block(&b);
    }
    else if (strcmp(service, "GetBooleanPropertyValue") == 0 || strcmp(service, "GetStringPropertyValue") == 0)
    {
        int type = strcmp(service, "GetBooleanPropertyValue") == 0 ? BT_BOOLEAN : BT_STRING;
        param_string(params, "propertyName", arg, sizeof arg);
        for (int i = 0; i < g_nprops; i++)
            if (strcmp(g_props[i].thing, entity) == 0 && strcmp(g_props[i].name, arg) == 0)
            {
                put_field(&b, "result", type); put_u8(&b, 0);
                put_u8(&b, 1); put_be(&b, 1, 2); put_value(&b, type, g_props[i].value);
                put_u8(&b, 0);
                *result = table_block(&b);
            }
    }
    return TW_OK;
}
int twWApi_FireEvent(int type, const char *entity, const char *event)
{
    platform_log("event %s.%s", entity, event);
    return TW_OK;
}

/* tunnels */
int twWTunnelManager_Create() { return TW_OK; }
int twTunnelManager_SetProxyInfo() { return TW_OK; }
void twWTunnelManager_Delete() { }
int twTunnelManager_StopTunnel() { return TW_OK; }
int twTunnelManager_StopAllTunnels() { return TW_OK; }
int twTunnelManager_UpdateTunnelServerInfo() { return TW_OK; }

/* file transfer */
unsigned char twFileManager_IsEnabled() { return 1; }
int twWFileManager_RegisterCallback() { return TW_OK; }
void twWFileManager_Configure() { }
int twWFileManager_Create() { return TW_OK; }
void twWFileManager_Delete() { }
int twFileManager_AddVirtualDir(const char *thing, const char *dir, const char *path)
{
    platform_log("virtual dir %s/%s -> %s", thing, dir, path);
    return TW_OK;
}
int twFileManager_RemoveVirtualDir() { return TW_OK; }
static int transfer(const char *what, const char *srcRepo, const char *srcPath, const char *srcFile,
                    const char *dstRepo, const char *dstPath, const char *dstFile, char **tid)
{
    char id[32];
    snprintf(id, sizeof id, "tid-%d", ++g_transfer);
    *tid = dup_str(id);
    platform_log("%s %s %s/%s/%s -> %s/%s/%s", what, id, srcRepo, srcPath, srcFile, dstRepo, dstPath, dstFile);
    return TW_OK;
}
int twWFileManager_SendFile(const char *a, const char *b, const char *c, const char *d, const char *e, const char *f,
                            unsigned int timeout, unsigned char async, char **tid)
{
    return transfer("file sent", a, b, c, d, e, f, tid);
}
int twWFileManager_GetFile(const char *a, const char *b, const char *c, const char *d, const char *e, const char *f,
                           unsigned int timeout, unsigned char async, char **tid)
{
    return transfer("file fetched", a, b, c, d, e, f, tid);
}
int twFileManager_CheckStalledTransfers() { return TW_OK; }
