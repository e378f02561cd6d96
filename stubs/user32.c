/* Stand-in for Windows' user32, for Mono on Linux: only the functions that welbeRex declares.
 * A window is a Unix socket in one shared folder, named by its handle, which is its owner's
 * process id; SendMessage carries the message to the owner and returns its answer. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/un.h>
#include <unistd.h>

#define WINDOW_FOLDER "/tmp/user32-windows"
#define DESKTOP ((void *)1)
#define GW_HWNDNEXT 2
#define GW_CHILD 5
#define WM_GETTEXT 0x000D

struct window_request { unsigned msg; intptr_t wParam, lParam; };

static void window_address(struct sockaddr_un *addr, intptr_t hWnd)
{
    memset(addr, 0, sizeof *addr);
    addr->sun_family = AF_UNIX;
    snprintf(addr->sun_path, sizeof addr->sun_path, WINDOW_FOLDER "/%ld", (long)hWnd);
}

/* Sends one request to the window's owner; returns the connected socket, or -1. */
static int window_send(void *hWnd, unsigned msg, intptr_t wParam, intptr_t lParam)
{
    struct sockaddr_un addr;
    struct window_request request = { msg, wParam, lParam };
    int s = socket(AF_UNIX, SOCK_STREAM, 0);
    window_address(&addr, (intptr_t)hWnd);
    if (s < 0 || connect(s, (struct sockaddr *)&addr, sizeof addr) < 0
        || write(s, &request, sizeof request) != sizeof request) {
        if (s >= 0) close(s);
        return -1;
    }
    return s;
}

intptr_t SendMessage(void *hWnd, unsigned msg, intptr_t wParam, intptr_t lParam)
{
    intptr_t result = 0;
    int s = window_send(hWnd, msg, wParam, lParam);
    if (s < 0) return 0;
    if (read(s, &result, sizeof result) != sizeof result) result = 0;
    close(s);
    return result;
}

int GetWindowText(void *hWnd, char *text, int maxCount)
{
    int length = 0, n, s;
    if (maxCount <= 0) return 0;
    s = window_send(hWnd, WM_GETTEXT, maxCount, 0);
    if (s >= 0) {
        while (length < maxCount - 1 && (n = read(s, text + length, maxCount - 1 - length)) > 0)
            length += n;
        close(s);
    }
    text[length] = '\0';
    return length;
}

/* The window after the given handle, in the folder's numeric order; 0 for none. */
static void *window_after(intptr_t after)
{
    intptr_t next = 0, h;
    struct dirent *entry;
    DIR *folder = opendir(WINDOW_FOLDER);
    if (!folder) return NULL;
    while ((entry = readdir(folder)) != NULL) {
        h = atol(entry->d_name);
        if (h > after && (next == 0 || h < next)) next = h;
    }
    closedir(folder);
    return (void *)next;
}

void *GetDesktopWindow(void) { return DESKTOP; }

void *GetWindow(void *hWnd, unsigned cmd)
{
    if (cmd == GW_CHILD && hWnd == DESKTOP) return window_after(0);
    if (cmd == GW_HWNDNEXT && hWnd != DESKTOP) return window_after((intptr_t)hWnd);
    return NULL;
}

int GetWindowThreadProcessId(void *hWnd, int *processId)
{
    *processId = (int)(intptr_t)hWnd;
    return (int)(intptr_t)hWnd;
}

/* The same name gives the same number, in 0xC000-0xFFFF, in every process. */
unsigned RegisterWindowMessage(const char *name)
{
    unsigned hash = 2166136261u;
    while (*name) hash = (hash ^ (unsigned char)*name++) * 16777619u;
    return 0xC000 + hash % 0x4000;
}

short GetKeyState(int key) { (void)key; return 0; }

/* Mono's forms have no system menu to grey. */
void *GetSystemMenu(void *hWnd, int revert) { (void)hWnd; (void)revert; return NULL; }

int EnableMenuItem(void *menu, unsigned item, unsigned enable) { (void)menu; (void)item; (void)enable; return 0; }
