/*
 * Stand-in for the Windows API entry points that Security calls (user32, wtsapi32, advapi32,
 * kernel32), for running its programs and tests under Mono on Linux. It is not Windows: no window
 * of any title exists here, the active console session is always STUB_CONSOLE_SESSION, a session's
 * domain is this machine's host name, and a token is only a number. CreateProcessAsUser does the
 * real work: it starts the program named at the head of the Windows command line, with the rest
 * split into arguments as Windows splits them. Handles of processes are their pids.
 */
#include <errno.h>
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

#define STUB_CONSOLE_SESSION 1
#define WTSDomainName 7

extern char **environ;

typedef struct {
    void *hProcess;
    void *hThread;
    uint32_t dwProcessId;
    uint32_t dwThreadId;
} PROCESS_INFORMATION;

/* user32 */
void *FindWindow(const char *cls, const char *title) { return NULL; }
void *FindWindowA(const char *cls, const char *title) { return NULL; }
void *FindWindowW(const void *cls, const void *title) { return NULL; }
intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }

/* kernel32 and wtsapi32 */
uint32_t WTSGetActiveConsoleSessionId(void) { return STUB_CONSOLE_SESSION; }

int WTSQueryUserToken(uint32_t session, void **token)
{
    *token = (void *)(intptr_t)(session + 1);
    return 1;
}

int WTSQuerySessionInformation(void *server, int session, int info, char **buffer, int *bytes)
{
    char name[256];
    if (info != WTSDomainName || gethostname(name, sizeof name) != 0) {
        *buffer = NULL;
        *bytes = 0;
        return 0;
    }
    name[sizeof name - 1] = 0;
    *buffer = strdup(name);
    *bytes = (int)strlen(name) + 1;
    return 1;
}

void WTSFreeMemory(void *memory) { free(memory); }

int CloseHandle(void *handle) { return 1; }

uint32_t WaitForSingleObject(void *handle, uint32_t ms)
{
    int status;
    waitpid((pid_t)(intptr_t)handle, &status, 0);
    return 0;
}

/* advapi32 */
int DuplicateTokenEx(void *token, uint32_t access, void *attrs, int level, int type, void **newToken)
{
    *newToken = token;
    return 1;
}

/* Splits a command line as Windows does: the program name ends at the closing quote or the first
   blank; in the arguments, quotes group, 2n backslashes before a quote give n and the quote
   groups, 2n+1 give n and a literal quote, other backslashes are literal. */
static char **split_command_line(const char *line)
{
    size_t len = strlen(line);
    char **argv = calloc(len + 2, sizeof(char *));
    char *out = malloc(len + 1);
    const char *p = line;
    int argc = 0;

    while (*p == ' ' || *p == '\t') p++;
    argv[argc++] = out;
    if (*p == '"') {
        for (p++; *p && *p != '"'; ) *out++ = *p++;
        if (*p == '"') p++;
    } else {
        while (*p && *p != ' ' && *p != '\t') *out++ = *p++;
    }
    *out++ = 0;

    for (;;) {
        int quoted = 0;
        while (*p == ' ' || *p == '\t') p++;
        if (!*p) break;
        argv[argc++] = out;
        while (*p && (quoted || (*p != ' ' && *p != '\t'))) {
            size_t slashes = 0;
            while (*p == '\\') { slashes++; p++; }
            if (*p == '"') {
                for (size_t i = 0; i < slashes / 2; i++) *out++ = '\\';
                if (slashes % 2) *out++ = '"';
                else quoted = !quoted;
                p++;
            } else {
                for (size_t i = 0; i < slashes; i++) *out++ = '\\';
                if (*p && (quoted || (*p != ' ' && *p != '\t'))) *out++ = *p++;
            }
        }
        *out++ = 0;
    }
    argv[argc] = NULL;
    return argv;
}

int CreateProcessAsUser(void *token, const char *app, const char *cmdline, void *pattrs, void *tattrs,
                        int inherit, uint32_t flags, void *env, const char *dir, void *startup,
                        PROCESS_INFORMATION *info)
{
    char **argv = split_command_line(cmdline ? cmdline : app);
    const char *prog = app ? app : argv[0];
    pid_t pid;
    /* A program that exists under its own name (Windows paths are plain names here) starts as it
       is; any other is looked up on PATH, as Windows looks beyond the current folder. */
    int err = access(prog, F_OK) == 0 ? posix_spawn(&pid, prog, NULL, NULL, argv, environ)
                                      : posix_spawnp(&pid, prog, NULL, NULL, argv, environ);

    free(argv[0]);
    free(argv);
    memset(info, 0, sizeof *info);
    if (err != 0) {
        errno = err;
        return 0;
    }
    info->hProcess = info->hThread = (void *)(intptr_t)pid;
    info->dwProcessId = info->dwThreadId = (uint32_t)pid;
    return 1;
}
