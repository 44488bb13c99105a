/* Stand-in for the Windows DLL entry points the code declares with DllImport: gdi32 GetDeviceCaps, user32
   FindWindow/SendMessage, shlwapi PathIsNetworkPath/AssocQueryString, mpr WNetGetUniversalName, winspool
   SetDefaultPrinter and the advapi32 calls that load another user's registry hive. WinApi.props builds it and
   maps the DLL names to it with <dllmap>. Windows argument and return conventions; each answers from this
   machine (X11, mounts, MIME associations, CUPS, Mono's file registry) and fails with the Windows error codes
   otherwise. Last errors go to errno, which Mono hands out as Marshal.GetLastWin32Error. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;

static void *sym(const char *lib, const char *name) {
  void *h = dlopen(lib, RTLD_LAZY);
  return h ? dlsym(h, name) : NULL;
}

/* gdi32: LOGPIXELSX (88) / LOGPIXELSY (90) of the display, read as libgdiplus reads it (Xft.dpi, else 96) */
static void *x(const char *name) { return sym("libX11.so.6", name); }

int GetDeviceCaps(void *hdc, int index) {
  void *(*open)(const char *) = x("XOpenDisplay");
  void *dpy = open && hdc && (index == 88 || index == 90) ? open(NULL) : NULL;
  if (!dpy) return 0;
  char *v = ((char *(*)(void *, const char *, const char *))x("XGetDefault"))(dpy, "Xft", "dpi");
  int dpi = v ? (int)(atof(v) + 0.5) : 96;
  ((int (*)(void *))x("XCloseDisplay"))(dpy);
  return dpi;
}

/* user32: the windows of the X display ($DISPLAY), by title (WM_NAME) and class (WM_CLASS) */
typedef struct { char *name, *cls; } ClassHint;

static unsigned long walk(void *dpy, unsigned long w, const char *cls, const char *title, unsigned long target) {
  unsigned long root, parent, *kids = NULL, found = 0;
  unsigned int n = 0;
  char *name = NULL;
  ClassHint hint = { 0 };
  ((int (*)(void *, unsigned long, char **))x("XFetchName"))(dpy, w, &name);
  ((int (*)(void *, unsigned long, ClassHint *))x("XGetClassHint"))(dpy, w, &hint);
  if (target ? w == target
         : (title || cls) && (!title || (name && !strcmp(name, title))) &&
         (!cls || (hint.cls && !strcmp(hint.cls, cls))))
    found = w;
  void (*xfree)(void *) = (void (*)(void *))x("XFree");
  if (name) xfree(name);
  if (hint.name) xfree(hint.name);
  if (hint.cls) xfree(hint.cls);
  if (!found && ((int (*)(void *, unsigned long, unsigned long *, unsigned long *, unsigned long **,
              unsigned int *))x("XQueryTree"))(dpy, w, &root, &parent, &kids, &n))
    for (unsigned int i = 0; i < n && !found; i++) found = walk(dpy, kids[i], cls, title, target);
  if (kids) xfree(kids);
  return found;
}

static int no_exit(void *dpy, void *event) { return 0; } /* a window that vanished meanwhile is no reason to exit */

static unsigned long find_window(const char *cls, const char *title, unsigned long target) {
  void *(*open)(const char *) = x("XOpenDisplay");
  void *dpy = open ? open(NULL) : NULL;
  if (!dpy) return 0;
  void *(*handler)(void *) = x("XSetErrorHandler"), *old = handler(no_exit);
  unsigned long w = walk(dpy, ((unsigned long (*)(void *))x("XDefaultRootWindow"))(dpy), cls, title, target);
  ((int (*)(void *))x("XCloseDisplay"))(dpy);
  handler(old);
  return w;
}

void *FindWindow(const char *lpClassName, const char *lpWindowName) {
  errno = 0;
  return (void *)find_window(lpClassName, lpWindowName, 0);
}

/* Mono's windows take no messages from other processes: an existing window answers 0 (not handled) */
intptr_t SendMessage(void *hWnd, unsigned int msg, uintptr_t wParam, intptr_t lParam) {
  errno = hWnd && find_window(NULL, NULL, (unsigned long)hWnd) ? 0 : 1400; /* ERROR_INVALID_WINDOW_HANDLE */
  return 0;
}

/* The network mount (nfs, cifs, ...) that holds an absolute path: its source, and the length of its mount point */
static char *network_mount(const char *path, size_t *at) {
  static const char *types[] = { "nfs", "nfs4", "cifs", "smb3", "smbfs", "fuse.sshfs", NULL };
  char line[4096], mnt[1024], type[64], src[1024], *best = NULL;
  size_t bestlen = 0;
  FILE *f = fopen("/proc/self/mountinfo", "r");
  while (path && f && fgets(line, sizeof line, f)) {
    char *dash = strstr(line, " - ");
    if (!dash || sscanf(line, "%*s %*s %*s %*s %1023s", mnt) != 1 || sscanf(dash, " - %63s %1023s", type, src) != 2)
      continue;
    size_t n = strlen(mnt);
    if (strncmp(path, mnt, n) || (path[n] && path[n] != '/' && n > 1) || n < bestlen) continue;
    int net = 0;
    for (int i = 0; types[i]; i++) net |= !strcmp(type, types[i]);
    free(best);
    best = net ? strdup(src) : NULL;
    bestlen = n;
  }
  if (f) fclose(f);
  *at = bestlen;
  return best;
}

/* shlwapi */
BOOL PathIsNetworkPath(const char *pszPath) {
  size_t at;
  char *src = network_mount(pszPath, &at);
  BOOL r = src || (pszPath && (!strncmp(pszPath, "\\\\", 2) || !strncmp(pszPath, "//", 2)));
  free(src);
  return r;
}

/* first whitespace-separated field after "key" (or "key=") in the first matching line of a file */
static int lookup(const char *file, const char *section, const char *key, char sep, char *out, size_t size) {
  char line[4096];
  int in = !section, found = 0;
  size_t k = strlen(key);
  FILE *f = fopen(file, "r");
  while (f && !found && fgets(line, sizeof line, f)) {
    line[strcspn(line, "\r\n")] = 0;
    if (line[0] == '[') in = !section || !strcmp(line, section);
    else if (in && !strncasecmp(line, key, k) && line[k] == sep)
      found = snprintf(out, size, "%s", line + k + 1) > 0;
  }
  if (f) fclose(f);
  return found;
}

static int mime_type(const char *ext, char *mime, size_t size) {
  char line[4096];
  int found = 0;
  FILE *f = fopen("/etc/mime.types", "r");
  while (f && !found && fgets(line, sizeof line, f)) {
    char *save, *t = strtok_r(line, " \t\r\n", &save);
    for (char *e = t && *t != '#' ? strtok_r(NULL, " \t\r\n", &save) : NULL; e && !found; e = strtok_r(NULL, " \t\r\n", &save))
      if (!strcasecmp(e, ext)) found = snprintf(mime, size, "%s", t) > 0;
  }
  if (f) fclose(f);
  return found;
}

/* the Exec line of the default application for a MIME type (mimeapps.list, then mimeinfo.cache) */
static int default_exec(const char *mime, char *exec, size_t size) {
  const char *home = getenv("HOME") ? getenv("HOME") : "";
  const char *list[] = { "%s/.config/mimeapps.list", "/etc/xdg/mimeapps.list", "%s/.local/share/applications/mimeapps.list",
               "/usr/share/applications/mimeapps.list", "/usr/share/applications/mimeinfo.cache" };
  char lists[5][512], apps[2][512], ids[1024], desktop[2048];
  for (int l = 0; l < 5; l++) snprintf(lists[l], 512, list[l], home);
  snprintf(apps[0], 512, "%s/.local/share/applications", home);
  snprintf(apps[1], 512, "/usr/share/applications");
  for (int l = 0; l < 5; l++)
    if (lookup(lists[l], l < 4 ? "[Default Applications]" : "[MIME Cache]", mime, '=', ids, sizeof ids))
      for (char *save, *id = strtok_r(ids, ";", &save); id; id = strtok_r(NULL, ";", &save))
        for (int a = 0; a < 2; a++) {
          snprintf(desktop, sizeof desktop, "%s/%s", apps[a], id);
          if (lookup(desktop, "[Desktop Entry]", "Exec", '=', exec, size)) return 1;
        }
  return 0;
}

/* ASSOCSTR_COMMAND (1) for the verb "open", ASSOCSTR_EXECUTABLE (2), ASSOCSTR_FRIENDLYDOCNAME (3) of an extension */
DWORD AssocQueryString(int flags, int str, const WCHAR *pszAssoc, const WCHAR *pszExtra, WCHAR *pszOut, DWORD *pcchOut) {
  char ext[256] = "", verb[64] = "", mime[256], result[2048], *p;
  for (int i = 0; pszAssoc && pszAssoc[i] && i < 255; i++) ext[i] = pszAssoc[i] < 128 ? (char)pszAssoc[i] : '?';
  for (int i = 0; pszExtra && pszExtra[i] && i < 63; i++) verb[i] = pszExtra[i] < 128 ? (char)pszExtra[i] : '?';
  if (str < 1 || str > 3 || !pcchOut) return 0x80070057;     /* E_INVALIDARG */
  if (ext[0] != '.' || !mime_type(ext + 1, mime, sizeof mime)) return 0x80070483; /* ERROR_NO_ASSOCIATION */
  if (str == 3) {
    char xml[512];
    snprintf(xml, sizeof xml, "/usr/share/mime/%s.xml", mime);
    if (!lookup(xml, NULL, "  <comment", '>', result, sizeof result)) return 0x80070483;
    result[strcspn(result, "<")] = 0;
  }
  else {
    if ((verb[0] && strcasecmp(verb, "open")) || !default_exec(mime, result, sizeof result)) return 0x80070483;
    while ((p = strchr(result, '%')) && p[1] && strchr("fFuU", p[1])) p[1] = '1'; /* %f -> %1 */
    if (str == 2) {
      char which[1024], *path = strdup(getenv("PATH") ? getenv("PATH") : ""), *save;
      result[strcspn(result, " ")] = 0;
      for (char *d = strtok_r(path, ":", &save); d && result[0] != '/'; d = strtok_r(NULL, ":", &save))
        if (snprintf(which, sizeof which, "%s/%s", d, result) > 0 && !access(which, X_OK))
          snprintf(result, sizeof result, "%s", which);
      free(path);
    }
  }
  DWORD need = (DWORD)strlen(result) + 1, room = *pcchOut;
  *pcchOut = need;
  if (!pszOut || room < need) return 0x80004003; /* E_POINTER */
  for (DWORD i = 0; i < need; i++) pszOut[i] = (unsigned char)result[i];
  return 0;
}

/* mpr: UNIVERSAL_NAME_INFO (level 1) of a path on a network mount: \\server\share\rest */
DWORD WNetGetUniversalName(const char *lpLocalPath, DWORD dwInfoLevel, void *lpBuffer, DWORD *lpBufferSize) {
  size_t at;
  char unc[4096], *src;
  if (dwInfoLevel != 1) return 124;                 /* ERROR_INVALID_LEVEL */
  if (!(src = network_mount(lpLocalPath, &at))) return 2250;    /* ERROR_NOT_CONNECTED */
  char *share = strstr(src, ":/");                /* nfs server:/export */
  if (share) memmove(share, share + 1, strlen(share));
  snprintf(unc, sizeof unc, "//%s%s", src + strspn(src, "/"), at > 1 ? lpLocalPath + at : lpLocalPath);
  free(src);
  for (char *c = unc; *c; c++) if (*c == '/') *c = '\\';
  DWORD need = (DWORD)(sizeof(char *) + strlen(unc) + 1);
  if (!lpBuffer || *lpBufferSize < need) { *lpBufferSize = need; return 234; } /* ERROR_MORE_DATA */
  *(char **)lpBuffer = strcpy((char *)lpBuffer + sizeof(char *), unc);
  return 0;
}

/* winspool: the CUPS default destination (~/.cups/lpoptions, or /etc/cups/lpoptions for root) */
typedef struct { char *name, *instance; int is_default, num_options; void *options; } CupsDest;

BOOL SetDefaultPrinter(const char *pszPrinter) {
  int (*get)(CupsDest **) = sym("libcups.so.2", "cupsGetDests");
  CupsDest *d = NULL;
  int n = get ? get(&d) : 0, hit = -1, current = -1;
  for (int i = 0; i < n; i++) {
    if (d[i].is_default) current = i;
    if (pszPrinter && *pszPrinter && !strcasecmp(d[i].name, pszPrinter) && !d[i].instance) hit = i;
  }
  if (!pszPrinter || !*pszPrinter) hit = current >= 0 ? current : n > 0 ? 0 : -1;
  if (hit >= 0 && hit != current) {
    for (int i = 0; i < n; i++) d[i].is_default = i == hit;
    ((int (*)(int, CupsDest *))sym("libcups.so.2", "cupsSetDests"))(n, d);
  }
  if (n) ((void (*)(int, CupsDest *))sym("libcups.so.2", "cupsFreeDests"))(n, d);
  errno = hit >= 0 ? 0 : 1801; /* ERROR_INVALID_PRINTER_NAME */
  return hit >= 0;
}

/* advapi32: root holds SeBackupPrivilege (17) and SeRestorePrivilege (18), which the hive calls need enabled */
typedef struct { DWORD low; int32_t high; DWORD attributes; } LuidAndAttributes;
typedef struct { DWORD count; LuidAndAttributes privileges[1]; } TokenPrivileges;
static unsigned enabled;

BOOL OpenProcessToken(void *process, DWORD access, void **token) {
  *token = (void *)(intptr_t)getpid();
  errno = 0;
  return 1;
}

BOOL LookupPrivilegeValue(const char *system, const char *name, DWORD *luid) {
  int v = !name ? 0 : !strcasecmp(name, "SeBackupPrivilege") ? 17 : !strcasecmp(name, "SeRestorePrivilege") ? 18 : 0;
  errno = v ? 0 : 1313; /* ERROR_NO_SUCH_PRIVILEGE */
  if (v) luid[0] = v, luid[1] = 0;
  return v != 0;
}

BOOL AdjustTokenPrivileges(void *token, BOOL disableAll, TokenPrivileges *state, DWORD length, void *previous,
               DWORD *returnLength) {
  int missing = 0;
  if (disableAll) enabled = 0;
  for (DWORD i = 0; !disableAll && state && i < state->count; i++) {
    unsigned bit = 1u << (state->privileges[i].low & 31);
    if (!(state->privileges[i].attributes & 2)) enabled &= ~bit;  /* SE_PRIVILEGE_ENABLED */
    else if (geteuid() == 0) enabled |= bit;
    else missing = 1;
  }
  errno = missing ? 1300 : 0; /* ERROR_NOT_ALL_ASSIGNED */
  return 1;
}

/* A hive here is a directory of Mono's file registry (<home>/.mono/registry/CurrentUser); loading links it
   under HKEY_USERS or HKEY_LOCAL_MACHINE in $MONO_REGISTRY_PATH (default /etc/mono/registry). */
static int hive_link(void *hKey, const char *subKey, char *link, size_t size) {
  uintptr_t k = (uintptr_t)hKey & 0xffffffffu;
  const char *reg = getenv("MONO_REGISTRY_PATH") ? getenv("MONO_REGISTRY_PATH") : "/etc/mono/registry";
  if ((k != 0x80000003 && k != 0x80000002) || !subKey || !*subKey || strchr(subKey, '\\')) return 87;
  if ((enabled & 0x60000) != 0x60000) return 1314;        /* ERROR_PRIVILEGE_NOT_HELD */
  snprintf(link, size, "%s/%s", reg, k == 0x80000003 ? "Users" : "LocalMachine");
  mkdir(reg, 0755), mkdir(link, 0755);
  size_t n = strlen(link);
  snprintf(link + n, size - n, "/%s", subKey);
  for (char *c = link + n; *c; c++) *c = (char)tolower((unsigned char)*c); /* Mono keeps key folders lower case */
  return 0;
}

long RegLoadKey(void *hKey, const char *lpSubKey, const char *lpFile) {
  char link[4096], target[4096];
  struct stat st;
  long r = hive_link(hKey, lpSubKey, link, sizeof link);
  if (r) return r;
  if (!lpFile || (stat(lpFile, &st) && mkdir(lpFile, 0700))) return 3; /* ERROR_PATH_NOT_FOUND; a new file is an empty hive */
  if (!stat(lpFile, &st) && !S_ISDIR(st.st_mode)) return 1009;     /* ERROR_BADDB: not a hive of this registry */
  if (!lstat(link, &st)) return 32;                   /* ERROR_SHARING_VIOLATION: already loaded */
  return realpath(lpFile, target) && !symlink(target, link) ? 0 : 5;   /* ERROR_ACCESS_DENIED */
}

long RegUnLoadKey(void *hKey, const char *lpSubKey) {
  char link[4096];
  struct stat st;
  long r = hive_link(hKey, lpSubKey, link, sizeof link);
  if (r) return r;
  if (lstat(link, &st) || !S_ISLNK(st.st_mode)) return 87;
  return unlink(link) ? 5 : 0;
}
