/*
 * Stand-in for the native scan engine library (libsavapi) that Dalrotia.SavapiNET wraps.
 * It keeps the engine's state in memory: the signatures read from the *.vdf files of the definitions folder
 * ("version", "date" and "<name> <bytes in hex>" lines, see signatures.vdf), each instance with its own options,
 * callbacks and the signatures of the engine it was created on, the global options, and the on-access state. A scan
 * reads the file and reports it through the file status callback: infected with the name of the first signature whose
 * bytes it holds, else clean. While on-access scanning is started, the file-system driver's stand-in (driver.c) hands
 * over each file written in the folders it watches: it is scanned on an on-access instance and reported through that
 * instance's on-access file result callback, whose answer (allow or deny) is logged.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>
#include "driver.h"

/* The numbers of the wrapper's Status, CallbackTypes, Options, LoggingLevel, EngineModuleType, ScanStatus and
 * OnAccessScanAction. */
enum { OK = 0, INVALID_PARAMETER = 1, ALREADY_INITIALIZED = 2, NOT_INITIALIZED = 3, BUFFER_TOO_SMALL = 4,
       VDF_NOT_FOUND = 8, ABORTED = 31, FILE_OPEN = 33, FILE_READ = 34, FILE_WRITE = 35, DIR_NOT_EXISTS = 39,
       OA_NOT_INITIALIZED = 2000, OA_NO_INSTANCES_CREATED = 2002, OA_INSTANCES_CREATED = 2003,
       OA_NO_SCAN_IN_PROGRESS = 2004, OA_SCAN_IN_PROGRESS = 2005, OA_DRIVERS = 2009 };
enum { CB_FILE_STATUS, CB_ERROR, CB_PRE_SCAN, CB_ARCHIVE_OPEN, CB_PROGRESS, CB_CONTENT, CB_SCAN_DETAILS,
       CB_OA_FILE_RESULT, CB_APC_SCAN, CB_COUNT };
enum { G_OA_EXTENSIONS_LIST, G_OA_EXCEPTED_FILES };
enum { OPT_SAVAPI, OPT_AVE_VERSION, OPT_VDF_VERSION, OPT_VDF_DATE, OPT_VDFSIGCOUNT, OPT_PID, OPT_MALWARE_NAMES_FILE,
       OPT_COUNT = 128, GLOBAL_OPT_COUNT = 32 };
enum { LOG_DEBUG, LOG_INFORMATION, LOG_CONFIGURATION, LOG_WARNING, LOG_ERROR };
enum { MODULE_ENGINE, MODULE_VDF };
enum { CLEAN, INFECTED };
enum { OA_ALLOW, OA_DENY };
enum { SIGNAL_STOP, CHUNK = 65536, MAX_OA_INSTANCES = 64 };
#define VERSION_STRING "1.2.3.4"

typedef struct { const char *name; unsigned type; } FileDetails;
typedef struct { const char *name; const char *type; unsigned removable; const char *message; } MalwareInfo;
typedef struct { FileDetails file; int scan_answer; MalwareInfo malware; } FileStatusData;
typedef struct { int category; int level; int code; } ErrorData;
typedef struct { int type; void *data; } CallbackData;
typedef int (*Callback)(CallbackData *data);
typedef struct {
    FileDetails file; int stage; const char *hash; int risk_rating_level; void *fops_handle; void *fops_context;
    unsigned flags; void *instance; int (*set_report_info)(void *instance, void *report_data);
} ApcScanData;
typedef struct {
    unsigned program_type, api_major_version, api_minor_version;
    const char *engine_dir, *vdf_dir, *key_file;
} GlobalInitProperties;
typedef struct { unsigned major, minor, build_major, build_minor; } SavapiVersion;
typedef struct { unsigned scm_pending_time, threads_number; } OnAccessInitData;
typedef void (*LogCallback)(int level, const char *message, void *user_data);
typedef int (*ModuleCallback)(const char *name, int type, void *user_data);
typedef int (*InstanceCallback)(void *instance);

typedef struct { char *name; unsigned char *bytes; size_t length; } Signature;
typedef struct { int refs, count; size_t longest; Signature *signatures; char version[64], date[16]; } SignatureSet;
typedef struct {
    SignatureSet *set;
    Callback callbacks[CB_COUNT];
    char *options[OPT_COUNT];
    volatile int stop;
} Instance;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int initialized, apc_initialized, oa_initialized, oa_scanning, oa_count;
static unsigned oa_threads;
static Instance *oa_instances[MAX_OA_INSTANCES];
static InstanceCallback oa_uninit;
static SignatureSet *current;
static char *global_options[GLOBAL_OPT_COUNT];
static char malware_names_file[4096];
/* The folder of the key file (the SDK folder), where the driver stand-in's setting file is. */
static char engine_folder[4096];
static LogCallback log_callback;
static int log_level;
static void *log_user_data;

static void log_message(int level, const char *format, ...)
{
    char message[4096];
    va_list args;
    if (!log_callback || level < log_level)
        return;
    va_start(args, format);
    vsnprintf(message, sizeof message, format, args);
    va_end(args);
    log_callback(level, message, log_user_data);
}

static void release_set(SignatureSet *set)
{
    int i, last;
    if (!set)
        return;
    pthread_mutex_lock(&lock);
    last = --set->refs == 0;
    pthread_mutex_unlock(&lock);
    if (!last)
        return;
    for (i = 0; i < set->count; i++) {
        free(set->signatures[i].name);
        free(set->signatures[i].bytes);
    }
    free(set->signatures);
    free(set);
}

static void add_signature(SignatureSet *set, const char *name, const char *hex)
{
    Signature *s;
    size_t i, length = strlen(hex) / 2;
    if (length == 0)
        return;
    set->signatures = realloc(set->signatures, (set->count + 1) * sizeof *set->signatures);
    s = &set->signatures[set->count++];
    s->name = strdup(name);
    s->length = length;
    s->bytes = malloc(length);
    for (i = 0; i < length; i++)
        sscanf(hex + 2 * i, "%2hhx", &s->bytes[i]);
    if (length > set->longest)
        set->longest = length;
}

/* Reads every *.vdf file of the folder; NULL when the folder holds none. */
static SignatureSet *load_signatures(const char *dir)
{
    char path[4096], line[8192], key[256], value[8000];
    struct dirent *entry;
    int files = 0;
    SignatureSet *set;
    DIR *d = dir ? opendir(dir) : NULL;
    if (!d)
        return NULL;
    set = calloc(1, sizeof *set);
    set->refs = 1;
    while ((entry = readdir(d))) {
        size_t n = strlen(entry->d_name);
        FILE *f;
        if (n < 4 || strcmp(entry->d_name + n - 4, ".vdf"))
            continue;
        snprintf(path, sizeof path, "%s/%s", dir, entry->d_name);
        if (!(f = fopen(path, "r")))
            continue;
        files++;
        while (fgets(line, sizeof line, f)) {
            if (line[0] == '#' || sscanf(line, "%255s %7999s", key, value) != 2)
                continue;
            if (!strcmp(key, "version"))
                snprintf(set->version, sizeof set->version, "%s", value);
            else if (!strcmp(key, "date"))
                snprintf(set->date, sizeof set->date, "%s", value);
            else
                add_signature(set, key, value);
        }
        fclose(f);
    }
    closedir(d);
    if (files == 0) {
        release_set(set);
        return NULL;
    }
    return set;
}

static int call(Instance *inst, int type, void *data)
{
    CallbackData callback_data = { type, data };
    Callback callback = inst->callbacks[type];
    return callback ? callback(&callback_data) : 0;
}

static int report_error(Instance *inst, int code)
{
    ErrorData error = { 0 /* Generic */, 0 /* Error */, code };
    call(inst, CB_ERROR, &error);
    return code;
}

int SAVAPI_get_version(SavapiVersion *version)
{
    SavapiVersion v = { 1, 2, 3, 4 };
    *version = v;
    return OK;
}

int SAVAPI_set_log_callback(LogCallback callback, int level, int user_data)
{
    log_callback = callback;
    log_level = level;
    log_user_data = (void *)(long)user_data;
    return OK;
}

int SAVAPI_initialize(GlobalInitProperties *props)
{
    const char *slash;
    SignatureSet *set;
    if (initialized)
        return ALREADY_INITIALIZED;
    if (!(set = load_signatures(props->vdf_dir)))
        return VDF_NOT_FOUND;
    current = set;
    initialized = 1;
    slash = props->key_file ? strrchr(props->key_file, '/') : NULL;
    snprintf(engine_folder, sizeof engine_folder, "%.*s", slash ? (int)(slash - props->key_file) : 1, slash ? props->key_file : ".");
    log_message(LOG_INFORMATION, "engine started with %d signatures from %s", set->count, props->vdf_dir);
    return OK;
}

int SAVAPI_reload_engine_ex(GlobalInitProperties *props)
{
    SignatureSet *set, *old;
    if (!initialized)
        return NOT_INITIALIZED;
    if (!(set = load_signatures(props->vdf_dir)))
        return VDF_NOT_FOUND;
    pthread_mutex_lock(&lock);
    old = current;
    current = set;
    pthread_mutex_unlock(&lock);
    release_set(old);
    log_message(LOG_INFORMATION, "engine reloaded with %d signatures from %s", set->count, props->vdf_dir);
    return OK;
}

/* Calls back once per module file of the folder: *.vdf files are definitions, libraries are the engine. */
static int list_modules(const char *dir, int type, ModuleCallback callback, void *user_data)
{
    char path[4096];
    struct stat st;
    struct dirent *entry;
    DIR *d = dir ? opendir(dir) : NULL;
    if (!d)
        return DIR_NOT_EXISTS;
    while ((entry = readdir(d))) {
        const char *ext = strrchr(entry->d_name, '.');
        int is_vdf = ext && !strcmp(ext, ".vdf"), is_library = ext && (!strcmp(ext, ".dll") || !strcmp(ext, ".so"));
        snprintf(path, sizeof path, "%s/%s", dir, entry->d_name);
        if (stat(path, &st) || !S_ISREG(st.st_mode) || !(type == MODULE_VDF ? is_vdf : is_library))
            continue;
        if (callback(entry->d_name, type, user_data) != 0)
            break;
    }
    closedir(d);
    return OK;
}

int SAVAPI_engine_modules_get(GlobalInitProperties *props, ModuleCallback callback, void *user_data)
{
    int result = list_modules(props->engine_dir, MODULE_ENGINE, callback, user_data);
    return result != OK ? result : list_modules(props->vdf_dir, MODULE_VDF, callback, user_data);
}

int SAVAPI_create_instance(void *init, Instance **out)
{
    Instance *inst;
    pthread_mutex_lock(&lock);
    if (!initialized) {
        pthread_mutex_unlock(&lock);
        return NOT_INITIALIZED;
    }
    inst = calloc(1, sizeof *inst);
    inst->set = current;
    current->refs++;
    pthread_mutex_unlock(&lock);
    *out = inst;
    return OK;
}

int SAVAPI_release_instance(Instance **inst)
{
    int i;
    if (!inst || !*inst)
        return INVALID_PARAMETER;
    for (i = 0; i < OPT_COUNT; i++)
        free((*inst)->options[i]);
    release_set((*inst)->set);
    free(*inst);
    *inst = NULL;
    return OK;
}

int SAVAPI_uninitialize(void)
{
    int i;
    if (!initialized)
        return NOT_INITIALIZED;
    if (oa_scanning)
        driver_stop();
    for (i = 0; i < oa_count; i++) {
        if (oa_uninit)
            oa_uninit(oa_instances[i]);
        SAVAPI_release_instance(&oa_instances[i]);
    }
    oa_count = oa_scanning = oa_initialized = apc_initialized = initialized = 0;
    release_set(current);
    current = NULL;
    return OK;
}

int SAVAPI_register_callback(Instance *inst, int type, Callback callback)
{
    if (!inst || type < 0 || type >= CB_COUNT)
        return INVALID_PARAMETER;
    inst->callbacks[type] = callback;
    return OK;
}

int SAVAPI_unregister_callback(Instance *inst, int type, Callback callback)
{
    if (!inst || type < 0 || type >= CB_COUNT || inst->callbacks[type] != callback)
        return INVALID_PARAMETER;
    inst->callbacks[type] = NULL;
    return OK;
}

int SAVAPI_get(Instance *inst, int option, char *buffer, unsigned *size)
{
    char number[32];
    const char *value;
    size_t needed;
    if (!inst || option < 0 || option >= OPT_COUNT || !size)
        return INVALID_PARAMETER;
    switch (option) {
    case OPT_SAVAPI: case OPT_AVE_VERSION: value = VERSION_STRING; break;
    case OPT_VDF_VERSION: value = inst->set->version; break;
    case OPT_VDF_DATE: value = inst->set->date; break;
    case OPT_VDFSIGCOUNT: snprintf(number, sizeof number, "%d", inst->set->count); value = number; break;
    case OPT_PID: snprintf(number, sizeof number, "%d", (int)getpid()); value = number; break;
    case OPT_MALWARE_NAMES_FILE: value = malware_names_file; break;
    default: value = inst->options[option] ? inst->options[option] : "";
    }
    needed = strlen(value) + 1;
    if (*size < needed) {
        *size = (unsigned)needed;
        return BUFFER_TOO_SMALL;
    }
    memcpy(buffer, value, needed);
    return OK;
}

int SAVAPI_set(Instance *inst, int option, const char *value)
{
    if (!inst || option < 0 || option >= OPT_COUNT || !value)
        return INVALID_PARAMETER;
    free(inst->options[option]);
    inst->options[option] = strdup(value);
    return OK;
}

int SAVAPI_global_set(int option, const char *value)
{
    if (option < 0 || option >= GLOBAL_OPT_COUNT || !value)
        return INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    free(global_options[option]);
    global_options[option] = strdup(value);
    pthread_mutex_unlock(&lock);
    return OK;
}

int SAVAPI_send_signal(Instance *inst, unsigned signal, void *data)
{
    if (!inst || signal != SIGNAL_STOP)
        return INVALID_PARAMETER;
    inst->stop = 1;
    return OK;
}

static const Signature *find_signature(const SignatureSet *set, const unsigned char *data, size_t length)
{
    int i;
    for (i = 0; i < set->count; i++)
        if (memmem(data, length, set->signatures[i].bytes, set->signatures[i].length))
            return &set->signatures[i];
    return NULL;
}

/* No cloud events are known here, so none can be reported on. */
static int apc_set_report_info(void *instance, void *report_data)
{
    return -1;
}

/* Reports the file's status through the callback of the type given; *answer is what the callback returned. */
static int scan(Instance *inst, const char *path, int report, int *answer)
{
    FileDetails file = { path, 0 };
    const Signature *hit = NULL;
    size_t keep, have = 0, n;
    unsigned char *buffer;
    int failed;
    FILE *f;
    if (!inst || !path)
        return INVALID_PARAMETER;
    inst->stop = 0;
    if (call(inst, CB_PRE_SCAN, &file) == 1)
        return OK;
    if (!(f = fopen(path, "rb")))
        return report_error(inst, FILE_OPEN);
    if (apc_initialized) {
        ApcScanData apc = { file, 0 /* Start */, NULL, 0, f, inst, 0, inst, apc_set_report_info };
        call(inst, CB_APC_SCAN, &apc);
        rewind(f);
    }
    keep = inst->set->longest ? inst->set->longest - 1 : 0;
    buffer = malloc(CHUNK + keep);
    while (!hit && !inst->stop && (n = fread(buffer + have, 1, CHUNK, f)) > 0) {
        have += n;
        hit = find_signature(inst->set, buffer, have);
        if (have > keep) {
            memmove(buffer, buffer + have - keep, keep);
            have = keep;
        }
    }
    failed = ferror(f);
    free(buffer);
    fclose(f);
    if (inst->stop)
        return ABORTED;
    if (failed)
        return report_error(inst, FILE_READ);
    {
        FileStatusData status = { file, hit ? INFECTED : CLEAN, { hit ? hit->name : NULL, NULL, hit != NULL, NULL } };
        if (hit)
            log_message(LOG_WARNING, "%s found in %s", hit->name, path);
        *answer = call(inst, report, &status);
    }
    return OK;
}

int SAVAPI_scan(Instance *inst, const char *path)
{
    int answer;
    return scan(inst, path, CB_FILE_STATUS, &answer);
}

/* Whether the list (entries joined by ';') has an entry that matches the subject. */
static int list_has(const char *list, const char *subject, int (*match)(const char *entry, size_t length, const char *subject))
{
    while (list && *list) {
        const char *end = strchr(list, ';');
        size_t length = end ? (size_t)(end - list) : strlen(list);
        if (length && match(list, length, subject))
            return 1;
        list = end ? end + 1 : NULL;
    }
    return 0;
}

static int extension_matches(const char *entry, size_t length, const char *extension)
{
    return (length == 1 && *entry == '*') || (strlen(extension) == length && !strncasecmp(entry, extension, length));
}

/* An entry names a file, or a folder and so what it holds; a "\*" at its end stands for what the folder holds. Windows
 * paths: '\' is a separator and case does not count. */
static int path_matches(const char *entry, size_t length, const char *path)
{
    size_t i;
    if (length >= 2 && entry[length - 1] == '*' && (entry[length - 2] == '\\' || entry[length - 2] == '/'))
        length -= 2;
    for (i = 0; i < length; i++)
        if (tolower((unsigned char)(entry[i] == '\\' ? '/' : entry[i])) != tolower((unsigned char)path[i]))
            return 0;
    return path[length] == '\0' || path[length] == '/';
}

/* The on-access part skips a file whose extension is not in the global extension list (all with "*", or when none was
 * given) or whose path is excepted. The excepted processes are kept but not read: the driver stand-in is not told which
 * process wrote a file. */
static int on_access_skips(const char *path)
{
    const char *name = strrchr(path, '/'), *dot = strrchr(name ? name : path, '.');
    int skip;
    pthread_mutex_lock(&lock);
    skip = (global_options[G_OA_EXTENSIONS_LIST] && !list_has(global_options[G_OA_EXTENSIONS_LIST], dot ? dot + 1 : "", extension_matches))
        || list_has(global_options[G_OA_EXCEPTED_FILES], path, path_matches);
    pthread_mutex_unlock(&lock);
    return skip;
}

void on_access_scan(const char *path)
{
    static unsigned next;
    int answer = OA_ALLOW;
    if (on_access_skips(path))
        log_message(LOG_DEBUG, "on-access skipped: %s", path);
    else if (oa_count && scan(oa_instances[next++ % oa_count], path, CB_OA_FILE_RESULT, &answer) == OK)
        log_message(answer == OA_DENY ? LOG_WARNING : LOG_DEBUG, "on-access %s: %s", answer == OA_DENY ? "deny" : "allow", path);
}

int SAVAPI_extract_malware_names(const char *dir)
{
    char path[4096];
    int i;
    FILE *f;
    if (!initialized)
        return NOT_INITIALIZED;
    snprintf(path, sizeof path, "%s/malwarenames.txt", dir);
    if (!(f = fopen(path, "w")))
        return FILE_WRITE;
    for (i = 0; i < current->count; i++)
        fprintf(f, "%s\n", current->signatures[i].name);
    fclose(f);
    snprintf(malware_names_file, sizeof malware_names_file, "%s", path);
    return OK;
}

int SAVAPI_APC_initialize(void *data)
{
    if (!initialized)
        return NOT_INITIALIZED;
    apc_initialized = 1;
    return OK;
}

int SAVAPI_OA_initialize(OnAccessInitData *data)
{
    if (!initialized)
        return NOT_INITIALIZED;
    oa_threads = data->threads_number < MAX_OA_INSTANCES ? data->threads_number : MAX_OA_INSTANCES;
    oa_initialized = 1;
    return OK;
}

int SAVAPI_OA_create_instances(InstanceCallback init, InstanceCallback uninit)
{
    if (!oa_initialized)
        return OA_NOT_INITIALIZED;
    if (oa_count)
        return OA_INSTANCES_CREATED;
    oa_uninit = uninit;
    while (oa_count < (int)oa_threads) {
        int result = SAVAPI_create_instance(NULL, &oa_instances[oa_count]);
        if (result != OK)
            return result;
        init(oa_instances[oa_count++]);
    }
    return OK;
}

int SAVAPI_OA_start_scan(void)
{
    char settings[4200];
    if (!oa_count)
        return OA_NO_INSTANCES_CREATED;
    if (oa_scanning)
        return OA_SCAN_IN_PROGRESS;
    snprintf(settings, sizeof settings, "%s/onaccess.conf", engine_folder);
    if (driver_start(settings))
        return OA_DRIVERS;
    oa_scanning = 1;
    return OK;
}

int SAVAPI_OA_stop_scan(void)
{
    if (!oa_scanning)
        return OA_NO_SCAN_IN_PROGRESS;
    driver_stop();
    oa_scanning = 0;
    return OK;
}

/* The engine's file operations over stdio; a handle is a FILE*. */
static int fops_open(FILE **handle, const char *name, int mode, void *file_context, void *context)
{
    *handle = fopen(name, mode ? "r+b" : "rb");
    return *handle ? 0 : -1;
}
static int fops_close(FILE **handle, void *context) { int r = fclose(*handle); *handle = NULL; return r; }
static int fops_read(FILE *h, void *buffer, unsigned long count, unsigned long *nread, void *context)
{
    *nread = fread(buffer, 1, count, h);
    return ferror(h) ? -1 : 0;
}
static int fops_write(FILE *h, const void *buffer, unsigned long count, unsigned long *nwritten, void *context)
{
    *nwritten = fwrite(buffer, 1, count, h);
    return *nwritten == count ? 0 : -1;
}
static int fops_tell(FILE *h, long *position, void *context) { *position = ftell(h); return *position < 0 ? -1 : 0; }
static int fops_seek(FILE *h, long offset, int whence, void *context) { return fseek(h, offset, whence); }
static int fops_get_attr(const char *name, int *attr, void *file_context, void *context)
{
    struct stat st;
    if (stat(name, &st))
        return -1;
    *attr = (int)st.st_mode;
    return 0;
}
static int fops_set_attr(const char *name, int attr, void *file_context, void *context) { return chmod(name, attr); }
static int fops_size(FILE *h, long *size, void *context)
{
    struct stat st;
    if (fstat(fileno(h), &st))
        return -1;
    *size = st.st_size;
    return 0;
}
static int fops_unlink(const char *name, void *file_context, void *context) { return unlink(name); }
static int fops_rename(const char *from, const char *to, void *file_context, void *context) { return rename(from, to); }
static int fops_access(const char *name, int mode, void *file_context, void *context) { return access(name, mode); }
static void *fops_malloc(unsigned long size, void *context) { return malloc(size); }
static void fops_free(void *p, void *context) { free(p); }
/* Fills the caller's buffer of count bytes, as fgets does, and returns it, or NULL at the end or on an error. */
static char *fops_gets(FILE *h, char *s, int count, void *context) { return fgets(s, count, h); }
static int fops_puts(FILE *h, const char *s, void *context) { return fputs(s, h) < 0 ? -1 : 0; }
static int fops_getc(FILE *h, void *context) { return fgetc(h); }
static int fops_putc(FILE *h, int c, void *context) { return fputc(c, h) == EOF ? -1 : 0; }
static int fops_ungetc(FILE *h, int c, void *context) { return ungetc(c, h) == EOF ? -1 : 0; }
static int fops_flush(FILE *h, void *context) { return fflush(h); }
static int fops_last_error(void *context) { return errno; }

static void *const fops_table[] = {
    fops_open, fops_close, fops_read, fops_write, fops_tell, fops_seek, fops_get_attr, fops_set_attr, fops_size,
    fops_unlink, fops_rename, fops_access, fops_malloc, fops_free, fops_gets, fops_puts, fops_getc, fops_putc,
    fops_ungetc, fops_flush, fops_last_error
};

int SAVAPI_get_fops(Instance *inst, const void **fops, void **context)
{
    if (!inst)
        return INVALID_PARAMETER;
    *fops = fops_table;
    *context = inst;
    return OK;
}
