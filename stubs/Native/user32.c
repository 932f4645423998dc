// Stand-in for the four Windows user32.dll functions NativeWindows.cs imports: one app window ("MelvotraPC", handle 1) with a stored rect.
#include <string.h>

typedef struct { int left, top, right, bottom; } RECT;

enum { APP_WINDOW = 1, SWP_NOSIZE = 0x1, SWP_NOMOVE = 0x2 };
static RECT window = {0, 0, 1920, 1080};

int FindWindow(const char *lpClassName, const char *lpWindowName) {
    (void)lpClassName;
    return lpWindowName && !strcmp(lpWindowName, "MelvotraPC") ? APP_WINDOW : 0;
}

int GetWindowRect(int hwnd, RECT *lpRect) {
    if (hwnd != APP_WINDOW) return 0;
    *lpRect = window;
    return 1;
}

// The window has no frame, so the client area is the whole window, in client coordinates.
int GetClientRect(int hwnd, RECT *lpRect) {
    if (hwnd != APP_WINDOW) return 0;
    *lpRect = (RECT){0, 0, window.right - window.left, window.bottom - window.top};
    return 1;
}

int SetWindowPos(int hwnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags) {
    (void)hWndInsertAfter;
    if (hwnd != APP_WINDOW) return 0;
    int w = window.right - window.left, h = window.bottom - window.top;
    if (!(wFlags & SWP_NOMOVE)) { window.left = x; window.top = y; }
    if (!(wFlags & SWP_NOSIZE)) { w = cx; h = cy; }
    window.right = window.left + w; window.bottom = window.top + h;
    return 1;
}
