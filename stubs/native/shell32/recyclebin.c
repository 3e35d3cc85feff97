/*
 * Stand-in for the Windows shell's recycle bin calls (shell32 SHQueryRecycleBin and SHEmptyRecycleBin).
 * The bin is the desktop trash of the user: $XDG_DATA_HOME/Trash, else $HOME/.local/share/Trash; its files/ folder
 * holds the trashed items and info/ their .trashinfo records. The root path argument is ignored, as one bin serves
 * every drive here.
 */
#define _XOPEN_SOURCE 700
#include <dirent.h>
#include <ftw.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define S_OK 0
#define E_FAIL ((int32_t)0x80004005)
#define E_INVALIDARG ((int32_t)0x80070057)

static int64_t total_size;

static void trash_dir(char *out, size_t len, const char *sub)
{
    const char *data = getenv("XDG_DATA_HOME");
    if (data && *data)
        snprintf(out, len, "%s/Trash/%s", data, sub);
    else
        snprintf(out, len, "%s/.local/share/Trash/%s", getenv("HOME") ? getenv("HOME") : ".", sub);
}

static int add_size(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    (void)path; (void)ftw;
    if (type == FTW_F)
        total_size += st->st_size;
    return 0;
}

static int remove_entry(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    (void)st; (void)type;
    return ftw->level == 0 ? 0 : remove(path);
}

/*
 * The caller's struct is { DWORD cbSize; __int64 i64Size; __int64 i64NumItems; } packed at 4 (20 bytes) or 8
 * (24 bytes); cbSize says which. Items are the entries directly in files/, the size is every byte below it.
 */
int32_t SHQueryRecycleBin(const void *root_path, void *info)
{
    char files[PATH_MAX];
    int32_t size_of;
    int64_t items = 0;
    size_t offset;
    (void)root_path;

    memcpy(&size_of, info, sizeof size_of);
    if (size_of == 20)
        offset = 4;
    else if (size_of == 24)
        offset = 8;
    else
        return E_INVALIDARG;

    trash_dir(files, sizeof files, "files");
    total_size = 0;
    if (access(files, F_OK) == 0)
    {
        DIR *dir;
        struct dirent *entry;
        if (nftw(files, add_size, 16, FTW_PHYS) != 0 || !(dir = opendir(files)))
            return E_FAIL;
        while ((entry = readdir(dir)))
            if (strcmp(entry->d_name, ".") != 0 && strcmp(entry->d_name, "..") != 0)
                items++;
        closedir(dir);
    }
    memcpy((char *)info + offset, &total_size, sizeof total_size);
    memcpy((char *)info + offset + 8, &items, sizeof items);
    return S_OK;
}

/* Deletes everything in files/ and info/; the flags (no confirmation, progress or sound) need nothing here. */
int32_t SHEmptyRecycleBin(void *hwnd, const void *root_path, uint32_t flags)
{
    const char *subs[] = { "files", "info" };
    (void)hwnd; (void)root_path; (void)flags;
    for (int i = 0; i < 2; i++)
    {
        char dir[PATH_MAX];
        trash_dir(dir, sizeof dir, subs[i]);
        if (access(dir, F_OK) == 0 && nftw(dir, remove_entry, 16, FTW_DEPTH | FTW_PHYS) != 0)
            return E_FAIL;
    }
    return S_OK;
}
