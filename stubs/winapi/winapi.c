/*
 * Stand-in for the Windows API (kernel32, advapi32, mpr) on Linux, for the project's DllImports
 * under Mono. Not the Windows API: only the members the project calls, each doing the work its
 * caller relies on over this machine's own file system, users, network list and event log files.
 * Built by ./build, loaded by ./run (LD_PRELOAD for kernel32, named links for the others).
 *
 * Settings (environment variables):
 *   WINAPI_NETWORK        file of DOMAIN\MACHINE lines that the mpr enumeration lists
 *   WINAPI_EVENTLOG_ROOT  folder of live event logs: <root>/<machine>/<log>.evt
 *
 * Mono reads errno as the last Windows error of a SetLastError call, so every function sets errno
 * last: the Windows error code on failure, 0 on success.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef int BOOL;
typedef void *HANDLE;
#define INVALID_HANDLE ((HANDLE)(intptr_t)-1)

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_NO_MORE_FILES 18
#define ERROR_HANDLE_EOF 38
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_NOT_ALL_ASSIGNED 1300
#define ERROR_NO_SUCH_PRIVILEGE 1313
#define ERROR_NONE_MAPPED 1332
#define ERROR_EVENTLOG_FILE_CORRUPT 1500

static BOOL fail(int code) { errno = code; return 0; }
static BOOL ok(void) { errno = 0; return 1; }

/* ---- strings and paths ---- */

/* UTF-16LE (NUL-terminated, or n units when n >= 0) to a new UTF-8 string. */
static char *utf16_to_utf8(const uint16_t *s, long n)
{
	long i, o = 0;
	if (n < 0)
		for (n = 0; s[n]; n++)
			;
	char *out = malloc(n * 3 + 1);
	for (i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80)
			out[o++] = (char)c;
		else if (c < 0x800) {
			out[o++] = (char)(0xC0 | (c >> 6));
			out[o++] = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			out[o++] = (char)(0xE0 | (c >> 12));
			out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			out[o++] = (char)(0x80 | (c & 0x3F));
		} else { /* a surrogate pair: 4 bytes for 2 units */
			out[o++] = (char)(0xF0 | (c >> 18));
			out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
			out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
			out[o++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[o] = 0;
	return out;
}

/* A Windows-form path to this machine's: drops \\?\, turns backslashes into slashes and folds
 * leading slashes into one, so \\tmp\a is /tmp/a (as MONO_IOMAP does). */
static char *unix_path(const char *p)
{
	if (strncmp(p, "\\\\?\\", 4) == 0)
		p += 4;
	char *out = strdup(p), *s;
	for (s = out; *s; s++)
		if (*s == '\\')
			*s = '/';
	s = out;
	while (s[0] == '/' && s[1] == '/')
		s++;
	memmove(out, s, strlen(s) + 1);
	return out;
}

static int error_from_errno(int e, int missing)
{
	return e == EACCES || e == EPERM ? ERROR_ACCESS_DENIED : missing;
}

/* ---- kernel32: file search ---- */

#pragma pack(push, 4)
typedef struct {
	uint32_t attributes;
	uint32_t creation_low, creation_high, access_low, access_high, write_low, write_high;
	uint32_t size_high, size_low, reserved0, reserved1;
	char name[260];
	char alternate[14];
} FIND_DATA; /* as Win32FindFirst.FindData marshals on Mono: strings are bytes */
#pragma pack(pop)

typedef struct {
	char *dir;
	char **names;
	int count, next;
} FIND_HANDLE;

static int name_order(const void *a, const void *b)
{
	const char *x = *(char *const *)a, *y = *(char *const *)b;
	int dx = strcmp(x, ".") == 0 ? 0 : strcmp(x, "..") == 0 ? 1 : 2;
	int dy = strcmp(y, ".") == 0 ? 0 : strcmp(y, "..") == 0 ? 1 : 2;
	return dx != dy ? dx - dy : strcmp(x, y);
}

static void filetime(time_t t, uint32_t *low, uint32_t *high)
{
	uint64_t ft = ((uint64_t)t + 11644473600ULL) * 10000000ULL;
	*low = (uint32_t)ft;
	*high = (uint32_t)(ft >> 32);
}

static void fill_find_data(FIND_HANDLE *h, FIND_DATA *fd)
{
	const char *name = h->names[h->next++];
	char *full = malloc(strlen(h->dir) + strlen(name) + 2);
	struct stat st;
	sprintf(full, "%s/%s", h->dir, name);
	memset(fd, 0, sizeof(*fd));
	if (stat(full, &st) == 0) {
		fd->attributes = S_ISDIR(st.st_mode) ? 0x10 : 0x20;
		filetime(st.st_ctime, &fd->creation_low, &fd->creation_high);
		filetime(st.st_atime, &fd->access_low, &fd->access_high);
		filetime(st.st_mtime, &fd->write_low, &fd->write_high);
		if (!S_ISDIR(st.st_mode)) {
			fd->size_high = (uint32_t)((uint64_t)st.st_size >> 32);
			fd->size_low = (uint32_t)st.st_size;
		}
	}
	strncpy(fd->name, name, sizeof(fd->name) - 1);
	free(full);
}

/* Pattern <dir>\* lists every entry of <dir>, . and .. first, as Windows gives them. */
HANDLE FindFirstFileW(const uint16_t *pattern, FIND_DATA *fd)
{
	char *path = unix_path(utf16_to_utf8(pattern, -1));
	size_t n = strlen(path);
	if (n >= 2 && strcmp(path + n - 2, "/*") == 0)
		path[n - 2] = 0;
	DIR *d = opendir(path[0] ? path : "/");
	if (d == NULL) {
		int e = errno;
		free(path);
		errno = error_from_errno(e, ERROR_PATH_NOT_FOUND);
		return INVALID_HANDLE;
	}
	FIND_HANDLE *h = calloc(1, sizeof(FIND_HANDLE));
	struct dirent *de;
	h->dir = path;
	while ((de = readdir(d)) != NULL) {
		h->names = realloc(h->names, sizeof(char *) * (h->count + 1));
		h->names[h->count++] = strdup(de->d_name);
	}
	closedir(d);
	qsort(h->names, h->count, sizeof(char *), name_order);
	fill_find_data(h, fd);
	errno = 0;
	return h;
}

HANDLE FindFirstFileExW(const uint16_t *pattern, int info_level, FIND_DATA *fd, int search_op,
	const uint16_t *filter, uint32_t flags)
{
	/* Limiting to directories is only a hint on Windows too; callers test the attribute. */
	(void)info_level; (void)search_op; (void)filter; (void)flags;
	return FindFirstFileW(pattern, fd);
}

BOOL FindNextFile(HANDLE handle, FIND_DATA *fd)
{
	FIND_HANDLE *h = handle;
	if (h->next >= h->count)
		return fail(ERROR_NO_MORE_FILES);
	fill_find_data(h, fd);
	return ok();
}

BOOL FindClose(HANDLE handle)
{
	FIND_HANDLE *h = handle;
	int i;
	for (i = 0; i < h->count; i++)
		free(h->names[i]);
	free(h->names);
	free(h->dir);
	free(h);
	return ok();
}

static const struct { int code; const char *text; } messages[] = {
	{ ERROR_FILE_NOT_FOUND, "The system cannot find the file specified." },
	{ ERROR_PATH_NOT_FOUND, "The system cannot find the path specified." },
	{ ERROR_ACCESS_DENIED, "Access is denied." },
	{ ERROR_EVENTLOG_FILE_CORRUPT, "The event log file is corrupted." },
};

/* Text of the codes that reach the project's messages; an empty buffer for any other. */
int FormatMessage(int flags, void *source, int id, int language, char *buffer, int size, void *args)
{
	size_t i;
	(void)flags; (void)source; (void)language; (void)args;
	if (size > 0)
		buffer[0] = 0;
	for (i = 0; i < sizeof(messages) / sizeof(messages[0]); i++)
		if (messages[i].code == id && size > 0) {
			snprintf(buffer, size, "%s", messages[i].text);
			return (int)strlen(buffer);
		}
	return 0;
}

HANDLE GetCurrentProcess(void)
{
	return INVALID_HANDLE; /* the pseudo handle of the calling process */
}

/* ---- advapi32: security ---- */

/* Owners are Unix users, as SID S-1-22-1-<uid>. */
#define SD_HEADER 20
#define SID_SIZE 16

static int sid_length(const uint8_t *sid)
{
	return 8 + 4 * sid[1];
}

BOOL GetFileSecurity(const char *file_name, uint32_t requested, uint8_t *sd, uint32_t length,
	uint32_t *needed)
{
	char *path = unix_path(file_name);
	struct stat st;
	int r = stat(path, &st), e = errno;
	free(path);
	(void)requested;
	if (r != 0)
		return fail(error_from_errno(e, e == ENOENT ? ERROR_FILE_NOT_FOUND : ERROR_PATH_NOT_FOUND));
	*needed = SD_HEADER + SID_SIZE;
	if (sd == NULL || length < *needed)
		return fail(ERROR_INSUFFICIENT_BUFFER);
	/* Self-relative descriptor: revision 1, control SE_SELF_RELATIVE, owner right after. */
	uint8_t *sid = sd + SD_HEADER;
	uint32_t owner = SD_HEADER, subs[2] = { 1, (uint32_t)st.st_uid };
	memset(sd, 0, SD_HEADER + SID_SIZE);
	sd[0] = 1;
	sd[2] = 0x00;
	sd[3] = 0x80;
	memcpy(sd + 4, &owner, 4);
	sid[0] = 1;
	sid[1] = 2;
	sid[7] = 22;
	memcpy(sid + 8, subs, 8);
	return ok();
}

BOOL GetSecurityDescriptorOwner(uint8_t *sd, uint8_t **owner, BOOL *defaulted)
{
	uint32_t offset;
	memcpy(&offset, sd + 4, 4);
	*owner = offset ? sd + offset : NULL;
	*defaulted = 0;
	return ok();
}

BOOL EqualSid(const uint8_t *a, const uint8_t *b)
{
	int equal = a[0] == b[0] && a[1] == b[1] && memcmp(a, b, sid_length(a)) == 0;
	errno = 0;
	return equal;
}

/* Probe (counts too small) fails with ERROR_INSUFFICIENT_BUFFER and the counts with the
 * terminator; the real call writes the names and sets the counts without it. */
BOOL LookupAccountSid(const char *system, const uint8_t *sid, char *name, uint32_t *cch_name,
	char *domain, uint32_t *cch_domain, uint32_t *use)
{
	uint32_t subs[2];
	char host[256];
	struct passwd *pw;
	(void)system;
	memcpy(subs, sid + 8, 8);
	if (sid[1] != 2 || sid[7] != 22 || subs[0] != 1 || (pw = getpwuid(subs[1])) == NULL)
		return fail(ERROR_NONE_MAPPED);
	gethostname(host, sizeof(host));
	host[sizeof(host) - 1] = 0;
	uint32_t nlen = (uint32_t)strlen(pw->pw_name), dlen = (uint32_t)strlen(host);
	if (name == NULL || domain == NULL || *cch_name <= nlen || *cch_domain <= dlen) {
		*cch_name = nlen + 1;
		*cch_domain = dlen + 1;
		return fail(ERROR_INSUFFICIENT_BUFFER);
	}
	memcpy(name, pw->pw_name, nlen + 1);
	memcpy(domain, host, dlen + 1);
	*cch_name = nlen;
	*cch_domain = dlen;
	*use = 1; /* SidTypeUser */
	return ok();
}

BOOL OpenProcessToken(HANDLE process, int access, HANDLE *token)
{
	(void)access;
	*token = process;
	return ok();
}

BOOL LookupPrivilegeValue(const char *system, const char *name, int64_t *luid)
{
	(void)system;
	if (strcmp(name, "SeBackupPrivilege") != 0)
		return fail(ERROR_NO_SUCH_PRIVILEGE);
	*luid = 17;
	return ok();
}

/* Succeeds; only root holds the privilege, so others get ERROR_NOT_ALL_ASSIGNED as on Windows. */
BOOL AdjustTokenPrivileges(HANDLE token, BOOL disable_all, void *new_state, int length,
	void *previous, void *return_length)
{
	(void)token; (void)disable_all; (void)new_state; (void)length; (void)previous; (void)return_length;
	errno = geteuid() == 0 ? 0 : ERROR_NOT_ALL_ASSIGNED;
	return 1;
}

/* ---- mpr: network browse ---- */

typedef struct {
	uint32_t scope, type, display_type, usage;
	char *local_name, *remote_name, *comment, *provider;
} NETRESOURCE;

typedef struct {
	char **names; /* domains, or \\machines of one domain */
	int count, next, servers;
} NET_HANDLE;

/* Root (no resource): the domains, as containers; a domain: its machines as servers. */
int WNetOpenEnum(uint32_t scope, uint32_t type, uint32_t usage, NETRESOURCE *resource, HANDLE *handle)
{
	const char *file = getenv("WINAPI_NETWORK");
	FILE *f = file ? fopen(file, "r") : NULL;
	NET_HANDLE *h = calloc(1, sizeof(NET_HANDLE));
	char line[512];
	(void)scope; (void)type; (void)usage;
	h->servers = resource != NULL;
	while (f && fgets(line, sizeof(line), f)) {
		char *sep = strchr(line, '\\'), *name, *end;
		if (sep == NULL)
			continue;
		*sep = 0;
		for (end = sep + 1 + strlen(sep + 1); end > sep + 1 && (end[-1] == '\n' || end[-1] == '\r' || end[-1] == ' '); end--)
			end[-1] = 0;
		if (h->servers) {
			if (resource->remote_name == NULL || strcasecmp(line, resource->remote_name) != 0)
				continue;
			name = malloc(strlen(sep + 1) + 3);
			sprintf(name, "\\\\%s", sep + 1);
		} else {
			int i, seen = 0;
			for (i = 0; i < h->count; i++)
				seen |= strcasecmp(h->names[i], line) == 0;
			if (seen)
				continue;
			name = strdup(line);
		}
		h->names = realloc(h->names, sizeof(char *) * (h->count + 1));
		h->names[h->count++] = name;
	}
	if (f)
		fclose(f);
	*handle = h;
	return 0;
}

/* Packs as many entries as fit (the caller asks for all): the structures first, their names after. */
int WNetEnumResource(HANDLE handle, int *count, uint8_t *buffer, int *size)
{
	NET_HANDLE *h = handle;
	int n = 0;
	if (h->next >= h->count)
		return ERROR_NO_MORE_ITEMS;
	while (h->next + n < h->count) {
		int structs = (n + 1) * (int)sizeof(NETRESOURCE), strings = 0, i;
		for (i = 0; i <= n; i++)
			strings += (int)(strlen(h->names[h->next + i]) + 1);
		if (structs + strings > *size)
			break;
		n++;
	}
	char *text = (char *)buffer + n * sizeof(NETRESOURCE);
	for (int i = 0; i < n; i++) {
		NETRESOURCE *nr = (NETRESOURCE *)buffer + i;
		const char *name = h->names[h->next + i];
		memset(nr, 0, sizeof(*nr));
		nr->scope = 2; /* RESOURCE_GLOBALNET */
		nr->display_type = h->servers ? 2 : 1; /* SERVER : DOMAIN */
		nr->usage = 2; /* RESOURCEUSAGE_CONTAINER */
		nr->remote_name = strcpy(text, name);
		text += strlen(name) + 1;
	}
	h->next += n;
	*count = n;
	return 0;
}

int WNetCloseEnum(HANDLE handle)
{
	NET_HANDLE *h = handle;
	for (int i = 0; i < h->count; i++)
		free(h->names[i]);
	free(h->names);
	free(h);
	return 0;
}

/* ---- advapi32: classic event log ---- */

#define EVENTLOGRECORD_SIZE 0x38

typedef struct {
	uint8_t **records; /* each in the ANSI form ReadEventLog hands back */
	uint32_t *lengths;
	uint32_t count, next;
} EVENTLOG_HANDLE;

static uint32_t u32(const uint8_t *p)
{
	uint32_t v;
	memcpy(&v, p, 4);
	return v;
}

static void put32(uint8_t *p, uint32_t v)
{
	memcpy(p, &v, 4);
}

/* Copies n bytes from logical offset pos of the file; a record that reaches the end of the file
 * continues at offset 0x30, after the header. */
static void copy_wrapped(const uint8_t *file, uint32_t size, uint32_t pos, uint8_t *out, uint32_t n)
{
	for (uint32_t i = 0; i < n; i++) {
		uint32_t at = pos + i;
		if (at >= size)
			at = 0x30 + (at - size);
		out[i] = file[at];
	}
}

/* UTF-16LE strings of a stored record to the ANSI (here UTF-8) form, offsets recomputed. */
static uint8_t *convert_record(const uint8_t *rec, uint32_t length, uint32_t *out_length)
{
	uint32_t string_offset = u32(rec + 0x24), sid_length = u32(rec + 0x28), sid_offset = u32(rec + 0x2C);
	uint32_t data_length = u32(rec + 0x30), data_offset = u32(rec + 0x34);
	uint16_t num_strings;
	memcpy(&num_strings, rec + 0x1A, 2);
	uint32_t units = (length - EVENTLOGRECORD_SIZE) / 2, start = 0, o = EVENTLOGRECORD_SIZE, k;
	uint16_t *wide = malloc(units * 2 + 2);
	memcpy(wide, rec + EVENTLOGRECORD_SIZE, units * 2);
	wide[units] = 0;

	uint8_t *out = calloc(1, length * 2 + 64);
	memcpy(out, rec, EVENTLOGRECORD_SIZE);
	/* Source name and computer name follow the header. */
	for (k = 0; k < 2; k++) {
		uint32_t end = start;
		while (end < units && wide[end])
			end++;
		char *s = utf16_to_utf8(wide + start, end - start);
		size_t n = strlen(s) + 1;
		memcpy(out + o, s, n);
		o += (uint32_t)n;
		start = end + 1;
		free(s);
	}
	free(wide);
	o = (o + 3) & ~3u;
	if (sid_length && sid_offset + sid_length <= length) {
		memcpy(out + o, rec + sid_offset, sid_length);
		put32(out + 0x2C, o);
		o += sid_length;
	} else {
		put32(out + 0x2C, 0);
		put32(out + 0x28, 0);
	}
	put32(out + 0x24, o);
	const uint16_t *s16 = (const uint16_t *)(rec + string_offset);
	for (k = 0; k < num_strings && string_offset < length; k++) {
		long n = 0;
		while (string_offset + (n + 1) * 2 <= length && s16[n])
			n++;
		char *s = utf16_to_utf8(s16, n);
		size_t len = strlen(s) + 1;
		memcpy(out + o, s, len);
		o += (uint32_t)len;
		free(s);
		s16 += n + 1;
	}
	if (data_length && data_offset + data_length <= length) {
		memcpy(out + o, rec + data_offset, data_length);
		put32(out + 0x34, o);
		o += data_length;
	} else {
		put32(out + 0x34, o);
		put32(out + 0x30, 0);
	}
	o = ((o + 3) & ~3u) + 4;
	put32(out, o);
	put32(out + o - 4, o);
	*out_length = o;
	return out;
}

static HANDLE open_evt_file(const char *file_name)
{
	char *path = unix_path(file_name);
	FILE *f = fopen(path, "rb");
	int e = errno;
	free(path);
	if (f == NULL) {
		errno = error_from_errno(e, ERROR_FILE_NOT_FOUND);
		return NULL;
	}
	fseek(f, 0, SEEK_END);
	long size = ftell(f);
	fseek(f, 0, SEEK_SET);
	uint8_t *file = malloc(size > 0 ? size : 1);
	size_t got = fread(file, 1, size, f);
	fclose(f);
	if (size < 0x30 || got != (size_t)size || u32(file + 4) != 0x654C664C) {
		free(file);
		errno = ERROR_EVENTLOG_FILE_CORRUPT;
		return NULL;
	}
	EVENTLOG_HANDLE *h = calloc(1, sizeof(EVENTLOG_HANDLE));
	uint32_t pos = u32(file + 0x10), guard = (uint32_t)size / 0x28 + 1;
	while (guard-- > 0) {
		uint8_t head[8];
		copy_wrapped(file, (uint32_t)size, pos, head, 8);
		uint32_t length = u32(head);
		if (u32(head + 4) == 0x11111111 || length < EVENTLOGRECORD_SIZE || length > (uint32_t)size)
			break; /* the EOF record, or nothing more that reads as a record */
		uint8_t *rec = malloc(length);
		copy_wrapped(file, (uint32_t)size, pos, rec, length);
		h->records = realloc(h->records, sizeof(uint8_t *) * (h->count + 1));
		h->lengths = realloc(h->lengths, sizeof(uint32_t) * (h->count + 1));
		h->records[h->count] = convert_record(rec, length, &h->lengths[h->count]);
		h->count++;
		free(rec);
		pos += length;
		if (pos >= (uint32_t)size)
			pos = 0x30 + (pos - (uint32_t)size);
	}
	free(file);
	errno = 0;
	return h;
}

HANDLE OpenBackupEventLog(const char *server, const char *file_name)
{
	(void)server;
	return open_evt_file(file_name);
}

/* A live log is the file <WINAPI_EVENTLOG_ROOT>/<machine>/<log>.evt. */
HANDLE OpenEventLog(const char *server, const char *log)
{
	const char *root = getenv("WINAPI_EVENTLOG_ROOT");
	char *path;
	while (*server == '\\')
		server++;
	if (root == NULL)
		root = ".";
	path = malloc(strlen(root) + strlen(server) + strlen(log) + 8);
	sprintf(path, "%s/%s/%s.evt", root, server, log);
	HANDLE h = open_evt_file(path);
	int e = errno;
	free(path);
	errno = e;
	return h;
}

BOOL GetNumberOfEventLogRecords(HANDLE handle, uint32_t *number)
{
	*number = ((EVENTLOG_HANDLE *)handle)->count;
	return ok();
}

/* Sequential forwards read: as many whole records as fit; the next record's size when none fits;
 * ERROR_HANDLE_EOF after the last. */
BOOL ReadEventLog(HANDLE handle, uint32_t flags, uint32_t offset, uint8_t *buffer, uint32_t to_read,
	uint32_t *bytes_read, uint32_t *min_needed)
{
	EVENTLOG_HANDLE *h = handle;
	uint32_t used = 0;
	(void)flags; (void)offset;
	*bytes_read = 0;
	if (h->next >= h->count)
		return fail(ERROR_HANDLE_EOF);
	if (h->lengths[h->next] > to_read) {
		*min_needed = h->lengths[h->next];
		return fail(ERROR_INSUFFICIENT_BUFFER);
	}
	while (h->next < h->count && used + h->lengths[h->next] <= to_read) {
		memcpy(buffer + used, h->records[h->next], h->lengths[h->next]);
		used += h->lengths[h->next++];
	}
	*bytes_read = used;
	return ok();
}

BOOL CloseEventLog(HANDLE handle)
{
	EVENTLOG_HANDLE *h = handle;
	for (uint32_t i = 0; i < h->count; i++)
		free(h->records[i]);
	free(h->records);
	free(h->lengths);
	free(h);
	return ok();
}
