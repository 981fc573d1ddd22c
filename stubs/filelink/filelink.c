/*
 * Stand-in for the native FileLink.dll called by 003 FileLinker/FileLinker.cs: gives a case file whose path
 * has non-ASCII characters an ASCII-named hard link on the same file system (Firebird 3 on Linux opens that),
 * and removes it again. Paths arrive and leave as UTF-16 (LPWStr); a C# bool return is a 4-byte int.
 */
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define MAX_PATH 260

/* UTF-16 to UTF-8; 0 if it does not fit. */
static int utf8(const uint16_t *s, char *out, size_t cap)
{
	size_t n = 0;
	uint32_t c;

	for (; *s; s++) {
		c = *s;
		if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
		if (n + 5 > cap)
			return 0;
		if (c < 0x80)
			out[n++] = c;
		else if (c < 0x800)
			out[n++] = 0xC0 | c >> 6, out[n++] = 0x80 | (c & 63);
		else if (c < 0x10000)
			out[n++] = 0xE0 | c >> 12, out[n++] = 0x80 | (c >> 6 & 63), out[n++] = 0x80 | (c & 63);
		else
			out[n++] = 0xF0 | c >> 18, out[n++] = 0x80 | (c >> 12 & 63), out[n++] = 0x80 | (c >> 6 & 63),
			out[n++] = 0x80 | (c & 63);
	}
	out[n] = 0;
	return 1;
}

static int ascii(const char *s)
{
	for (; *s; s++)
		if ((unsigned char)*s > 127)
			return 0;
	return 1;
}

/* Links file under a new name in dir; 1 with the link's path in name, else 0. */
static int link_in(const char *dir, const char *file, char *name)
{
	static unsigned seq;
	int i;

	for (i = 0; i < 100; i++) {
		if (snprintf(name, MAX_PATH, "%s/.filelink-%d-%u", dir, (int)getpid(), seq++) >= MAX_PATH)
			return 0;
		if (link(file, name) == 0)
			return 1;
		if (errno != EEXIST)
			return 0;
	}
	return 0;
}

/* Makes an ASCII hard link to caseFileName (creating the file empty if it does not exist yet, so that a new
   database can be created through the link) in the nearest ASCII directory above it, and writes its path
   into linkFileName (room for MAX_PATH characters). */
EXPORT int GetFileLink(const uint16_t *caseFileName, uint16_t *linkFileName)
{
	char file[PATH_MAX], real[PATH_MAX], dir[PATH_MAX], link[MAX_PATH], *slash;
	int fd, i;

	if (!utf8(caseFileName, file, sizeof file))
		return 0;
	if ((fd = open(file, O_WRONLY | O_CREAT, 0644)) < 0)
		return 0;
	close(fd);
	if (!realpath(file, real))
		return 0;
	strcpy(dir, real);
	while ((slash = strrchr(dir, '/')) != NULL) {
		*slash = 0;
		if (ascii(dir) && link_in(dir, real, link)) {
			for (i = 0; link[i]; i++)
				linkFileName[i] = (unsigned char)link[i];
			linkFileName[i] = 0;
			return 1;
		}
	}
	return 0;
}

EXPORT int DeleteFileLink(const uint16_t *linkFileName)
{
	char link[PATH_MAX];

	return utf8(linkFileName, link, sizeof link) && unlink(link) == 0;
}

/* 0 links work (tried in the temporary folder), 2 the file system has no hard links, 3 other error. */
EXPORT int CheckLinksSupported(void)
{
	const char *tmp = getenv("TMPDIR");
	char file[PATH_MAX], name[PATH_MAX + 8];
	int fd, result;

	snprintf(file, sizeof file, "%s/.filelink-check-XXXXXX", tmp && *tmp ? tmp : "/tmp");
	if ((fd = mkstemp(file)) < 0)
		return 3;
	close(fd);
	snprintf(name, sizeof name, "%s.link", file);
	result = link(file, name) == 0 ? 0 : errno == EPERM || errno == EXDEV || errno == EOPNOTSUPP ? 2 : 3;
	unlink(name);
	unlink(file);
	return result;
}
