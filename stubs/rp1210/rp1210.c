/*
 * Stand-in for the RP1210 adapter drivers, the adapters, the J1939 CAN bus and the cooling
 * controllers on it. These are devices this project cannot have; this library plays all of them.
 *
 * One state for every name: the plain RP1210_* exports (desktop path, driver name "rp1210"),
 * the prefixed <lib>_RP1210_* exports of the four Android drivers and NexiqSetDataPath all reach
 * the same simulated bus. The bus (adapters, controllers, memory) is read at the first
 * ClientConnect from the file named by RP1210_BUS (default: bus.txt beside this source, path
 * fixed at build time); bus.txt documents the format. Whole messages, no transport protocol;
 * replies are queued synchronously during SendMessage, after the echo of the sent frame, and
 * like every frame can be read from LATENCY_MS after it was put on the bus.
 * A file may hold several buses; each adapter device reaches one of them. A gateway relays
 * gateway messages (PGN 0xEF00) to the LIN components behind it, which answer LabVIEW frames
 * and block-data commands from their memory (001 GatewayMessage.cs, 002 LabVIEWMessageType.cs
 * and ComponentElinkBlockData.cs).
 * With RP1210_LOG set, ClientConnect and SendCommand append one line each to that file.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#ifndef RP1210_DEFAULT_BUS
#define RP1210_DEFAULT_BUS "bus.txt"
#endif
#define EXPORT __attribute__((visibility("default")))

enum { MAX_CLIENTS = 64, MAX_QUEUE = 4096, MAX_CTRL = 32, MAX_ADAPTERS = 64, MAX_MEM = 64, MAX_RULES = 16, MAX_LIN = 16, MAX_LV = 48, LATENCY_MS = 2 };
/* RPStatus codes (007 API/RP1210Com.cs) */
enum { ERR_DLL_NOT_INIT = 128, ERR_INVALID_CLIENT = 129, ERR_CLIENT_AREA_FULL = 131, ERR_INVALID_DEVICE = 134,
	ERR_INVALID_PROTOCOL = 136, ERR_MESSAGE_TOO_LONG = 141, ERR_HARDWARE_NOT_RESPONDING = 142,
	ERR_COMMAND_NOT_SUPPORTED = 143, ERR_INVALID_COMMAND = 144, ERR_CODE_NOT_FOUND = 154, ERR_MESSAGE_NOT_SENT = 159 };
/* DM15 status values and errors */
enum { MAP_PROCEED = 0, MAP_COMPLETED = 4, MAP_FAILED = 5, MAP_NO_ERROR = 0xFFFFFF, MAP_BAD_KEY = 0x1003, MAP_NO_OBJECT = 0x000103 };
/* gateway commands and reasons (001 Gateway/GatewayEnums.cs), LabVIEW actions and commands
 * (002 Data/Legacy/Enums), block-data commands and statuses (002 Data/ComponentElinkBlockData.cs) */
enum { GW_INVALID = 1, GW_UNLOCKED = 3, GW_SEED = 4, GW_KEY = 5, GW_REQUEST = 7, GW_RESPONSE = 8, GW_NO_RESPONSE = 9,
	GW_TOPOLOGY_REQUEST = 12, GW_TOPOLOGY_RESPONSE = 13, GW_BAD_KEY = 1, GW_BAD_COMMAND = 3, GW_BAD_LINK = 6 };
enum { LV_READ = 0, LV_WRITE = 1, LV_SUCCESS = 5, LV_FAILED = 6, LV_LOCKED = 8, LV_LOCKED2 = 9, LV_UNLOCK_ID = 3 };
enum { BD_READ = 0x8000, BD_WRITE = 0x8001, BD_HEADER_READ = 0x8002, BD_SEED_KEY = 0x8003, BD_PING = 0x8004,
	BD_SUCCESS = 1, BD_NOT_SUPPORTED = 18, BD_BAD_ADDRESS = 19, BD_LOCKED = 27 /* + level */ };

typedef struct Frame { struct Frame *next; uint32_t ts; int echo, pgn, prio, sa, da, n; uint8_t d[]; } Frame;
typedef struct { int used, device, bus, echo, prot_addr, count; char driver[16], protocol[256]; uint8_t prot_name[8]; Frame *head, *tail; } Client;
typedef struct { int space; uint32_t obj; uint8_t *d; int n; } Mem;
typedef struct { int space, seed, all; } Lock;
typedef struct { int space, obj, space2, obj2; } Clear;
typedef struct {
	int sa, bus, gw, gw_seed, gw_open; uint8_t name[8];   /* gw: a gateway; gw_seed -1: not locked */
	Mem mem[MAX_MEM]; int nmem;
	Lock lock[MAX_RULES]; int nlock;
	Clear clear[MAX_RULES]; int nclear;
	int wr_active, wr_space, wr_tool, wr_len; uint32_t wr_obj;
} Ctrl;
typedef struct { char driver[16]; int device, yes, bus; } Adapter;
typedef struct { int cmd, src, rsrc, ract; long data; uint32_t value; } Lv;   /* src, data, rsrc -1: any / echo */
typedef struct {
	int gw, link, addr, silent;                  /* gw: index of its gateway in ctrls */
	Lv lv[MAX_LV]; int nlv;
	Mem bd[MAX_MEM]; int nbd;                    /* block-data memory; obj = word address */
	uint8_t *hdr; int nhdr;
	int lv_seed, lv_level, lv_all, lv_open, bd_seed, bd_level, bd_all, bd_open;
} Lin;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static Client clients[MAX_CLIENTS];     /* index = client id; 0 unused */
static Ctrl ctrls[MAX_CTRL];
static Adapter adapters[MAX_ADAPTERS];
static Lin lins[MAX_LIN];
static int nctrl, nadapters, nlin, loaded;
static char loaded_path[1024], data_path[1024];
static struct timespec t0;

/* ---- bus file ---- */

static int tokenize(char *s, char **tok, int max)
{
	int n = 0;
	while (n < max) {
		while (*s && isspace((unsigned char)*s)) s++;
		if (!*s || *s == '#') break;
		tok[n++] = s;
		if (*s == '"') {    /* quoted ASCII: the token keeps its opening quote */
			char *e = strchr(s + 1, '"');
			if (!e) return -1;
			*e = 0; s = e + 1;
			if (*s && !isspace((unsigned char)*s)) return -1;
		} else {
			while (*s && !isspace((unsigned char)*s)) s++;
		}
		if (*s) *s++ = 0;
	}
	return n;
}

static int num(const char *t, long *v)
{
	char *e;
	int hex = t[0] == '0' && (t[1] == 'x' || t[1] == 'X');
	if (!*t || *t == '-') return 0;
	*v = strtol(t, &e, hex ? 16 : 10);
	return *e == 0 && e != t + (hex ? 2 : 0);
}

static int numx(const char *t, long *v)  /* a number, or '*' for any (-1) */
{
	if (!strcmp(t, "*")) { *v = -1; return 1; }
	return num(t, v);
}

/* byte string: hex tokens, u8:/u16:/u32:<number> and "quoted ASCII" up to the end of the line or "pad <n>" */
static int bytes(char **tok, int i, int n, uint8_t **out, int *len)
{
	uint8_t *b = NULL; int m = 0; long pad = 0;
	for (; i < n; i++) {
		if (!strcmp(tok[i], "pad")) {
			if (i + 2 != n || !num(tok[i + 1], &pad) || pad > 65535) goto bad;
			break;
		}
		int k = tok[i][0] == '"' ? (int)strlen(tok[i]) - 1 : (int)strlen(tok[i]) / 2 + 4;
		long v;
		b = realloc(b, m + k + 1);
		if (tok[i][0] == '"') { memcpy(b + m, tok[i] + 1, k); m += k; continue; }
		if (tok[i][0] == 'u') {     /* u8:/u16:/u32:<number>, little-endian */
			int w = !strncmp(tok[i], "u8:", 3) ? 1 : !strncmp(tok[i], "u16:", 4) ? 2 : !strncmp(tok[i], "u32:", 4) ? 4 : 0;
			if (!w || !num(strchr(tok[i], ':') + 1, &v) || (w < 4 && v >> (8 * w)) || v > 0xFFFFFFFFL) goto bad;
			for (int j = 0; j < w; j++) b[m++] = (uint8_t)(v >> (8 * j));
			continue;
		}
		k -= 4;
		if (strlen(tok[i]) % 2) goto bad;
		for (int j = 0; j < k; j++) {
			unsigned x;
			if (!isxdigit((unsigned char)tok[i][2 * j]) || !isxdigit((unsigned char)tok[i][2 * j + 1])
				|| sscanf(tok[i] + 2 * j, "%2x", &x) != 1) goto bad;
			b[m++] = (uint8_t)x;
		}
	}
	if (pad > m) { b = realloc(b, pad); memset(b + m, 0, pad - m); m = (int)pad; }
	*out = b; *len = m;
	return 1;
bad:
	free(b);
	return 0;
}

static void free_bus(void)
{
	for (int c = 0; c < nctrl; c++)
		for (int i = 0; i < ctrls[c].nmem; i++) free(ctrls[c].mem[i].d);
	for (int l = 0; l < nlin; l++) {
		for (int i = 0; i < lins[l].nbd; i++) free(lins[l].bd[i].d);
		free(lins[l].hdr);
	}
	memset(ctrls, 0, sizeof ctrls); memset(adapters, 0, sizeof adapters); memset(lins, 0, sizeof lins);
	nctrl = nadapters = nlin = loaded = 0;
}

static int load_bus(const char *path)
{
	FILE *f = fopen(path, "r");
	char line[8192], *tok[512], *err = NULL;
	int ln = 0, bus = 1;
	Lin *lin = NULL;    /* the LIN component that lv/header/bd/lvlock/bdlock lines belong to */
	if (!f) { fprintf(stderr, "rp1210 stub: cannot open bus file %s\n", path); return 0; }
	free_bus();
	while (!err && fgets(line, sizeof line, f)) {
		long a, b, c2, d, e;
		int n = tokenize(line, tok, 512), gw;
		Ctrl *cur = nctrl ? &ctrls[nctrl - 1] : NULL;
		ln++;
		if (n == 0) continue;
		if (n < 0) err = "unclosed quote";
		else if (!strcmp(tok[0], "bus")) {
			if (n != 2 || !num(tok[1], &a)) err = "bus <n>";
			else bus = (int)a;
		} else if (!strcmp(tok[0], "adapter")) {
			if ((n != 4 && n != 5) || !num(tok[2], &a) || (strcmp(tok[3], "yes") && strcmp(tok[3], "no")) || strlen(tok[1]) > 15
				|| (n == 5 && !num(tok[4], &b))) err = "adapter <driver> <deviceId> yes|no [<bus>]";
			else if (nadapters == MAX_ADAPTERS) err = "too many adapters";
			else {
				Adapter *ad = &adapters[nadapters++];
				strcpy(ad->driver, tok[1]); ad->device = (int)a; ad->yes = !strcmp(tok[3], "yes"); ad->bus = n == 5 ? (int)b : 1;
			}
		} else if ((gw = !strcmp(tok[0], "gateway")) || !strcmp(tok[0], "controller")) {
			uint8_t *nm; int len;
			if (n < 3 || !num(tok[1], &a) || a > 0xFD || !bytes(tok, 2, n, &nm, &len)) err = "controller|gateway <address> <NAME bytes>";
			else if (len != 8) { free(nm); err = "the NAME must be 8 bytes"; }
			else if (nctrl == MAX_CTRL) { free(nm); err = "too many controllers"; }
			else {
				Ctrl *c = &ctrls[nctrl++];
				c->sa = (int)a; c->bus = bus; c->gw = gw; c->gw_seed = -1; memcpy(c->name, nm, 8); free(nm);
				lin = NULL;
			}
		} else if (!strcmp(tok[0], "gwlock")) {
			if (n != 2 || !num(tok[1], &a) || a > 0xFFFF) err = "gwlock <seed>";
			else if (!cur || !cur->gw) err = "gwlock before any gateway";
			else cur->gw_seed = (int)a;
		} else if (!strcmp(tok[0], "lin")) {
			if ((n != 3 && n != 4) || !num(tok[1], &a) || (a != 1 && a != 2) || !num(tok[2], &b) || b > 99
				|| (n == 4 && strcmp(tok[3], "silent"))) err = "lin 1|2 <address> [silent]";
			else if (!cur || !cur->gw) err = "lin before any gateway";
			else if (nlin == MAX_LIN) err = "too many LIN components";
			else {
				lin = &lins[nlin++];
				lin->gw = nctrl - 1; lin->link = (int)a; lin->addr = (int)b; lin->silent = n == 4;
			}
		} else if (!strcmp(tok[0], "lv") || !strcmp(tok[0], "header") || !strcmp(tok[0], "bd")
			|| !strcmp(tok[0], "lvlock") || !strcmp(tok[0], "bdlock")) {
			if (!lin) err = "lv/header/bd/lvlock/bdlock before any lin";
			else if (!strcmp(tok[0], "lv")) {
				long f = LV_SUCCESS;
				e = -1;
				if (n < 5 || n > 7 || !num(tok[1], &a) || !numx(tok[2], &b) || !numx(tok[3], &c2) || !num(tok[4], &d) || d > 0xFFFFFFFFL
					|| (n > 5 && !numx(tok[5], &e)) || (n > 6 && !num(tok[6], &f))) err = "lv <command> <source|*> <data|*> <value> [<replySource|*> [<replyAction>]]";
				else if (lin->nlv == MAX_LV) err = "too many lv lines";
				else lin->lv[lin->nlv++] = (Lv){ (int)a, (int)b, (int)e, (int)f, c2, (uint32_t)d };
			} else if (!strcmp(tok[0], "header")) {
				free(lin->hdr);
				if (!bytes(tok, 1, n, &lin->hdr, &lin->nhdr)) { lin->hdr = NULL; err = "header <byte string>"; }
			} else if (!strcmp(tok[0], "bd")) {
				Mem *m = &lin->bd[lin->nbd];
				if (n < 3 || !num(tok[1], &a) || !bytes(tok, 2, n, &m->d, &m->n)) err = "bd <address> <byte string>";
				else if (lin->nbd == MAX_MEM) { free(m->d); err = "too many bd lines"; }
				else { m->obj = (uint32_t)a; lin->nbd++; }
			} else if (n != 4 || !num(tok[1], &a) || a > 0xFFFF || !num(tok[2], &b) || (b != 1 && b != 2)
				|| (strcmp(tok[3], "write") && strcmp(tok[3], "all"))) err = "lvlock|bdlock <seed> 1|2 write|all";
			else if (tok[0][0] == 'l') { lin->lv_seed = (int)a; lin->lv_level = (int)b; lin->lv_all = !strcmp(tok[3], "all"); }
			else { lin->bd_seed = (int)a; lin->bd_level = (int)b; lin->bd_all = !strcmp(tok[3], "all"); }
		} else if (!cur || lin) err = "mem/lock/clears outside a controller";
		else if (!strcmp(tok[0], "mem")) {
			Mem *m = &cur->mem[cur->nmem];
			if (n < 3 || !num(tok[1], &a) || !num(tok[2], &b) || a > 255 || b > 0xFFFFFF || !bytes(tok, 3, n, &m->d, &m->n)) err = "mem <space> <object> <hexbytes> [pad <n>]";
			else if (cur->nmem == MAX_MEM) { free(m->d); err = "too many mem lines"; }
			else { m->space = (int)a; m->obj = (uint32_t)b; cur->nmem++; }
		} else if (!strcmp(tok[0], "lock")) {
			if (n != 4 || !num(tok[1], &a) || !num(tok[2], &b) || b > 0xFFFF || (strcmp(tok[3], "write") && strcmp(tok[3], "all"))) err = "lock <space> <seed> write|all";
			else if (cur->nlock == MAX_RULES) err = "too many locks";
			else cur->lock[cur->nlock++] = (Lock){ (int)a, (int)b, !strcmp(tok[3], "all") };
		} else if (!strcmp(tok[0], "clears")) {
			if (n != 5 || !num(tok[1], &a) || !num(tok[2], &b) || !num(tok[3], &c2) || !num(tok[4], &d)) err = "clears <space> <object> <space2> <object2>";
			else if (cur->nclear == MAX_RULES) err = "too many clears";
			else cur->clear[cur->nclear++] = (Clear){ (int)a, (int)b, (int)c2, (int)d };
		} else err = "unknown directive";
	}
	fclose(f);
	if (err) { fprintf(stderr, "rp1210 stub: %s:%d: %s\n", path, ln, err); free_bus(); return 0; }
	snprintf(loaded_path, sizeof loaded_path, "%s", path);
	clock_gettime(CLOCK_MONOTONIC, &t0);
	return loaded = 1;
}

static void log_line(const char *fmt, ...) __attribute__((format(printf, 1, 2)));
static void log_line(const char *fmt, ...)
{
	const char *p = getenv("RP1210_LOG");
	FILE *f = p && *p ? fopen(p, "a") : NULL;
	if (!f) return;
	va_list ap;
	va_start(ap, fmt); vfprintf(f, fmt, ap); va_end(ap);
	fputc('\n', f);
	fclose(f);
}

/* ---- the bus ---- */

static Client *client(int id) { return id > 0 && id < MAX_CLIENTS && clients[id].used ? &clients[id] : NULL; }

static uint32_t now_ms(void)    /* since the bus was read */
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return (uint32_t)((t.tv_sec - t0.tv_sec) * 1000 + (t.tv_nsec - t0.tv_nsec) / 1000000);
}

static void enqueue(Client *c, int echo, int pgn, int prio, int sa, int da, const uint8_t *d, int n)
{
	Frame *f;
	if (c->count >= MAX_QUEUE || !(f = malloc(sizeof *f + n))) return;   /* queue full: dropped */
	f->next = NULL; f->ts = now_ms();
	f->echo = echo; f->pgn = pgn; f->prio = prio; f->sa = sa; f->da = da; f->n = n;
	memcpy(f->d, d, n);
	if (c->tail) c->tail->next = f; else c->head = f;
	c->tail = f; c->count++;
}

static void flush(Client *c)
{
	while (c->head) { Frame *f = c->head; c->head = f->next; free(f); }
	c->tail = NULL; c->count = 0;
}

/* puts a frame on a bus: every client connected to it gets it; the sending client (from, 0 for a
 * controller) only when its echo is on, marked as echo */
static void emit(int bus, int from, int pgn, int prio, int sa, int da, const uint8_t *d, int n)
{
	for (int i = 1; i < MAX_CLIENTS; i++)
		if (clients[i].used && clients[i].bus == bus && (i != from || clients[i].echo))
			enqueue(&clients[i], i == from, pgn, prio, sa, da, d, n);
}

/* the key for a seed: byte-swapped (seed ^ 0x9753), at level 2 byte-swapped (seed ^ 0x68AC) */
static int seed_key(int seed, int level)
{
	int x = seed ^ (level == 2 ? 0x68AC : 0x9753);
	return ((x & 0xFF) << 8) | ((x >> 8) & 0xFF);
}

static void dm15(Ctrl *c, int tool, int len, int status, int err, int seed)
{
	uint8_t d[8] = { len & 0xFF, ((len >> 3) & 0xE0) | (status << 1) | 1, err & 0xFF, (err >> 8) & 0xFF, (err >> 16) & 0xFF, 0xFF, seed & 0xFF, (seed >> 8) & 0xFF };
	emit(c->bus, 0, 0xD800, 6, c->sa, tool, d, 8);
}

static Mem *find_mem(Ctrl *c, int space, uint32_t obj)
{
	for (int i = 0; i < c->nmem; i++)
		if (c->mem[i].space == space && c->mem[i].obj == obj) return &c->mem[i];
	return NULL;
}

static void dm14(Ctrl *c, int tool, const uint8_t *d)
{
	int len = d[0] | ((d[1] & 0xE0) << 3), cmd = (d[1] >> 1) & 7, space = d[5], key = d[6] | d[7] << 8;
	uint32_t obj = d[2] | d[3] << 8 | d[4] << 16;
	Mem *m = find_mem(c, space, obj);
	c->wr_active = 0;
	if (cmd != 1 && cmd != 2) {      /* not Read/Write: accepted and done */
		dm15(c, tool, len, MAP_PROCEED, MAP_NO_ERROR, 0xFFFF);
		dm15(c, tool, len, MAP_COMPLETED, MAP_NO_ERROR, 0xFFFF);
		return;
	}
	if (!m) { dm15(c, tool, len, MAP_FAILED, MAP_NO_OBJECT, 0xFFFF); return; }
	for (int i = 0; i < c->nlock; i++) {
		Lock *l = &c->lock[i];
		if (l->space != space || (!l->all && cmd != 2) || key == seed_key(l->seed, 1)) continue;
		if (key == 0) dm15(c, tool, len, MAP_PROCEED, MAP_NO_ERROR, l->seed);
		else dm15(c, tool, len, MAP_FAILED, MAP_BAD_KEY, 0xFFFF);
		return;
	}
	dm15(c, tool, len, MAP_PROCEED, MAP_NO_ERROR, 0xFFFF);
	if (cmd == 1) {
		int n = len == 0 || len > m->n ? m->n : len;
		uint8_t *b = malloc(n + 1);
		b[0] = n < 8 ? n : 0xFF;
		memcpy(b + 1, m->d, n);
		emit(c->bus, 0, 0xD700, 6, c->sa, tool, b, n + 1);
		free(b);
		dm15(c, tool, len, MAP_COMPLETED, MAP_NO_ERROR, 0xFFFF);
	} else {
		c->wr_active = 1; c->wr_space = space; c->wr_obj = obj; c->wr_tool = tool; c->wr_len = len;
	}
}

static void dm16_write(Ctrl *c, const uint8_t *d, int n)
{
	Mem *m = find_mem(c, c->wr_space, c->wr_obj);
	int k = n < 1 ? 0 : (d[0] < 8 && d[0] < n ? d[0] : n - 1);
	c->wr_active = 0;
	if (!m) return;
	if (k > m->n) { m->d = realloc(m->d, k); m->n = k; }
	memcpy(m->d, d + 1, k);
	for (int i = 0; i < c->nclear; i++) {
		Clear *r = &c->clear[i];
		Mem *t = r->space == c->wr_space && (uint32_t)r->obj == c->wr_obj ? find_mem(c, r->space2, r->obj2) : NULL;
		if (t) memset(t->d, 0, t->n);
	}
	dm15(c, c->wr_tool, c->wr_len, MAP_COMPLETED, MAP_NO_ERROR, 0xFFFF);
}

/* ---- the LIN gateway and the components behind it ---- */

/* a LabVIEW frame q into its answer r: [0] source [1] action [2..3] command, high byte first,
 * [4..5] data bits 8-15, 0-7 [6..7] data bits 24-31, 16-23 */
static void lv_frame(Lin *l, const uint8_t *q, uint8_t *r)
{
	int src = q[0], act = q[1], cmd = q[2] << 8 | q[3], rsrc = src, ract = LV_FAILED;
	long data = (long)q[6] << 24 | q[7] << 16 | q[4] << 8 | q[5];
	uint32_t out = 0;
	Lv *v = NULL;
	for (int i = 0; i < l->nlv && !v; i++)     /* a write goes to the command's first line */
		if (l->lv[i].cmd == cmd && (l->lv[i].src < 0 || l->lv[i].src == src) && (act == LV_WRITE || l->lv[i].data < 0 || l->lv[i].data == data))
			v = &l->lv[i];
	if (cmd == LV_UNLOCK_ID) {                 /* read: the seed; write: the key */
		out = act == LV_READ ? (uint32_t)l->lv_seed : 0;
		if (act == LV_READ || (act == LV_WRITE && (!l->lv_level || data == seed_key(l->lv_seed, l->lv_level)))) ract = LV_SUCCESS;
		l->lv_open |= act == LV_WRITE && ract == LV_SUCCESS;
	} else if (l->lv_level && !l->lv_open && (l->lv_all || act == LV_WRITE)) {
		ract = l->lv_level == 2 ? LV_LOCKED2 : LV_LOCKED;    /* level 2 gives its seed at once */
		out = l->lv_level == 2 ? (uint32_t)l->lv_seed : 0;
	} else if (v && act == LV_READ) {
		ract = v->ract; out = v->value;
		if (v->rsrc >= 0) rsrc = v->rsrc;
	} else if (v && act == LV_WRITE) {
		ract = LV_SUCCESS; v->value = (uint32_t)data;
	}
	uint8_t a[8] = { rsrc, ract, cmd >> 8, cmd, out >> 8, out, out >> 24, out >> 16 };
	memcpy(r, a, 8);
}

/* a block-data command q (n bytes) into its answer r, returning its length: [0..1] custom length,
 * [2..3] command, [4] status, [5..8] word address, [9..10] length, [11..] data, all high byte first */
static int bd_block(Lin *l, const uint8_t *q, int n, uint8_t *r)
{
	int cmd = q[2] << 8 | q[3], len = n >= 11 ? q[9] << 8 | q[10] : 0, status = BD_SUCCESS, k = 0, m = 11;
	uint32_t addr = n >= 9 ? (uint32_t)q[5] << 24 | q[6] << 16 | q[7] << 8 | q[8] : 0;
	Mem *b = NULL;
	for (int i = 0; i < l->nbd && !b; i++)
		if (addr >= l->bd[i].obj && (addr - l->bd[i].obj) * 2 + len <= (uint32_t)l->bd[i].n) b = &l->bd[i];
	if (cmd == BD_SEED_KEY && n >= 7 && (!l->bd_level || (q[5] << 8 | q[6]) == seed_key(l->bd_seed, l->bd_level)))
		l->bd_open = 1, m = 5;
	else if (l->bd_level && !l->bd_open && (l->bd_all || cmd == BD_WRITE || cmd == BD_SEED_KEY)) {
		uint8_t a[7] = { 0, 2, BD_SEED_KEY >> 8, BD_SEED_KEY & 0xFF, BD_LOCKED + l->bd_level, l->bd_seed >> 8, l->bd_seed };
		memcpy(r, a, 7);                       /* locked: a SeedKey answer that carries the seed */
		return 7;
	} else if (cmd == BD_HEADER_READ) { len = l->nhdr; k = len; if (len) memcpy(r + 11, l->hdr, len); }
	else if (cmd == BD_READ && b) { k = len; memcpy(r + 11, b->d + (addr - b->obj) * 2, len); }
	else if (cmd == BD_WRITE && b && n >= 11 + len) memcpy(b->d + (addr - b->obj) * 2, q + 11, len);
	else if (cmd == BD_READ || cmd == BD_WRITE) status = BD_BAD_ADDRESS, len = 0;
	else if (cmd != BD_PING) status = BD_NOT_SUPPORTED, m = 5;
	else m = 5;
	uint8_t a[11] = { (6 + k) >> 8, 6 + k, cmd >> 8, cmd, status, addr >> 24, addr >> 16, addr >> 8, addr, len >> 8, len };
	memcpy(r, a, m);
	if (m == 5) r[0] = r[1] = 0;
	return m + k;
}

/* a gateway message: [0] sequence [1] link (1, 2, 3 both) [2] component [3] command [4..5] count,
 * seed, key or reason (low byte first) [6..7] FF FF [8..] payload; the answer keeps bytes 0-2 */
static void gateway(Ctrl *g, int tool, const uint8_t *q, int n)
{
	int cmd = q[3], field = 0, k = 0;
	uint8_t *r;
	Lin *l = NULL;
	for (int i = 0; i < nlin && !l; i++)
		if (&ctrls[lins[i].gw] == g && lins[i].link == q[1] && lins[i].addr == q[2]) l = &lins[i];
	if (!(r = malloc(8 + 11 + 0x10000 + (l ? l->nhdr : 0)))) return;
	if (cmd == GW_KEY && (g->gw_seed < 0 || (q[4] | q[5] << 8) == seed_key(g->gw_seed, 1)))
		g->gw_open = 1, cmd = GW_UNLOCKED;
	else if (cmd == GW_KEY) cmd = GW_INVALID, field = GW_BAD_KEY;
	else if (g->gw_seed >= 0 && !g->gw_open) cmd = GW_SEED, field = g->gw_seed;
	else if (cmd == GW_TOPOLOGY_REQUEST) {   /* one byte a component: its address */
		for (int i = 0; i < nlin; i++)
			if (&ctrls[lins[i].gw] == g && (lins[i].link & q[1])) r[8 + k++] = (uint8_t)lins[i].addr;
		cmd = GW_TOPOLOGY_RESPONSE, field = k;
	} else if (cmd != GW_REQUEST) cmd = GW_INVALID, field = GW_BAD_COMMAND;
	else if (q[1] != 1 && q[1] != 2) cmd = GW_INVALID, field = GW_BAD_LINK;
	else if (!l || l->silent) cmd = GW_NO_RESPONSE;
	else if (n >= 13 && (q[10] & 0x80)) k = bd_block(l, q + 8, n - 8, r + 8), cmd = GW_RESPONSE, field = k;
	else if (n == 16) lv_frame(l, q + 8, r + 8), k = 8, cmd = GW_RESPONSE, field = k;
	else cmd = GW_NO_RESPONSE;
	uint8_t h[8] = { q[0], q[1], q[2], cmd, field, field >> 8, 0xFF, 0xFF };
	memcpy(r, h, 8);
	emit(g->bus, 0, 0xEF00, 6, g->sa, tool, r, 8 + k);
	free(r);
}

/* what the controllers, gateways and address-protecting adapters of a bus do with a frame on it */
static void deliver(int bus, int pgn, int sa, int da, const uint8_t *d, int n)
{
	int request_name = pgn == 0xEA00 && n >= 3 && (d[0] | d[1] << 8 | d[2] << 16) == 0xEE00;
	for (int i = 0; i < nctrl; i++) {
		Ctrl *c = &ctrls[i];
		if (c->bus != bus) continue;
		if (request_name && (da == 0xFF || da == c->sa))
			emit(bus, 0, 0xEE00, 6, c->sa, 0xFF, c->name, 8);
		else if (pgn == 0xD900 && da == c->sa && n >= 8)
			dm14(c, sa, d);
		else if (pgn == 0xD700 && da == c->sa && c->wr_active && c->wr_tool == sa)
			dm16_write(c, d, n);
		else if (pgn == 0xEF00 && da == c->sa && c->gw && n >= 8)
			gateway(c, sa, d, n);
	}
	for (int i = 1; request_name && i < MAX_CLIENTS; i++)
		if (clients[i].used && clients[i].bus == bus && clients[i].prot_addr >= 0 && (da == 0xFF || da == clients[i].prot_addr))
			emit(bus, i, 0xEE00, 6, clients[i].prot_addr, 0xFF, clients[i].prot_name, 8);
}

/* ---- the RP1210 calls, shared by every export name ---- */

static short do_connect(const char *drv, short dev, const char *proto)
{
	const char *bus = getenv("RP1210_BUS");
	int rc = ERR_INVALID_DEVICE, id = 0;
	if (!bus || !*bus) bus = RP1210_DEFAULT_BUS;
	pthread_mutex_lock(&mu);
	log_line("ClientConnect %s %d %s", drv, dev, proto ? proto : "");
	if (!(loaded && !strcmp(bus, loaded_path)) && !load_bus(bus)) rc = ERR_DLL_NOT_INIT;
	else {
		int busno = 1;
		for (int i = 0; i < nadapters; i++)
			if (!strcasecmp(adapters[i].driver, drv) && adapters[i].device == dev)
				rc = adapters[i].yes ? 0 : ERR_HARDWARE_NOT_RESPONDING, busno = adapters[i].bus;
		if (rc == 0 && (!proto || strncasecmp(proto, "J1939", 5))) rc = ERR_INVALID_PROTOCOL;
		for (id = 1; rc == 0 && id < MAX_CLIENTS && clients[id].used; id++) {}
		if (rc == 0 && id == MAX_CLIENTS) rc = ERR_CLIENT_AREA_FULL;
		if (rc == 0) {
			Client *c = &clients[id];
			memset(c, 0, sizeof *c);
			c->used = 1; c->device = dev; c->bus = busno; c->prot_addr = -1;
			for (int i = 0; i < nctrl; i++) ctrls[i].gw_open = 0;       /* every connection finds the locks closed */
			for (int i = 0; i < nlin; i++) lins[i].lv_open = lins[i].bd_open = 0;
			snprintf(c->driver, sizeof c->driver, "%s", drv);
			snprintf(c->protocol, sizeof c->protocol, "%s", proto);
		}
	}
	pthread_mutex_unlock(&mu);
	return (short)(rc ? rc : id);
}

static short do_disconnect(short id)
{
	pthread_mutex_lock(&mu);
	Client *c = client(id);
	if (c) { flush(c); c->used = 0; }
	pthread_mutex_unlock(&mu);
	return c ? 0 : ERR_INVALID_CLIENT;
}

static short do_command(const char *drv, short cmd, short id, const uint8_t *d, short size)
{
	int rc = 0;
	pthread_mutex_lock(&mu);
	Client *c = client(id);
	log_line("SendCommand %s %d %d", drv, id, cmd);
	if (!c) rc = ERR_INVALID_CLIENT;
	else switch (cmd) {
	case 3: case 4: case 17: case 18: case 37: case 215:
		break;                                           /* filters, baud, timeout: accepted */
	case 16:
		if (size < 1 || !d) rc = ERR_INVALID_COMMAND; else c->echo = d[0] != 0;
		break;
	case 19:
		if (size < 1 || !d) { rc = ERR_INVALID_COMMAND; break; }
		c->prot_addr = d[0];
		memset(c->prot_name, 0, 8);
		memcpy(c->prot_name, d + 1, size - 1 < 8 ? size - 1 : 8);
		break;
	case 31: c->prot_addr = -1; break;
	case 39: flush(c); break;
	case 45: {
		char speed[16] = "250";
		const char *b = strcasestr(c->protocol, "baud=");
		if (b && isdigit((unsigned char)b[5])) {
			int k = 0;
			for (b += 5; k < 15 && isdigit((unsigned char)*b); ) speed[k++] = *b++;
			speed[k] = 0;
		}
		if (!d || size <= (short)strlen(speed)) rc = ERR_MESSAGE_TOO_LONG;
		else strcpy((char *)d, speed);
		break;
	}
	default: rc = ERR_COMMAND_NOT_SUPPORTED;
	}
	pthread_mutex_unlock(&mu);
	return (short)rc;
}

static short do_send(short id, const uint8_t *m, short len)
{
	int rc = 0;
	pthread_mutex_lock(&mu);
	if (!client(id)) rc = ERR_INVALID_CLIENT;
	else if (!m || len < 6) rc = ERR_MESSAGE_NOT_SENT;
	else {
		int pgn = m[0] | m[1] << 8 | (m[2] & 3) << 16, da = m[5], bus = clients[id].bus;
		if (((pgn >> 8) & 0xFF) < 240) pgn &= 0x3FF00;   /* PDU1: PS = 0, DA in its own byte */
		else da = 0xFF;
		emit(bus, id, pgn, m[3] & 7, m[4], da, m + 6, len - 6);
		deliver(bus, pgn, m[4], da, m + 6, len - 6);
	}
	pthread_mutex_unlock(&mu);
	return (short)rc;
}

static short do_read(short id, uint8_t *b, short size)
{
	int rc = 0;
	pthread_mutex_lock(&mu);
	Client *c = client(id);
	Frame *f = c && c->head && now_ms() - c->head->ts >= LATENCY_MS ? c->head : NULL;
	if (!c) rc = -ERR_INVALID_CLIENT;
	else if (f) {
		int o = c->echo ? 1 : 0, need = 10 + o + f->n;
		if ((c->head = f->next) == NULL) c->tail = NULL;
		c->count--;
		if (!b || need > size) rc = -ERR_MESSAGE_TOO_LONG;   /* the frame is dropped */
		else {
			b[0] = f->ts >> 24; b[1] = f->ts >> 16; b[2] = f->ts >> 8; b[3] = f->ts;
			if (o) b[4] = (uint8_t)f->echo;
			b[4 + o] = f->pgn; b[5 + o] = f->pgn >> 8; b[6 + o] = f->pgn >> 16;
			b[7 + o] = f->prio; b[8 + o] = f->sa; b[9 + o] = f->da;
			memcpy(b + 10 + o, f->d, f->n);
			rc = need;
		}
		free(f);
	}
	pthread_mutex_unlock(&mu);
	return (short)rc;
}

static short do_hw_status(short id, uint8_t *b, short size)
{
	int n = 0;
	pthread_mutex_lock(&mu);
	for (int i = 1; i < MAX_CLIENTS; i++) n += clients[i].used;
	int ok = client(id) != NULL;
	pthread_mutex_unlock(&mu);
	if (!ok) return ERR_INVALID_CLIENT;
	if (b && size > 0) {
		uint8_t s[16] = { 0x01, (uint8_t)n, 0x01, (uint8_t)n };
		memcpy(b, s, size < 16 ? size : 16);
	}
	return 0;
}

static const struct { int code; const char *text; } errors[] = {
	{ 0, "No error" }, { 128, "Driver not initialized" }, { 129, "Invalid client id" },
	{ 130, "Client already connected" }, { 131, "Client area full" }, { 132, "Free memory" },
	{ 133, "Not enough memory" }, { 134, "Invalid device" }, { 135, "Device in use" },
	{ 136, "Invalid protocol" }, { 137, "Tx queue full" }, { 138, "Tx queue corrupt" },
	{ 139, "Rx queue full" }, { 140, "Rx queue corrupt" }, { 141, "Message too long" },
	{ 142, "Hardware not responding" }, { 143, "Command not supported" }, { 144, "Invalid command" },
	{ 145, "Tx message status" }, { 146, "Address claim failed" }, { 147, "Cannot set priority" },
	{ 148, "Client disconnected" }, { 149, "Connect not allowed" }, { 150, "Change mode failed" },
	{ 151, "Bus off" }, { 152, "Could not transmit address claimed" }, { 153, "Address lost" },
	{ 154, "Code not found" }, { 155, "Block not allowed" }, { 156, "Multiple clients connected" },
	{ 157, "Address never claimed" }, { 158, "Window handle required" }, { 159, "Message not sent" },
	{ 160, "Max notify exceeded" }, { 161, "Max filters exceeded" }, { 162, "Hardware status change" },
	{ 213, "Command timed out" },
};

static short do_error_msg(short code, char *text)
{
	for (size_t i = 0; i < sizeof errors / sizeof errors[0]; i++)
		if (errors[i].code == code) { if (text) strcpy(text, errors[i].text); return 0; }
	return ERR_CODE_NOT_FOUND;
}

static void do_version(char *a, char *b, char *c, char *d)
{
	const char *v[4] = { "1", "0", "3", "0" };
	char *out[4] = { a, b, c, d };
	for (int i = 0; i < 4; i++)
		if (out[i]) strcpy(out[i], v[i]);
}

static short do_detailed_version(short id, char *api, char *dll, char *fw)
{
	if (api) strcpy(api, "3.0");
	if (dll) strcpy(dll, "1.0");
	if (fw) strcpy(fw, "1.0");
	pthread_mutex_lock(&mu);
	int ok = client(id) != NULL;
	pthread_mutex_unlock(&mu);
	return ok ? 0 : ERR_INVALID_CLIENT;
}

/* ---- exports ---- */

#define EXPORTS(P, NAME) \
EXPORT short P##RP1210_ClientConnect(int hwnd, short dev, const char *proto, int tx, int rx, short pk) \
	{ (void)hwnd; (void)tx; (void)rx; (void)pk; return do_connect(NAME, dev, proto); } \
EXPORT short P##RP1210_ClientDisconnect(short id) { return do_disconnect(id); } \
EXPORT short P##RP1210_SendCommand(short cmd, short id, unsigned char *d, short size) { return do_command(NAME, cmd, id, d, size); } \
EXPORT short P##RP1210_SendMessage(short id, const unsigned char *m, short len, short notify, short block) \
	{ (void)notify; (void)block; return do_send(id, m, len); } \
EXPORT short P##RP1210_ReadMessage(short id, unsigned char *b, short size, short block) { (void)block; return do_read(id, b, size); } \
EXPORT short P##RP1210_GetHardwareStatus(short id, unsigned char *b, short size, short block) { (void)block; return do_hw_status(id, b, size); } \
EXPORT short P##RP1210_GetErrorMsg(short code, char *text) { return do_error_msg(code, text); } \
EXPORT void P##RP1210_ReadVersion(char *a, char *b, char *c, char *d) { do_version(a, b, c, d); } \
EXPORT short P##RP1210_ReadDetailedVersion(short id, char *api, char *dll, char *fw) { return do_detailed_version(id, api, dll, fw); } \
EXPORT short P##RP1210_Ioctl(short id, int ioctl, void *in, void *out) { (void)id; (void)ioctl; (void)in; (void)out; return 0; }

EXPORTS(, "rp1210")
EXPORTS(nblr32_, "nblr32")
EXPORTS(nuln2r32_, "nuln2r32")
EXPORTS(cil7r32_, "cil7r32")
EXPORTS(cimr32_, "cimr32")

EXPORT void NexiqSetDataPath(const char *path)
{
	pthread_mutex_lock(&mu);
	snprintf(data_path, sizeof data_path, "%s", path ? path : "");
	pthread_mutex_unlock(&mu);
}
