/* Stand-in for the few user32.dll calls of 001_crosshair, for Mono on Linux under X (Xvfb); mapped in through
 * crosshair.exe.config (dllmap). It plays the Windows desktop: each process is shown as one window, whose handle
 * carries the process id and whose client area is the whole X screen. WinEvent hooks are kept per process and
 * their events raised from a thread of this library, as Windows raises them for that process's window: the
 * foreground event once, when the hooked window comes to the front, and the location event every 200 ms while
 * the process lives, as a running game's window keeps being redrawn and moved. The thread ends once no hooked
 * process lives, so that it does not hold up the runtime's shutdown, and the next hook starts it again. Window
 * styles are only stored. Windows delivers an out-of-context hook's events through the message loop of the thread
 * that installed it; the overlay's loop runs on the process's first thread, so a hook installed on another thread
 * gets no events. */
#include <X11/Xlib.h>
#include <errno.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <string.h>
#include <sys/syscall.h>
#include <sys/types.h>
#include <time.h>
#include <unistd.h>

#define PROCESS_WINDOW 0x40000000u /* tag of a process window handle; the low bits hold the process id */
#define EVENT_OBJECT_LOCATIONCHANGE 0x800Bu
#define MAX_HOOKS 64
#define MAX_LONGS 64

typedef void (*WINEVENTPROC)(void *hook, uint32_t event, void *hwnd, int32_t idObject, int32_t idChild,
                             uint32_t thread, uint32_t time);
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;

static struct { WINEVENTPROC proc; uint32_t eventMin, eventMax, pid; int raised, looped; } hooks[MAX_HOOKS];
static struct { void *hwnd; int32_t index, value; } longs[MAX_LONGS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t events;
static int eventsStarted;
static Display *display;

static void *window_of(uint32_t pid) { return (void *)(uintptr_t)(PROCESS_WINDOW | pid); }

static int alive(uint32_t pid) { return kill((pid_t)pid, 0) == 0 || errno == EPERM; }

static uint32_t now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

static void *raise_events(void *unused)
{
    (void)unused;
    for (;;) {
        struct { WINEVENTPROC proc; void *hook; uint32_t event, pid; } due[MAX_HOOKS];
        int n = 0;
        usleep(200000);
        int live = 0;
        pthread_mutex_lock(&lock);
        for (int i = 0; i < MAX_HOOKS; i++) {
            if (!hooks[i].proc || !alive(hooks[i].pid))
                continue;
            live = 1;
            if (!hooks[i].looped)
                continue;
            int moves = hooks[i].eventMin <= EVENT_OBJECT_LOCATIONCHANGE && EVENT_OBJECT_LOCATIONCHANGE <= hooks[i].eventMax;
            if (hooks[i].raised && !moves)
                continue;
            due[n].proc = hooks[i].proc;
            due[n].hook = (void *)(uintptr_t)(i + 1);
            due[n].event = moves ? EVENT_OBJECT_LOCATIONCHANGE : hooks[i].eventMin;
            due[n++].pid = hooks[i].pid;
            hooks[i].raised = 1;
        }
        eventsStarted = live;
        pthread_mutex_unlock(&lock);
        if (!live)
            return NULL;
        /* Called outside the lock, so a callback may unhook. */
        for (int i = 0; i < n; i++)
            due[i].proc(due[i].hook, due[i].event, window_of(due[i].pid), 0, 0, due[i].pid, now_ms());
    }
}

void *SetWinEventHook(uint32_t eventMin, uint32_t eventMax, void *hmod, WINEVENTPROC proc, uint32_t idProcess,
                      uint32_t idThread, uint32_t flags)
{
    (void)hmod; (void)idThread; (void)flags;
    void *handle = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HOOKS && !handle; i++) {
        if (hooks[i].proc)
            continue;
        hooks[i].proc = proc;
        hooks[i].eventMin = eventMin;
        hooks[i].eventMax = eventMax;
        hooks[i].pid = idProcess;
        hooks[i].raised = 0;
        hooks[i].looped = syscall(SYS_gettid) == getpid();
        handle = (void *)(uintptr_t)(i + 1);
    }
    if (handle && !eventsStarted && (eventsStarted = pthread_create(&events, NULL, raise_events, NULL) == 0))
        pthread_detach(events);
    pthread_mutex_unlock(&lock);
    return handle;
}

int UnhookWinEvent(void *hook)
{
    uintptr_t i = (uintptr_t)hook - 1;
    if (i >= MAX_HOOKS)
        return 0;
    pthread_mutex_lock(&lock);
    int was = hooks[i].proc != NULL;
    hooks[i].proc = NULL;
    pthread_mutex_unlock(&lock);
    return was;
}

/* A process window reports its process; any other handle is one of this process's own windows. */
uint32_t GetWindowThreadProcessId(void *hwnd, int32_t *pid)
{
    uintptr_t h = (uintptr_t)hwnd;
    uint32_t id = (h & ~(uintptr_t)(PROCESS_WINDOW - 1)) == PROCESS_WINDOW ? (uint32_t)(h & (PROCESS_WINDOW - 1))
                                                                           : (uint32_t)getpid();
    if (pid)
        *pid = (int32_t)id;
    return id;
}

int GetClientRect(void *hwnd, RECT *rect)
{
    (void)hwnd;
    memset(rect, 0, sizeof *rect);
    pthread_mutex_lock(&lock);
    if (!display)
        display = XOpenDisplay(NULL);
    if (display) {
        rect->right = DisplayWidth(display, DefaultScreen(display));
        rect->bottom = DisplayHeight(display, DefaultScreen(display));
    }
    pthread_mutex_unlock(&lock);
    return display != NULL;
}

/* Client areas start at the screen's corner. */
int ClientToScreen(void *hwnd, POINT *point)
{
    (void)hwnd; (void)point;
    return 1;
}

int32_t GetWindowLong(void *hwnd, int32_t index)
{
    int32_t value = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_LONGS; i++)
        if (longs[i].hwnd == hwnd && longs[i].index == index)
            value = longs[i].value;
    pthread_mutex_unlock(&lock);
    return value;
}

int32_t SetWindowLong(void *hwnd, int32_t index, int32_t value)
{
    int32_t old = 0;
    pthread_mutex_lock(&lock);
    int slot = -1;
    for (int i = 0; i < MAX_LONGS; i++) {
        if (longs[i].hwnd == hwnd && longs[i].index == index) { slot = i; break; }
        if (slot < 0 && !longs[i].hwnd) slot = i;
    }
    if (slot >= 0) {
        old = longs[slot].hwnd == hwnd ? longs[slot].value : 0;
        longs[slot].hwnd = hwnd;
        longs[slot].index = index;
        longs[slot].value = value;
    }
    pthread_mutex_unlock(&lock);
    return old;
}
