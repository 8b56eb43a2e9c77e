/*
 * Stand-in for advapi32.dll, the Windows security API, for the agent and the hub connector under
 * Mono on Linux. Only what they call:
 * - RevertToSelf: a Linux thread carries no impersonation token, so the thread already runs under
 *   the process's own identity and reverting succeeds.
 * - CredReadW, CredWriteW, CredDeleteW, CredFree: the credential manager, kept in a table of the
 *   process (generic credentials by target and type); nothing outlives the process.
 */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

int RevertToSelf(void)
{
    return 1;
}

typedef uint16_t WCHAR;

/* CREDENTIALW as the callers lay it out. */
typedef struct
{
    uint32_t Flags;
    uint32_t Type;
    WCHAR *TargetName;
    WCHAR *Comment;
    uint32_t LastWritten[2];
    uint32_t CredentialBlobSize;
    uint8_t *CredentialBlob;
    uint32_t Persist;
    uint32_t AttributeCount;
    void *Attributes;
    WCHAR *TargetAlias;
    WCHAR *UserName;
} CREDENTIALW;

typedef struct Entry
{
    struct Entry *next;
    uint32_t type;
    WCHAR *target;
    WCHAR *user;
    uint8_t *blob;
    uint32_t blobSize;
} Entry;

#define ERROR_NOT_FOUND 1168

static Entry *s_entries;

static size_t wlen(const WCHAR *s)
{
    size_t n = 0;
    while (s && s[n])
        n++;
    return n;
}

static int wequal(const WCHAR *a, const WCHAR *b)
{
    size_t n = wlen(a);
    return n == wlen(b) && memcmp(a, b, n * sizeof(WCHAR)) == 0;
}

static WCHAR *wcopy(const WCHAR *s)
{
    size_t size = (wlen(s) + 1) * sizeof(WCHAR);
    WCHAR *copy = malloc(size);
    if (s)
        memcpy(copy, s, size);
    else
        copy[0] = 0;
    return copy;
}

static Entry **find(const WCHAR *target, uint32_t type)
{
    Entry **at = &s_entries;
    while (*at && !((*at)->type == type && wequal((*at)->target, target)))
        at = &(*at)->next;
    return at;
}

int CredReadW(const WCHAR *target, uint32_t type, uint32_t flags, CREDENTIALW **credential)
{
    Entry *e = *find(target, type);
    size_t targetSize, userSize;
    CREDENTIALW *c;
    (void)flags;
    if (!e)
    {
        errno = ERROR_NOT_FOUND;
        return 0;
    }
    /* One block, freed by CredFree: the structure, then the strings and the blob. */
    targetSize = (wlen(e->target) + 1) * sizeof(WCHAR);
    userSize = (wlen(e->user) + 1) * sizeof(WCHAR);
    c = calloc(1, sizeof(CREDENTIALW) + targetSize + userSize + e->blobSize);
    c->Type = e->type;
    c->TargetName = (WCHAR *)(c + 1);
    memcpy(c->TargetName, e->target, targetSize);
    c->UserName = (WCHAR *)((uint8_t *)c->TargetName + targetSize);
    memcpy(c->UserName, e->user, userSize);
    c->CredentialBlob = (uint8_t *)c->UserName + userSize;
    memcpy(c->CredentialBlob, e->blob, e->blobSize);
    c->CredentialBlobSize = e->blobSize;
    *credential = c;
    return 1;
}

int CredWriteW(const CREDENTIALW *credential, uint32_t flags)
{
    Entry **at = find(credential->TargetName, credential->Type);
    Entry *e = *at;
    (void)flags;
    if (!e)
    {
        e = calloc(1, sizeof(Entry));
        e->type = credential->Type;
        e->target = wcopy(credential->TargetName);
        *at = e;
    }
    free(e->user);
    free(e->blob);
    e->user = wcopy(credential->UserName);
    e->blobSize = credential->CredentialBlobSize;
    e->blob = malloc(e->blobSize ? e->blobSize : 1);
    if (e->blobSize)
        memcpy(e->blob, credential->CredentialBlob, e->blobSize);
    return 1;
}

int CredDeleteW(const WCHAR *target, uint32_t type, uint32_t flags)
{
    Entry **at = find(target, type);
    Entry *e = *at;
    (void)flags;
    if (!e)
    {
        errno = ERROR_NOT_FOUND;
        return 0;
    }
    *at = e->next;
    free(e->target);
    free(e->user);
    free(e->blob);
    free(e);
    return 1;
}

int CredFree(void *buffer)
{
    free(buffer);
    return 1;
}
