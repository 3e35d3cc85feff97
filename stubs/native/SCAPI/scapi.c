/*
 * Stand-in for lib_SCAPI, the native library through which SCAPISharp reaches Windows Security Center.
 * Security Center's records live in $HOME/.security-center, one line per registered product: the antivirus (av) and
 * antispyware (as) products and the protected antimalware service's remediation (ams), each with its state, up-to-date
 * flag, scan/settings/updates substatus, name and paths. Every call reads the file under a lock (and a change writes it
 * back before the lock is let go), so separate processes see one Security Center. A listed product is a handle to its
 * kind, read afresh on each use.
 * Strings as Mono marshals them on Linux: a BSTR is UTF-16 text preceded by its length in bytes (4 bytes) and ended by
 * a 0, the block allocated with malloc and freed with free; a name handed back replaces and frees the caller's BSTR.
 * LPTStr arguments and the log messages are UTF-8 (Mono's LPTStr and PtrToStringAuto on Linux). The log callback
 * (cdecl) given to amswscInit gets a line for each call that changes or fails.
 */
#include <fcntl.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <unistd.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)
#define E_INVALIDARG ((int32_t)0x80070057)
#define E_OUTOFMEMORY ((int32_t)0x8007000E)
#define E_FILE_NOT_FOUND ((int32_t)0x80070002)  /* HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND) */
#define E_NOT_FOUND ((int32_t)0x80070490)       /* HRESULT_FROM_WIN32(ERROR_NOT_FOUND): no such registration */
#define E_ILLEGAL_METHOD_CALL ((int32_t)0x8000000E) /* an amswsc call before amswscInit */

/* The wrapper's SCAPI_PRODUCT_STATE, WSC_SECURITY_PRODUCT_SUBSTATUS and AMSWSC_LOG_LEVEL numbers. */
enum { STATE_ON, STATE_OFF, STATE_SNOOZED, STATE_EXPIRED };
enum { SUBSTATUS_ACTION_NEEDED = 3 };
enum { LOG_DEBUG, LOG_INFO, LOG_ERROR };
enum { AV, AS, AMS, KINDS };

typedef struct { int registered, state, up_to_date, sub[3]; char name[256], exe[1024], bundle[1024]; } Product;
typedef void (*LogCallback)(int level, const char *message, void *user_data);

static const char *kinds[KINDS] = { "av", "as", "ams" };
static const int handles[KINDS] = { AV, AS, AMS };
static Product products[KINDS];
static LogCallback log_callback;
static void *log_user_data;
static int ams_initialised;

static void log_line(int level, const char *format, ...)
{
    char message[2048];
    va_list args;
    if (!log_callback)
        return;
    va_start(args, format);
    vsnprintf(message, sizeof message, format, args);
    va_end(args);
    log_callback(level, message, log_user_data);
}

static void take_field(char **cursor, char *out, size_t size)
{
    char *end = *cursor ? strchr(*cursor + 1, '\t') : NULL;
    if (!*cursor)
        *out = 0;
    else
        snprintf(out, size, "%.*s", (int)(end ? (size_t)(end - *cursor - 1) : strlen(*cursor + 1)), *cursor + 1);
    *cursor = end;
}

/* Opens and locks the state file and reads it into products; returns the open file, which holds the lock. */
static int load(int exclusive)
{
    char path[4096], buf[16384], *line, *save;
    const char *home = getenv("HOME");
    ssize_t n;
    int fd;
    snprintf(path, sizeof path, "%s/.security-center", home ? home : ".");
    if ((fd = open(path, O_RDWR | O_CREAT, 0600)) < 0)
        return -1;
    if (flock(fd, exclusive ? LOCK_EX : LOCK_SH) != 0 || (n = read(fd, buf, sizeof buf - 1)) < 0)
    {
        close(fd);
        return -1;
    }
    buf[n] = 0;
    memset(products, 0, sizeof products);
    for (line = strtok_r(buf, "\n", &save); line; line = strtok_r(NULL, "\n", &save))
    {
        char kind[8], *field = strchr(line, '\t');
        Product p = { 1 };
        int k;
        if (!field || sscanf(line, "%7s %d %d %d %d %d", kind, &p.state, &p.up_to_date, &p.sub[0], &p.sub[1], &p.sub[2]) != 6)
            continue;
        for (k = 0; k < KINDS && strcmp(kind, kinds[k]) != 0; k++)
            ;
        take_field(&field, p.name, sizeof p.name);
        take_field(&field, p.exe, sizeof p.exe);
        take_field(&field, p.bundle, sizeof p.bundle);
        if (k < KINDS)
            products[k] = p;
    }
    return fd;
}

/* Writes products back to the file load opened, and closes it (letting the lock go). */
static int32_t save(int fd)
{
    char buf[16384];
    size_t len = 0;
    int k, ok;
    for (k = 0; k < KINDS; k++)
    {
        Product *p = &products[k];
        if (p->registered)
            len += snprintf(buf + len, sizeof buf - len, "%s %d %d %d %d %d\t%s\t%s\t%s\n", kinds[k], p->state,
                            p->up_to_date, p->sub[0], p->sub[1], p->sub[2], p->name, p->exe, p->bundle);
    }
    ok = lseek(fd, 0, SEEK_SET) == 0 && ftruncate(fd, 0) == 0 && write(fd, buf, len) == (ssize_t)len;
    close(fd);
    return ok ? S_OK : E_FAIL;
}

/* UTF-8 of a BSTR (a null BSTR is the empty string). */
static void from_bstr(const uint16_t *s, char *out, size_t size)
{
    uint32_t bytes = 0, i, n = 0;
    if (s)
        memcpy(&bytes, (const char *)s - 4, 4);
    for (i = 0; i < bytes / 2 && n + 4 < size; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < bytes / 2 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80)
            out[n++] = c;
        else
        {
            int more = c < 0x800 ? 1 : c < 0x10000 ? 2 : 3, shift = 6 * more;
            out[n++] = (0xFF00 >> (more + 1) | c >> shift) & 0xFF;
            while ((shift -= 6) >= 0)
                out[n++] = 0x80 | ((c >> shift) & 0x3F);
        }
    }
    out[n] = 0;
}

/* A BSTR holding the UTF-8 text s (UTF-16 never needs more units than UTF-8 has bytes). */
static uint16_t *to_bstr(const char *s)
{
    char *block = malloc(4 + 2 * strlen(s) + 2);
    uint16_t *w = (uint16_t *)(block + 4);
    uint32_t n = 0, bytes;
    if (!block)
        return NULL;
    while (*s)
    {
        uint32_t c = (unsigned char)*s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        while (more-- && *s)
            c = c << 6 | (*s++ & 0x3F);
        if (c >= 0x10000)
        {
            w[n++] = 0xD800 | (c - 0x10000) >> 10;
            w[n++] = 0xDC00 | (c & 0x3FF);
        }
        else
            w[n++] = c;
    }
    w[n] = 0;
    bytes = 2 * n;
    memcpy(block, &bytes, 4);
    return w;
}

static int32_t register_kind(int kind, const char *name, const char *exe, const char *bundle)
{
    int fd;
    if (!*name || !*exe)
        return E_INVALIDARG;
    if ((fd = load(1)) < 0)
        return E_FAIL;
    if (!products[kind].registered)
        products[kind] = (Product){ .registered = 1, .state = STATE_OFF };
    snprintf(products[kind].name, sizeof products[kind].name, "%s", name);
    snprintf(products[kind].exe, sizeof products[kind].exe, "%s", exe);
    snprintf(products[kind].bundle, sizeof products[kind].bundle, "%s", bundle);
    log_line(LOG_INFO, "%s registered: %s (%s)", kinds[kind], name, exe);
    return save(fd);
}

static int32_t register_bstrs(int kind, const uint16_t *exe, const uint16_t *name)
{
    char exe_utf8[1024], name_utf8[256];
    from_bstr(exe, exe_utf8, sizeof exe_utf8);
    from_bstr(name, name_utf8, sizeof name_utf8);
    return register_kind(kind, name_utf8, exe_utf8, "");
}

static int32_t unregister_kind(int kind)
{
    int fd = load(1);
    if (fd < 0)
        return E_FAIL;
    memset(&products[kind], 0, sizeof products[kind]);
    log_line(LOG_INFO, "%s unregistered", kinds[kind]);
    return save(fd);
}

/* Sets a registered product's three substatus values when sub is given, else its state. */
static int32_t update_kind(int kind, int32_t state, int32_t up_to_date, const int *sub)
{
    int fd, i;
    if (!sub && (state < STATE_ON || state > STATE_EXPIRED))
        return E_INVALIDARG;
    for (i = 0; sub && i < 3; i++)
        if (sub[i] < 0 || sub[i] > SUBSTATUS_ACTION_NEEDED)
            return E_INVALIDARG;
    if ((fd = load(1)) < 0)
        return E_FAIL;
    if (!products[kind].registered)
    {
        close(fd);
        log_line(LOG_ERROR, "%s is not registered", kinds[kind]);
        return E_NOT_FOUND;
    }
    if (sub)
        memcpy(products[kind].sub, sub, sizeof products[kind].sub);
    else
    {
        products[kind].state = state;
        products[kind].up_to_date = up_to_date != 0;
    }
    log_line(LOG_INFO, "%s status %d, up to date %d, substatus %d %d %d", kinds[kind], products[kind].state,
             products[kind].up_to_date, products[kind].sub[0], products[kind].sub[1], products[kind].sub[2]);
    return save(fd);
}

/* The registered antivirus product. */
int32_t getTestProduct(const int **product)
{
    int fd = load(0);
    if (fd < 0)
        return E_FAIL;
    close(fd);
    if (!products[AV].registered)
        return E_NOT_FOUND;
    *product = &handles[AV];
    return S_OK;
}

/* Fills the array with up to size products registered as antivirus or antispyware. */
int32_t getSecurityProviders(const int **array, int32_t size, int32_t *count)
{
    int fd = load(0), k;
    if (fd < 0)
        return E_FAIL;
    close(fd);
    *count = 0;
    for (k = AV; k <= AS; k++)
        if (products[k].registered && *count < size)
            array[(*count)++] = &handles[k];
    return S_OK;
}

int32_t getIProductName(const int *product, uint16_t **name)
{
    uint16_t *bstr;
    int fd = load(0);
    if (fd < 0)
        return E_FAIL;
    close(fd);
    if (!products[*product].registered)
        return E_NOT_FOUND;
    if (!(bstr = to_bstr(products[*product].name)))
        return E_OUTOFMEMORY;
    if (*name)
        free((char *)*name - 4);
    *name = bstr;
    return S_OK;
}

/* The state as a number; a product unregistered since it was listed is off. */
int32_t getIProductState(const int *product)
{
    int fd = load(0);
    if (fd < 0)
        return STATE_OFF;
    close(fd);
    return products[*product].registered ? products[*product].state : STATE_OFF;
}

int32_t registerAvProduct(const uint16_t *remediation_exe, const uint16_t *name) { return register_bstrs(AV, remediation_exe, name); }
int32_t registerAsProduct(const uint16_t *remediation_exe, const uint16_t *name) { return register_bstrs(AS, remediation_exe, name); }
int32_t unRegisterAvProduct(void) { return unregister_kind(AV); }
int32_t unRegisterAsProduct(void) { return unregister_kind(AS); }
int32_t updateAvStatus(int32_t state, int32_t up_to_date) { return update_kind(AV, state, up_to_date, NULL); }
int32_t updateAsStatus(int32_t state, int32_t up_to_date) { return update_kind(AS, state, up_to_date, NULL); }

int32_t updateAvSubStatus(int32_t scan, int32_t settings, int32_t updates)
{
    int sub[3] = { scan, settings, updates };
    return update_kind(AV, 0, 0, sub);
}

int32_t amswscInit(const char *dll_file_path, LogCallback callback, void *user_data, const char *licence_key_path, uint32_t product_id)
{
    log_callback = callback;
    log_user_data = user_data;
    ams_initialised = 1;
    log_line(LOG_INFO, "initialised: %s, licence %s, product %u", dll_file_path ? dll_file_path : "",
             licence_key_path ? licence_key_path : "", product_id);
    return S_OK;
}

#define REQUIRE_INIT(name) \
    if (!ams_initialised) \
        return E_ILLEGAL_METHOD_CALL; \
    log_line(LOG_DEBUG, "%s", name)

int32_t amswscRegisterRemediation(const char *remediation_exe, const char *display_name, const char *bundle_folder)
{
    REQUIRE_INIT("amswscRegisterRemediation");
    return register_kind(AMS, display_name ? display_name : "", remediation_exe ? remediation_exe : "", bundle_folder ? bundle_folder : "");
}

int32_t amswscUnregisterRemediation(void) { REQUIRE_INIT("amswscUnregisterRemediation"); return unregister_kind(AMS); }
int32_t amswscShutdownProtectedService(void) { REQUIRE_INIT("amswscShutdownProtectedService"); return S_OK; }
int32_t amswscPrepareUninstall(void) { REQUIRE_INIT("amswscPrepareUninstall"); return S_OK; }

int32_t amswscUpdateStatus(int32_t state, int32_t up_to_date)
{
    REQUIRE_INIT("amswscUpdateStatus");
    return update_kind(AMS, state, up_to_date, NULL);
}

int32_t amswscUpdateSubStatus(int32_t scan, int32_t settings, int32_t updates)
{
    int sub[3] = { scan, settings, updates };
    REQUIRE_INIT("amswscUpdateSubStatus");
    return update_kind(AMS, 0, 0, sub);
}

/* No service runs protected here: the request is logged. */
int32_t scapiSetProtectService(const char *service_name, int32_t protect)
{
    if (!service_name || !*service_name)
        return E_INVALIDARG;
    log_line(LOG_INFO, "service %s %s", service_name, protect ? "protected" : "unprotected");
    return S_OK;
}

/* No catalog store exists here: the catalog must be there to read, and is logged. */
int32_t scapiAddSecurityCatalog(const char *cat_file)
{
    if (!cat_file || access(cat_file, R_OK) != 0)
    {
        log_line(LOG_ERROR, "catalog %s not found", cat_file ? cat_file : "");
        return E_FILE_NOT_FOUND;
    }
    log_line(LOG_INFO, "catalog %s added", cat_file);
    return S_OK;
}
