/*
 * Stand-in for the Windows WLAN service as the Native Wifi API (wlanapi.dll) gives it: one wireless interface, whose
 * connection is read from the plain file $HOME/.wlan-connection, "ssid=<network name>" and "secured=yes" or "secured=no"
 * one a line (no file, or no ssid: not connected). A registered client's callback is told the ACM's connection
 * complete (with no data) when that file is written while it says connected; a poll sees the change.
 * WlanQueryInterface gives the interface's current connection with its security attributes.
 */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_FOUND 1168
#define ERROR_INVALID_STATE 5023
#define WLAN_NOTIFICATION_SOURCE_ACM 0x8
#define WLAN_NOTIFICATION_ACM_CONNECTION_COMPLETE 10
#define WLAN_INTF_OPCODE_CURRENT_CONNECTION 7
#define POLL_MICROSECONDS 100000

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;

typedef struct {
    uint32_t source, code;
    GUID interface_guid;
    uint32_t data_size;
    void *data;
} WLAN_NOTIFICATION_DATA;

typedef void (*WLAN_NOTIFICATION_CALLBACK)(WLAN_NOTIFICATION_DATA *data, void *context);

/* WLAN_CONNECTION_ATTRIBUTES in Windows' layout (WCHAR is two bytes). */
typedef struct {
    int32_t state, mode;
    uint16_t profile_name[256];
    struct {
        uint32_t ssid_length;
        uint8_t ssid[32];
        int32_t bss_type;
        uint8_t bssid[6];
        int32_t phy_type;
        uint32_t phy_index, signal_quality, rx_rate, tx_rate;
    } association;
    struct { int32_t security_enabled, one_x_enabled, auth_algorithm, cipher_algorithm; } security;
} WLAN_CONNECTION_ATTRIBUTES;

typedef struct {
    pthread_mutex_t lock;
    pthread_t poller;
    int polling, closing;
    uint32_t sources;
    WLAN_NOTIFICATION_CALLBACK callback;
    void *context;
    struct timespec written;
} CLIENT;

static const GUID interface_guid = { 0x5a1f0e1d, 0x2b3c, 0x4d5e, { 0x8f, 0x90, 0xa1, 0xb2, 0xc3, 0xd4, 0xe5, 0xf6 } };

static void connection_file(char *out, size_t len)
{
    snprintf(out, len, "%s/.wlan-connection", getenv("HOME") ? getenv("HOME") : ".");
}

/* The file's last write, zero when there is none. */
static struct timespec written(void)
{
    char path[4096];
    struct stat st;
    struct timespec none = { 0, 0 };
    connection_file(path, sizeof path);
    return stat(path, &st) == 0 ? st.st_mtim : none;
}

/* Fills ssid (empty when not connected) and secured from the file. */
static void read_connection(char *ssid, size_t len, int *secured)
{
    char path[4096], line[256];
    FILE *f;
    *ssid = 0;
    *secured = 0;
    connection_file(path, sizeof path);
    if (!(f = fopen(path, "r")))
        return;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!strncmp(line, "ssid=", 5))
            snprintf(ssid, len, "%.32s", line + 5);
        else if (!strncmp(line, "secured=", 8))
            *secured = !strcmp(line + 8, "yes");
    }
    fclose(f);
}

static void *poll_connection(void *arg)
{
    CLIENT *client = arg;
    for (;;) {
        struct timespec now;
        char ssid[33];
        int secured;
        WLAN_NOTIFICATION_DATA data = { WLAN_NOTIFICATION_SOURCE_ACM, WLAN_NOTIFICATION_ACM_CONNECTION_COMPLETE, interface_guid, 0, NULL };
        usleep(POLL_MICROSECONDS);
        pthread_mutex_lock(&client->lock);
        if (client->closing) {
            pthread_mutex_unlock(&client->lock);
            return NULL;
        }
        now = written();
        if (now.tv_sec == client->written.tv_sec && now.tv_nsec == client->written.tv_nsec) {
            pthread_mutex_unlock(&client->lock);
            continue;
        }
        client->written = now;
        read_connection(ssid, sizeof ssid, &secured);
        if (*ssid && client->callback && (client->sources & WLAN_NOTIFICATION_SOURCE_ACM))
            client->callback(&data, client->context);
        pthread_mutex_unlock(&client->lock);
    }
}

uint32_t WlanOpenHandle(uint32_t client_version, void *reserved, uint32_t *negotiated_version, void **handle)
{
    CLIENT *client;
    (void)reserved;
    if (!client_version || !negotiated_version || !handle)
        return ERROR_INVALID_PARAMETER;
    if (!(client = calloc(1, sizeof *client)))
        return ERROR_NOT_ENOUGH_MEMORY;
    pthread_mutex_init(&client->lock, NULL);
    *negotiated_version = 2;
    *handle = client;
    return ERROR_SUCCESS;
}

uint32_t WlanRegisterNotification(void *handle, uint32_t sources, int32_t ignore_duplicate, WLAN_NOTIFICATION_CALLBACK callback,
                                  void *context, void *reserved, uint32_t *previous_sources)
{
    CLIENT *client = handle;
    (void)ignore_duplicate; (void)reserved;
    if (!client)
        return ERROR_INVALID_HANDLE;
    pthread_mutex_lock(&client->lock);
    if (previous_sources)
        *previous_sources = client->sources;
    client->sources = sources;
    client->callback = callback;
    client->context = context;
    client->written = written();
    if (!client->polling && sources)
        client->polling = pthread_create(&client->poller, NULL, poll_connection, client) == 0;
    pthread_mutex_unlock(&client->lock);
    return ERROR_SUCCESS;
}

uint32_t WlanQueryInterface(void *handle, const GUID *guid, int32_t opcode, void *reserved, uint32_t *data_size, void **data,
                            int32_t *value_type)
{
    WLAN_CONNECTION_ATTRIBUTES *attributes;
    char ssid[33];
    int secured;
    size_t i;
    (void)reserved;
    if (!handle)
        return ERROR_INVALID_HANDLE;
    if (!guid || !data_size || !data || opcode != WLAN_INTF_OPCODE_CURRENT_CONNECTION)
        return ERROR_INVALID_PARAMETER;
    if (memcmp(guid, &interface_guid, sizeof *guid))
        return ERROR_NOT_FOUND;
    read_connection(ssid, sizeof ssid, &secured);
    if (!*ssid)
        return ERROR_INVALID_STATE;
    if (!(attributes = calloc(1, sizeof *attributes)))
        return ERROR_NOT_ENOUGH_MEMORY;
    attributes->state = 1; /* wlan_interface_state_connected; mode 0 is a profile's connection */
    for (i = 0; ssid[i]; i++)
        attributes->profile_name[i] = (uint8_t)ssid[i];
    attributes->association.ssid_length = (uint32_t)strlen(ssid);
    memcpy(attributes->association.ssid, ssid, attributes->association.ssid_length);
    attributes->association.bss_type = 1; /* infrastructure */
    attributes->security.security_enabled = secured;
    attributes->security.auth_algorithm = secured ? 7 : 1; /* RSNA with a pre-shared key, else open */
    attributes->security.cipher_algorithm = secured ? 4 : 0; /* CCMP, else none */
    *data_size = sizeof *attributes;
    *data = attributes;
    if (value_type)
        *value_type = 0; /* wlan_opcode_value_type_query_only */
    return ERROR_SUCCESS;
}

void WlanFreeMemory(void *memory)
{
    free(memory);
}

/* Closing the handle ends its notifications; one being delivered is finished first. */
uint32_t WlanCloseHandle(void *handle, void *reserved)
{
    CLIENT *client = handle;
    (void)reserved;
    if (!client)
        return ERROR_INVALID_HANDLE;
    pthread_mutex_lock(&client->lock);
    client->closing = 1;
    pthread_mutex_unlock(&client->lock);
    if (client->polling)
        pthread_join(client->poller, NULL);
    pthread_mutex_destroy(&client->lock);
    free(client);
    return ERROR_SUCCESS;
}
