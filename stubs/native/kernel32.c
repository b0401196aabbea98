/* Stand-in for the INI functions of kernel32.dll: GetPrivateProfileString, WritePrivateProfileString. */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *fixpath(const char *path)
{
	char *p = strdup(path), *c;

	for (c = p; *c; c++)
		if (*c == '\\')
			*c = '/';
	return p;
}

static char *trim(char *s)
{
	char *e = s + strlen(s);

	while (isspace((unsigned char)*s))
		s++;
	while (e > s && isspace((unsigned char)e[-1]))
		*--e = 0;
	return s;
}

/* Cuts up a line: 1 for "[name]", 2 for "name=val", 0 for anything else. */
static int parse(char *line, char **name, char **val)
{
	char *s = trim(line), *e;

	if (!strncmp(s, "\xEF\xBB\xBF", 3))
		s = trim(s + 3);
	if (*s == '[' && (e = strchr(s, ']'))) {
		*e = 0;
		*name = trim(s + 1);
		return 1;
	}
	if (*s == ';' || !(e = strchr(s, '=')))
		return 0;
	*e = 0;
	*name = trim(s);
	*val = trim(e + 1);
	return 2;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
	char *p, *line = NULL, *name, *val, *v = NULL;
	const char *s = def ? def : "";
	size_t cap = 0, n;
	int in = 0;
	FILE *f;

	if (size < 1)
		return 0;
	p = fixpath(path);
	f = fopen(p, "r");
	free(p);
	while (f && !v && getline(&line, &cap, f) != -1)
		switch (parse(line, &name, &val)) {
		case 1:
			in = !strcasecmp(name, section);
			break;
		case 2:
			if (in && !strcasecmp(name, key))
				v = val;
		}
	if (f)
		fclose(f);
	if (v) {
		n = strlen(v);
		if (n > 1 && (*v == '"' || *v == '\'') && v[n - 1] == *v) {
			v[n - 1] = 0;
			v++;
		}
		s = v;
	}
	n = strlen(s);
	if (n >= (size_t)size)
		for (n = size - 1; n > 0 && (s[n] & 0xC0) == 0x80; n--)
			;
	memcpy(ret, s, n);
	ret[n] = 0;
	free(line);
	return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
	char *p = fixpath(path), *line = NULL, *out = NULL, *c, *name, *v;
	const char *eol = NULL;
	size_t cap = 0, len = 0;
	ssize_t n;
	long pos = -1;
	int in = 0, done = 0, skip;
	FILE *f = fopen(p, "r"), *m;

	if (!f && (errno != ENOENT || !key || !val)) {
		free(p);
		return errno == ENOENT;
	}
	m = open_memstream(&out, &len);
	while (f && (n = getline(&line, &cap, f)) != -1) {
		if (!eol)
			eol = n > 1 && line[n - 2] == '\r' ? "\r\n" : "\n";
		c = strdup(line);
		switch (parse(c, &name, &v)) {
		case 1:
			in = !strcasecmp(name, section);
			skip = in && !key;
			break;
		case 2:
			skip = in && (!key || (!done && !strcasecmp(name, key)));
			break;
		default:
			skip = in && !key;
		}
		if (skip && key) {
			done = 1;
			if (val)
				fprintf(m, "%s=%s%s", name, val, eol);
		} else if (!skip) {
			fputs(line, m);
			if (line[n - 1] != '\n')
				fputs(eol, m);
		}
		free(c);
		if (in && line[strspn(line, " \t\r\n")])
			pos = ftell(m);
	}
	if (f)
		fclose(f);
	free(line);
	fclose(m);
	if (!eol)
		eol = "\n";
	f = fopen(p, "w");
	free(p);
	if (f) {
		fwrite(out, 1, pos < 0 ? len : (size_t)pos, f);
		if (key && val && !done) {
			if (pos < 0)
				fprintf(f, "[%s]%s", section, eol);
			fprintf(f, "%s=%s%s", key, val, eol);
		}
		if (pos >= 0)
			fwrite(out + pos, 1, len - pos, f);
	}
	free(out);
	return f && !fclose(f);
}
