/*
 * Stand-in for the Windows kernel32 calls that the desktop RP1210 path makes to reach an RP1210
 * adapter driver (007 RP1210API.cs, RP1210INI.cs); the driver, adapter, bus and controllers
 * themselves are played by librp1210.so. LoadLibrary/GetProcAddress/FreeLibrary map to
 * dlopen/dlsym/dlclose; GetPrivateProfileString reads plain INI files.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define EXPORT __attribute__((visibility("default")))

/* name as given; then lib<lower-case name without .dll>.so beside this library, then anywhere */
EXPORT void *LoadLibrary(const char *name)
{
	char base[256], path[4096];
	Dl_info info;
	void *h;
	if (!name || !*name) { errno = ENOENT; return NULL; }
	if ((h = dlopen(name, RTLD_NOW))) return h;
	const char *s = strrchr(name, '/'), *s2 = strrchr(name, '\\');
	s = s2 > s ? s2 : s;
	snprintf(base, sizeof base, "%s", s ? s + 1 : name);
	size_t n = strlen(base);
	if (n > 4 && !strcasecmp(base + n - 4, ".dll")) base[n - 4] = 0;
	for (char *p = base; *p; p++) *p = (char)tolower((unsigned char)*p);
	if (dladdr((void *)LoadLibrary, &info) && info.dli_fname && strrchr(info.dli_fname, '/')) {
		int dir = (int)(strrchr(info.dli_fname, '/') - info.dli_fname);
		snprintf(path, sizeof path, "%.*s/lib%s.so", dir, info.dli_fname, base);
		if ((h = dlopen(path, RTLD_NOW))) return h;
	}
	snprintf(path, sizeof path, "lib%s.so", base);
	if ((h = dlopen(path, RTLD_NOW))) return h;
	errno = ENOENT;
	return NULL;
}

EXPORT void *GetProcAddress(void *module, const char *name)
{
	return module && name ? dlsym(module, name) : NULL;
}

EXPORT int FreeLibrary(void *module)
{
	return module && dlclose(module) == 0;
}

/* fopen, and on failure a case-insensitive match of the file name in its folder (as on Windows) */
static FILE *open_ini(const char *winpath)
{
	char p[4096], alt[4096 + 260];
	FILE *f;
	snprintf(p, sizeof p, "%s", winpath);
	for (char *q = p; *q; q++) if (*q == '\\') *q = '/';
	if ((f = fopen(p, "r"))) return f;
	char *slash = strrchr(p, '/');
	const char *file = slash ? slash + 1 : p;
	if (slash) *slash = 0;
	DIR *d = opendir(slash ? (*p ? p : "/") : ".");
	struct dirent *e;
	while (d && (e = readdir(d)))
		if (!strcasecmp(e->d_name, file)) {
			snprintf(alt, sizeof alt, "%s/%s", slash ? p : ".", e->d_name);
			f = fopen(alt, "r");
			break;
		}
	if (d) closedir(d);
	return f;
}

static char *trim(char *s)
{
	while (isspace((unsigned char)*s)) s++;
	char *e = s + strlen(s);
	while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
	return s;
}

static int copy_out(char *buf, int size, const char *v)
{
	int n = (int)strlen(v);
	if (n > size - 1) n = size - 1;
	memcpy(buf, v, n);
	buf[n] = 0;
	return n;
}

/*
 * Windows semantics: returns the number of characters copied (without the terminating 0),
 * truncated to size - 1; a missing file, section or key gives the default (trailing blanks
 * removed). Section and key match without regard to case; a value loses surrounding blanks and
 * one pair of surrounding quotes. A null section lists the section names, a null key the keys of
 * the section, each ended by 0 with one more 0 at the end.
 */
EXPORT int GetPrivateProfileString(const char *section, const char *key, const char *def,
	char *buf, int size, const char *path)
{
	char line[4096], dflt[4096];
	int in = 0, n = 0;
	FILE *f;
	if (!buf || size <= 0) return 0;
	f = path ? open_ini(path) : NULL;
	while (f && fgets(line, sizeof line, f)) {
		char *s = trim(line), *eq;
		if (*s == ';' || *s == '#' || !*s) continue;
		if (*s == '[') {
			char *e = strchr(s, ']');
			if (e) *e = 0;
			in = section && !strcasecmp(trim(s + 1), section);
			if (!section) {     /* list sections */
				char *name = trim(s + 1);
				int k = (int)strlen(name);
				if (n + k + 2 > size) break;
				memcpy(buf + n, name, k + 1); n += k + 1;
			}
			continue;
		}
		if (!in || !(eq = strchr(s, '='))) continue;
		*eq = 0;
		char *k = trim(s), *v = trim(eq + 1);
		if (!key) {     /* list keys */
			int kl = (int)strlen(k);
			if (n + kl + 2 > size) break;
			memcpy(buf + n, k, kl + 1); n += kl + 1;
			continue;
		}
		if (strcasecmp(k, key)) continue;
		size_t vl = strlen(v);
		if (vl >= 2 && (v[0] == '"' || v[0] == '\'') && v[vl - 1] == v[0]) { v[vl - 1] = 0; v++; }
		fclose(f);
		return copy_out(buf, size, v);
	}
	if (f) fclose(f);
	if (!section || !key) {
		buf[n] = 0;
		if (n == 0 && size > 1) buf[1] = 0;
		return n;
	}
	snprintf(dflt, sizeof dflt, "%s", def ? def : "");
	for (int e = (int)strlen(dflt); e > 0 && dflt[e - 1] == ' '; e--) dflt[e - 1] = 0;
	return copy_out(buf, size, dflt);
}
