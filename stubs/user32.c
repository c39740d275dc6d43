/* Stand-in for the two user32.dll calls that find the foreground window's process, which are not
   here: the foreground window is the X input focus, and its process is the pid of the X client that
   owns the window, as the X-Resource extension tells it. */
#include <X11/Xlib.h>
#include <X11/extensions/XRes.h>

static Display *display;

void *GetForegroundWindow(void) {
    Window focus;
    int revert;
    if (!display) display = XOpenDisplay(NULL);
    XGetInputFocus(display, &focus, &revert);
    return (void *)focus;
}

int GetWindowThreadProcessId(void *window, unsigned int *pid) {
    XResClientIdSpec spec = { (XID)window, XRES_CLIENT_ID_PID_MASK };
    long count = 0;
    XResClientIdValue *ids = NULL;
    *pid = 0;
    /* None and PointerRoot belong to no client; XID 0 would ask for every client. */
    if ((XID)window <= PointerRoot) return 0;
    if (!display) display = XOpenDisplay(NULL);
    if (XResQueryClientIds(display, 1, &spec, &count, &ids) != Success) return 0;
    for (long i = 0; i < count; i++)
        if (XResGetClientPid(&ids[i]) > 0) *pid = XResGetClientPid(&ids[i]);
    XResClientIdsDestroy(count, ids);
    return 0;
}
