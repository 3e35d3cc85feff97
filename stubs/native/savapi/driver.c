/*
 * Stand-in for the realtime protection's file-system driver, which brings the engine's on-access part the files to
 * scan. While on-access scanning is started it watches folders recursively with inotify: the user's home, unless the
 * plain setting file onaccess.conf beside the engine (in its SDK folder, the folder of its key file) names others,
 * one folder a line. Each file written and closed there is handed to the engine (on_access_scan in savapi.c); files
 * already in a folder made while it watches are handed over too. Stopping ends its thread before it returns.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <poll.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/inotify.h>
#include <sys/stat.h>
#include <unistd.h>
#include "driver.h"

#define EVENTS (IN_CLOSE_WRITE | IN_CREATE | IN_MOVED_TO)

static int inotify_fd = -1, stop_pipe[2] = { -1, -1 };
static volatile int stopping;
static char **folders; /* by watch descriptor */
static int folder_count;
static pthread_t thread;

/* Watches the folder and those below it; with scan_files, hands over the files already there. */
static void watch_tree(const char *dir, int scan_files)
{
    char path[PATH_MAX];
    struct dirent *entry;
    struct stat st;
    DIR *d;
    int wd = inotify_add_watch(inotify_fd, dir, EVENTS | IN_ONLYDIR | IN_DONT_FOLLOW);
    if (wd < 0)
        return;
    if (wd >= folder_count) {
        folders = realloc(folders, (wd + 64) * sizeof *folders);
        memset(folders + folder_count, 0, (wd + 64 - folder_count) * sizeof *folders);
        folder_count = wd + 64;
    }
    free(folders[wd]);
    folders[wd] = strdup(dir);
    if (!(d = opendir(dir)))
        return;
    while (!stopping && (entry = readdir(d))) {
        if (!strcmp(entry->d_name, ".") || !strcmp(entry->d_name, ".."))
            continue;
        snprintf(path, sizeof path, "%s/%s", dir, entry->d_name);
        if (lstat(path, &st))
            continue;
        if (S_ISDIR(st.st_mode))
            watch_tree(path, scan_files);
        else if (scan_files && S_ISREG(st.st_mode))
            on_access_scan(path);
    }
    closedir(d);
}

static void *watch(void *unused)
{
    char buffer[65536] __attribute__((aligned(__alignof__(struct inotify_event))));
    char path[PATH_MAX];
    struct pollfd fds[2] = { { inotify_fd, POLLIN, 0 }, { stop_pipe[0], POLLIN, 0 } };
    ssize_t n, i;
    while (!stopping) {
        if (poll(fds, 2, -1) < 0 || (n = read(inotify_fd, buffer, sizeof buffer)) <= 0)
            continue; /* interrupted, or nothing to read yet */
        for (i = 0; i < n && !stopping; ) {
            const struct inotify_event *event = (const struct inotify_event *)(buffer + i);
            const char *dir = event->wd >= 0 && event->wd < folder_count ? folders[event->wd] : NULL;
            i += sizeof *event + event->len;
            if (event->mask & IN_IGNORED) {
                free(folders[event->wd]);
                folders[event->wd] = NULL;
            }
            if (!dir || !event->len)
                continue;
            snprintf(path, sizeof path, "%s/%s", dir, event->name);
            if (event->mask & IN_ISDIR)
                watch_tree(path, 1);
            else if (event->mask & IN_CLOSE_WRITE)
                on_access_scan(path);
        }
    }
    return NULL;
}

int driver_start(const char *settings)
{
    char line[PATH_MAX];
    const char *home = getenv("HOME");
    FILE *f;
    int error;
    stopping = 0;
    if ((inotify_fd = inotify_init1(IN_NONBLOCK | IN_CLOEXEC)) < 0)
        return errno;
    if (pipe2(stop_pipe, O_CLOEXEC)) {
        error = errno;
        close(inotify_fd);
        return error;
    }
    if ((f = fopen(settings, "r"))) {
        while (fgets(line, sizeof line, f)) {
            size_t length = strcspn(line, "\r\n");
            while (length > 1 && line[length - 1] == '/')
                length--;
            line[length] = 0;
            if (length)
                watch_tree(line, 0);
        }
        fclose(f);
    } else if (home) {
        watch_tree(home, 0);
    }
    if ((error = pthread_create(&thread, NULL, watch, NULL))) {
        stopping = 1;
        driver_stop();
    }
    return error;
}

void driver_stop(void)
{
    int i;
    if (!stopping) {
        stopping = 1;
        if (write(stop_pipe[1], "", 1) < 0)
            perror("driver stand-in");
        pthread_join(thread, NULL);
    }
    close(stop_pipe[0]);
    close(stop_pipe[1]);
    close(inotify_fd);
    for (i = 0; i < folder_count; i++)
        free(folders[i]);
    free(folders);
    folders = NULL;
    folder_count = 0;
}
