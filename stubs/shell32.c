/* Stand-in for the Windows shell's SHAppBarMessage (SHELL32), which is not here: the taskbar is a
   strip along one edge of the X display's default screen, the edge taken from TASKBAR_EDGE (left,
   top, right or bottom; bottom when unset), its thickness from TASKBAR_SIZE (pixels; 40 when unset).
   It never hides, and like the shell it answers nothing when cbSize is not the structure's size. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int cbSize; void *hWnd; int uCallbackMessage; int uEdge; RECT rc; intptr_t lParam; } APPBARDATA;

unsigned int SHAppBarMessage(int message, APPBARDATA *data) {
    if (data->cbSize != sizeof *data) return 0;
    if (message == 4) return 2; /* ABM_GETSTATE: ABS_ALWAYSONTOP */
    if (message != 5) return 0; /* ABM_GETTASKBARPOS alone is answered */

    Display *display = XOpenDisplay(NULL);
    int width = DisplayWidth(display, DefaultScreen(display));
    int height = DisplayHeight(display, DefaultScreen(display));
    XCloseDisplay(display);

    const char *edge = getenv("TASKBAR_EDGE"), *size = getenv("TASKBAR_SIZE");
    int thickness = size ? atoi(size) : 40;
    RECT bottom = { 0, height - thickness, width, height }, left = { 0, 0, thickness, height };
    RECT top = { 0, 0, width, thickness }, right = { width - thickness, 0, width, height };
    data->uEdge = 3; data->rc = bottom;
    if (edge && !strcmp(edge, "left")) { data->uEdge = 0; data->rc = left; }
    if (edge && !strcmp(edge, "top")) { data->uEdge = 1; data->rc = top; }
    if (edge && !strcmp(edge, "right")) { data->uEdge = 2; data->rc = right; }
    return 1;
}
