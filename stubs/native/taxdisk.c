/* Stand-in for the tax disk DLLs (fprz.dll, ReadAreaCode.dll, AisinoInspect.dll, Aisinioyszt.dll):
 * every call reads the disk's state from [DISK] of $TAXDISK_FILE, else of taxdisk.ini beside this library. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define NODISK "未检测到税盘"

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path);

static int get(const char *key, char *buf, int size)
{
	static char path[4096];
	const char *file = getenv("TAXDISK_FILE"), *e;
	Dl_info di;

	if (!file || !*file) {
		dladdr((void *)get, &di);
		e = strrchr(di.dli_fname, '/');
		snprintf(path, sizeof path, "%.*staxdisk.ini", e ? (int)(e - di.dli_fname + 1) : 0, di.dli_fname);
		file = path;
	}
	return GetPrivateProfileString("DISK", key, "", buf, size, file);
}

static int disk(void)
{
	char b[4];

	get("present", b, sizeof b);
	return !strcmp(b, "1");
}

static int fail(char *msg, const char *text, int ret)
{
	strcpy(msg, text);
	return ret;
}

static void value(const char *key, char *buf)
{
	*buf = 0;
	if (disk())
		get(key, buf, 100);
}

int isInstallOcx(void)
{
	return 1;
}

int installOcx(void)
{
	return 1;
}

int isPassword(const char *pw, char *tax, char *msg)
{
	char p[100];

	if (!disk())
		return fail(msg, NODISK, 2);
	get("tax", tax, 100);
	get("password", p, sizeof p);
	return strcmp(pw, p) ? fail(msg, "证书密码错误", 1) : 0;
}

int getClientHello(const char *pw, char *hello, char *msg)
{
	char s[128];
	int i;

	if (!disk())
		return fail(msg, NODISK, 0);
	i = get("tax", s, 100);
	snprintf(s + i, sizeof s - i, ":%ld", (long)time(NULL));
	for (i = 0; s[i]; i++)
		sprintf(hello + 2 * i, "%02X", (unsigned char)s[i]);
	return 1;
}

int getAuthHello(const char *pw, const char *code, char *auth, char *msg)
{
	unsigned long long h = 14695981039346656037ULL;
	char *s, *c;

	if (!disk())
		return fail(msg, NODISK, 0);
	if (asprintf(&s, "%s:%s", code, pw) < 0)
		return 0;
	for (c = s; *c; c++)
		h = (h ^ (unsigned char)*c) * 1099511628211ULL;
	free(s);
	sprintf(auth, "%016llx", h);
	return 1;
}

void GetRealTaxCode(char *tax, const char *dll)
{
	value("tax", tax);
}

void GetKpNo(char *machine, const char *dll)
{
	value("machine", machine);
}

void GetAreaCode(char *area, const char *dll)
{
	value("area", area);
}

int detectDevice(int type, char *buf)
{
	*buf = 0;
	return disk();
}

int readFpxx(const char *tax, const char *machine, const char *fplx, const char *ksrq, const char *jzrq, char *msg)
{
	char t[100], m[100];

	if (!disk())
		return fail(msg, NODISK, 0);
	get("tax", t, sizeof t);
	get("machine", m, sizeof m);
	if (strcmp(tax, t) || strcmp(machine, m))
		return fail(msg, "税号或机器编号与税盘不符", 0);
	get("fpxx", msg, 5000000);
	return 1;
}
