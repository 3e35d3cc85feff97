/* Between the engine stand-in (savapi.c) and its file-system driver stand-in (driver.c). */

/* driver.c: watches the folders the settings file names (else the user's home) and hands each file written and
 * closed there to on_access_scan; 0, else an errno value. */
int driver_start(const char *settings);
/* driver.c: stops watching; returns once the watching thread has ended. */
void driver_stop(void);
/* savapi.c: scans the file on an on-access instance, hands the result to its on-access file result callback and
 * logs the answer. */
void on_access_scan(const char *path);
