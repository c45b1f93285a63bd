/* Stands in for Windows' user32.dll under Mono on Linux: the calls that
   Clutter Cloak's Win32Class makes, done on the X display that Mono's
   Windows Forms draws on. A window handle is the X window id.
   Build: gcc -shared -fPIC -o stubs/libuser32.so stubs/user32.c -lX11 -lpthread */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <poll.h>
#include <pthread.h>
#include <string.h>

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;
typedef struct {
    unsigned int cbSize;
    RECT rcWindow, rcClient;
    unsigned int dwStyle, dwExStyle, dwWindowStatus, cxWindowBorders, cyWindowBorders;
    unsigned short atomWindowType, wCreatorVersion;
} WINDOWINFO;

#define MAX_HOTKEYS 64
#define WM_HOTKEY 0x0312
#define SWP_SHOWWINDOW 0x0040

static struct { int used, id; Window hwnd; KeyCode code; unsigned int mods; } hotkeys[MAX_HOTKEYS];
static Display *dpy;
static Window root;
static Atom post_atom;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int x_error;
static int (*old_handler)(Display *, XErrorEvent *);

static int on_error(Display *d, XErrorEvent *e)
{
    if (d != dpy) return old_handler(d, e);
    x_error = e->error_code;
    return 0;
}

/* Catches the X errors of the requests made between trap() and untrap(). */
static void trap(void)
{
    XSync(dpy, False);
    x_error = 0;
    old_handler = XSetErrorHandler(on_error);
}

static int untrap(void)
{
    XSync(dpy, False);
    XSetErrorHandler(old_handler);
    return x_error;
}

/* Hands a hot key press to its window the way Mono's X11 driver posts a message. */
static void post_hotkey(Window hwnd, int id)
{
    XEvent m;
    memset(&m, 0, sizeof m);
    m.xclient.type = ClientMessage;
    m.xclient.window = hwnd;
    m.xclient.message_type = post_atom;
    m.xclient.format = 32;
    m.xclient.data.l[0] = hwnd;
    m.xclient.data.l[1] = WM_HOTKEY;
    m.xclient.data.l[2] = id;
    trap();
    XSendEvent(dpy, hwnd, False, 0, &m);
    untrap();
}

static void *listen_hotkeys(void *unused)
{
    struct pollfd p = { ConnectionNumber(dpy), POLLIN, 0 };
    XEvent ev;
    int i;
    for (;;) {
        pthread_mutex_lock(&lock);
        while (XPending(dpy)) {
            XNextEvent(dpy, &ev);
            if (ev.type != KeyPress) continue;
            for (i = 0; i < MAX_HOTKEYS; i++)
                if (hotkeys[i].used && hotkeys[i].code == ev.xkey.keycode
                    && hotkeys[i].mods == (ev.xkey.state & (ShiftMask | ControlMask | Mod1Mask | Mod4Mask)))
                    post_hotkey(hotkeys[i].hwnd, hotkeys[i].id);
        }
        pthread_mutex_unlock(&lock);
        poll(&p, 1, 50);
    }
    return unused;
}

/* Takes the lock and opens the display on first use; 0 when there is none. */
static int begin(void)
{
    pthread_t listener;
    pthread_mutex_lock(&lock);
    if (!dpy && (dpy = XOpenDisplay(NULL))) {
        root = DefaultRootWindow(dpy);
        post_atom = XInternAtom(dpy, "_SWF_PostMessageAtom", False);
        pthread_create(&listener, NULL, listen_hotkeys, NULL);
    }
    if (!dpy) pthread_mutex_unlock(&lock);
    return dpy != NULL;
}

static void end(void)
{
    XFlush(dpy);
    pthread_mutex_unlock(&lock);
}

int GetCursorPos(POINT *p)
{
    Window r, c;
    int wx, wy, ok;
    unsigned int mask;
    if (!begin()) return 0;
    ok = XQueryPointer(dpy, root, &r, &c, &p->x, &p->y, &wx, &wy, &mask);
    end();
    return ok;
}

/* The deepest mapped window under the point. */
Window WindowFromPoint(POINT p)
{
    Window w, child;
    int x, y;
    if (!begin()) return 0;
    w = root;
    while (XTranslateCoordinates(dpy, root, w, p.x, p.y, &x, &y, &child) && child != None) w = child;
    end();
    return w;
}

/* The parent window; 0 when that is the root. */
Window GetParent(Window w)
{
    Window r, parent = None, *kids = NULL;
    unsigned int n;
    if (!begin()) return 0;
    trap();
    XQueryTree(dpy, w, &r, &parent, &kids, &n);
    if (untrap() || parent == root) parent = None;
    if (kids) XFree(kids);
    end();
    return parent;
}

int ScreenToClient(Window w, POINT *p)
{
    Window child;
    int ok;
    if (!begin()) return 0;
    trap();
    XTranslateCoordinates(dpy, root, w, p->x, p->y, &p->x, &p->y, &child);
    ok = !untrap();
    end();
    return ok;
}

/* The mapped child that holds the point (in the window's coordinates), the window
   itself when no child does, 0 when the point lies outside it. */
Window ChildWindowFromPointEx(Window w, POINT p, unsigned int flags)
{
    Window r, parent, *kids = NULL, found = None;
    unsigned int n = 0;
    XWindowAttributes a;
    if (!begin()) return 0;
    trap();
    if (XGetWindowAttributes(dpy, w, &a) && p.x >= 0 && p.y >= 0 && p.x < a.width && p.y < a.height) {
        found = w;
        XQueryTree(dpy, w, &r, &parent, &kids, &n);
        while (n-- > 0) /* topmost first */
            if (XGetWindowAttributes(dpy, kids[n], &a) && a.map_state != IsUnmapped
                && p.x >= a.x && p.y >= a.y
                && p.x < a.x + a.width + 2 * a.border_width && p.y < a.y + a.height + 2 * a.border_width) {
                found = kids[n];
                break;
            }
    }
    if (untrap()) found = None;
    if (kids) XFree(kids);
    end();
    return found;
}

/* rcWindow and rcClient in screen coordinates. */
int GetWindowInfo(Window w, WINDOWINFO *wi)
{
    XWindowAttributes a;
    Window child;
    int x, y, ok;
    if (!begin()) return 0;
    trap();
    ok = XGetWindowAttributes(dpy, w, &a) && XTranslateCoordinates(dpy, w, root, 0, 0, &x, &y, &child);
    if (untrap()) ok = 0;
    if (ok) {
        wi->rcClient.left = x;
        wi->rcClient.top = y;
        wi->rcClient.right = x + a.width;
        wi->rcClient.bottom = y + a.height;
        wi->rcWindow.left = x - a.border_width;
        wi->rcWindow.top = y - a.border_width;
        wi->rcWindow.right = wi->rcClient.right + a.border_width;
        wi->rcWindow.bottom = wi->rcClient.bottom + a.border_width;
        wi->cxWindowBorders = wi->cyWindowBorders = a.border_width;
    }
    end();
    return ok;
}

/* Moves, resizes and raises the window's top-level X window; maps it with SWP_SHOWWINDOW. */
int SetWindowPos(int hwnd, int after, int x, int y, int cx, int cy, unsigned int flags)
{
    Window w = (Window)(unsigned int)hwnd, r, parent, *kids;
    unsigned int n;
    int ok;
    if (!begin()) return 0;
    trap();
    while (XQueryTree(dpy, w, &r, &parent, &kids, &n)) {
        if (kids) XFree(kids);
        if (flags & SWP_SHOWWINDOW) XMapWindow(dpy, w);
        if (parent == root || parent == None) break;
        w = parent;
    }
    XMoveResizeWindow(dpy, w, x, y, cx, cy);
    XRaiseWindow(dpy, w);
    ok = !untrap();
    end();
    return ok;
}

static int window_gone(Window w)
{
    XWindowAttributes a;
    trap();
    XGetWindowAttributes(dpy, w, &a);
    return untrap() != 0;
}

/* Grabs the combination on the root window; false when it is registered already
   or another X client holds it. */
int RegisterHotKey(Window hwnd, int id, unsigned int mods, unsigned int vk)
{
    KeySym sym = vk >= 'A' && vk <= 'Z' ? XK_a + (vk - 'A')
               : vk >= '0' && vk <= '9' ? XK_0 + (vk - '0')
               : vk >= 0x70 && vk <= 0x7B ? XK_F1 + (vk - 0x70) : NoSymbol;
    unsigned int xmods = (mods & 1 ? Mod1Mask : 0) | (mods & 2 ? ControlMask : 0)
                       | (mods & 4 ? ShiftMask : 0) | (mods & 8 ? Mod4Mask : 0);
    int i, slot = -1, ok = 0;
    KeyCode code;
    if (!begin()) return 0;
    code = sym == NoSymbol ? 0 : XKeysymToKeycode(dpy, sym);
    for (i = 0; i < MAX_HOTKEYS; i++) {
        if (hotkeys[i].used && window_gone(hotkeys[i].hwnd)) { /* as on Windows, they go with their window */
            XUngrabKey(dpy, hotkeys[i].code, hotkeys[i].mods, root);
            hotkeys[i].used = 0;
        }
        if (!hotkeys[i].used) { if (slot < 0) slot = i; }
        else if (hotkeys[i].code == code && hotkeys[i].mods == xmods) code = 0;
    }
    if (code && slot >= 0) {
        trap();
        XGrabKey(dpy, code, xmods, root, False, GrabModeAsync, GrabModeAsync);
        if (!untrap()) {
            hotkeys[slot].used = 1;
            hotkeys[slot].id = id;
            hotkeys[slot].hwnd = hwnd;
            hotkeys[slot].code = code;
            hotkeys[slot].mods = xmods;
            ok = 1;
        }
    }
    end();
    return ok;
}

int UnregisterHotKey(Window hwnd, int id)
{
    int i, ok = 0;
    if (!begin()) return 0;
    for (i = 0; i < MAX_HOTKEYS && !ok; i++)
        if (hotkeys[i].used && hotkeys[i].hwnd == hwnd && hotkeys[i].id == id) {
            XUngrabKey(dpy, hotkeys[i].code, hotkeys[i].mods, root);
            hotkeys[i].used = 0;
            ok = 1;
        }
    end();
    return ok;
}
