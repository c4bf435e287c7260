/*
 * Stand-in for the native controller driver library scpd_net.dll (a device), built as
 * libscpd_net.so. Under Mono, Dorvevia.ScpdNet.Wrapper.dll.config maps scpd_net.dll and kernel32.dll
 * (LoadLibrary/GetProcAddress/FreeLibrary) here.
 *
 * It takes configuration commands (keeping their numbers in order, and in the file named by
 * SCPD_NET_LOG when set), answers GetCfgCmndSize, the version and tag queries, acknowledges each
 * posted command with a command status reply, and connects simulated IP controllers once the
 * listening channel (command 12) is configured: each MAC address in SCPD_NET_CONTROLLERS (separated
 * by ';' or ',') or passed to scpSimConnect gets the next ID of the assigned range, a
 * communication status reply (online) and an ID report. On command 301 (reset) a controller reboots as a
 * controller does: it drops its connection (a communication status reply, failed) and connects again with
 * the same ID (online, ID report). A controller that has not been configured (no command 1107 for its ID
 * since it connected) sends its ID report again every 30 s, as a controller does until the driver takes it.
 * Tests read the commands received (their numbers and
 * the first bytes of each payload) through scpSimCommandCount/scpSimCommand/scpSimCommandData.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <time.h>

#define CFG_CMND_SIZE 1052
#define MAX_REPLY 1024
#define MAX_QUEUE 4096
#define MAX_CMDS 65536
#define KEPT_PAYLOAD 64

enum { R_COMM_STATUS = 2, R_ID_REPORT = 4, R_CMND_STATUS = 15 };

#pragma pack(push, 4)
typedef struct { int32_t status; int32_t error_code; } comm_t;
typedef struct {
    int16_t device_ver; int32_t sft_rev_minor; int32_t cumulative_bld_cnt; int32_t sft_rev_major;
    int32_t serial_number; int16_t nOemCode; uint8_t mac_addr[6]; int32_t config_flags;
    int16_t firmware_advisory; int32_t db_active; int16_t scp_in_1; int16_t scp_in_2;
    int32_t tls_status; int32_t oper_mode; int32_t db_max; int32_t ram_size; int32_t ram_free;
    uint8_t dip_switch_current; uint8_t dip_switch_pwrup; int32_t device_id;
} id_t_;
typedef struct { int32_t sequence_number; int32_t status; int32_t reason; int32_t data; int16_t command[20]; } cmnd_sts_t;
#pragma pack(pop)

typedef struct { int32_t type; int32_t scp; int32_t len; unsigned char body[MAX_REPLY]; } reply_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static reply_t queue[MAX_QUEUE];
static int q_head, q_count;
static short cmds[MAX_CMDS];
static unsigned char payloads[MAX_CMDS][KEPT_PAYLOAD];
static int n_cmds;
static int last_tag;
static int channel_open;
static int next_scp = 1, high_scp = 16383;
static char macs[16384][18];     /* the MAC connected on each ID */
static char configured[16384];   /* the driver sent the ID its device specification (1107) */
static time_t reported[16384];   /* when the ID last reported */

static void push(int type, int scp, const void *body, int len)
{
    if (q_count == MAX_QUEUE) return;
    reply_t *r = &queue[(q_head + q_count) % MAX_QUEUE];
    r->type = type; r->scp = scp; r->len = len;
    memset(r->body, 0, MAX_REPLY);
    memcpy(r->body, body, len);
    q_count++;
}

static int connect_mac(const char *mac, int scp, int report_only)
{
    unsigned int b[6];
    if (sscanf(mac, "%x:%x:%x:%x:%x:%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) != 6 &&
        sscanf(mac, "%x-%x-%x-%x-%x-%x", &b[0], &b[1], &b[2], &b[3], &b[4], &b[5]) != 6)
        return -1;
    if (scp < 0) {
        if (next_scp > high_scp) return -1;
        scp = next_scp++;
        if (scp < 16384) snprintf(macs[scp], sizeof macs[scp], "%s", mac);
    }
    if (!report_only) { comm_t c = { 2, 0 }; push(R_COMM_STATUS, scp, &c, sizeof c); }
    if (scp < 16384) { configured[scp] = 0; reported[scp] = time(NULL); }
    id_t_ id;
    memset(&id, 0, sizeof id);
    id.device_ver = 1; id.sft_rev_major = 1; id.sft_rev_minor = 0; id.cumulative_bld_cnt = 1;
    id.serial_number = (b[3] << 16) | (b[4] << 8) | b[5];
    for (int i = 0; i < 6; i++) id.mac_addr[i] = (uint8_t)b[5 - i]; /* the controller sends it reversed */
    id.config_flags = 1; id.db_max = 100000; id.ram_size = 65536; id.ram_free = 32768; id.device_id = scp;
    push(R_ID_REPORT, scp, &id, sizeof id);
    return scp;
}

static void connect_from_env(void)
{
    const char *env = getenv("SCPD_NET_CONTROLLERS");
    if (!env) return;
    char *copy = strdup(env), *save = NULL;
    for (char *t = strtok_r(copy, ";, ", &save); t; t = strtok_r(NULL, ";, ", &save))
        connect_mac(t, -1, 0);
    free(copy);
}

/* kernel32 stand-ins */
void *LoadLibrary(const char *name)
{
    const char *base = name ? strrchr(name, '/') : NULL;
    base = base ? base + 1 : name;
    if (base && strcasecmp(base, "scpd_net.dll") == 0) {
        Dl_info info;
        if (dladdr((void *)&LoadLibrary, &info) && info.dli_fname)
            return dlopen(info.dli_fname, RTLD_NOW);
        return NULL;
    }
    return name ? dlopen(name, RTLD_NOW) : NULL;
}

void *GetProcAddress(void *module, const char *name)
{
    return module ? dlsym(module, name) : NULL;
}

void *FreeLibrary(void *module)
{
    return (void *)(intptr_t)(module && dlclose(module) == 0);
}

/* driver entry points */
int GetCfgCmndSize(void) { return CFG_CMND_SIZE; }

int scpGetDllVersion(void) { return (1 << 24) | (0 << 16) | (0 << 8) | 1; }

void scpDebug(int level, const char *text)
{
    if (getenv("SCPD_NET_DEBUG")) fprintf(stderr, "scpd_net[%d]: %s", level, text ? text : "");
}

int scpCfgCmnd(void *cfg)
{
    if (!cfg) return 0;
    const unsigned char *p = cfg;
    short command = *(const short *)p;
    const unsigned char *payload = p + 4;
    pthread_mutex_lock(&lock);
    if (n_cmds < MAX_CMDS) { memcpy(payloads[n_cmds], payload, KEPT_PAYLOAD); cmds[n_cmds++] = command; }
    last_tag++;
    const char *log = getenv("SCPD_NET_LOG");
    if (log) { FILE *f = fopen(log, "a"); if (f) { fprintf(f, "%d\n", command); fclose(f); } }
    if (command == 19) {            /* CC_IP_CLIENT_ID_ASSIGN: flags, low id, high id (ints) */
        int lo = *(const int *)(payload + 4), hi = *(const int *)(payload + 8);
        if (lo > 0) next_scp = lo;
        if (hi >= lo) high_scp = hi;
    } else if (command == 12 && !channel_open) {   /* CC_CHANNEL: the listening channel is up */
        channel_open = 1;
        connect_from_env();
    } else if (command == 1107) {   /* the driver took the controller */
        short scp = *(const short *)payload;
        if (scp > 0 && scp < 16384) configured[scp] = 1;
    } else if (command == 301) {    /* CC_RESET: scp_number (short); the controller reboots and connects again */
        short scp = *(const short *)payload;
        if (scp > 0 && scp < 16384 && macs[scp][0]) {
            comm_t c = { 1, 0 };
            push(R_COMM_STATUS, scp, &c, sizeof c);
            connect_mac(macs[scp], scp, 0);
        }
    }
    pthread_mutex_unlock(&lock);
    return 1;
}

int scpGetTagLastPosted(short scp)
{
    pthread_mutex_lock(&lock);
    int tag = last_tag;
    cmnd_sts_t s;
    memset(&s, 0, sizeof s);
    s.sequence_number = tag; s.status = 1;
    push(R_CMND_STATUS, scp, &s, sizeof s);
    pthread_mutex_unlock(&lock);
    return tag;
}

int GetScpLocalTime(short scp, int time) { (void)scp; return time; }

int scpGetMessage(void *buffer, int size)
{
    int got = 0;
    pthread_mutex_lock(&lock);
    for (int scp = 1; q_count == 0 && scp < next_scp && scp < 16384; scp++)
        if (macs[scp][0] && !configured[scp] && time(NULL) - reported[scp] >= 30) connect_mac(macs[scp], scp, 1);
    if (q_count > 0 && size >= 12 + MAX_REPLY) {
        reply_t *r = &queue[q_head];
        memcpy(buffer, r, 12 + MAX_REPLY);
        q_head = (q_head + 1) % MAX_QUEUE; q_count--;
        got = 1;
    }
    pthread_mutex_unlock(&lock);
    return got;
}

/* for tests: connect a controller now (after command 12), read the commands received (number, first payload bytes) */
int scpSimConnect(const char *mac)
{
    pthread_mutex_lock(&lock);
    int scp = channel_open ? connect_mac(mac, -1, 0) : -1;
    pthread_mutex_unlock(&lock);
    return scp;
}

int scpSimCommandCount(void) { return n_cmds; }

int scpSimCommand(int index) { return index >= 0 && index < n_cmds ? cmds[index] : -1; }

int scpSimCommandData(int index, void *buffer, int size)
{
    if (index < 0 || index >= n_cmds || !buffer) return 0;
    int n = size < KEPT_PAYLOAD ? size : KEPT_PAYLOAD;
    memcpy(buffer, payloads[index], n);
    return n;
}
