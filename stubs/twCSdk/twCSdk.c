/*
 * Stand-in for the Quararex IoT platform's native C SDK (twCSdk.dll) and for the platform
 * server behind it, which is not available here. It exports the entry points the .NET SDK
 * (com.quararex TwApiWrapper) calls. The "platform" is in this process: connecting succeeds
 * and raises the onConnect callback, binding raises the bind callbacks, and every property
 * write, service call, event and file transfer the agent makes is accepted and written as a
 * line to the platform log (file named by TWX_PLATFORM_LOG, else stderr). Services return no
 * result table. On Linux it also stands in for the two kernel32 calls the SDK makes
 * (SetDllDirectory, RtlMoveMemory/CopyMemory); com.quararex.dll.config maps them here.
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
int twWApi_InvokeService(int type, const char *entity, const char *service, void *params, void **result)
{
    *result = NULL;
    platform_log("service %s.%s", entity, service);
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
