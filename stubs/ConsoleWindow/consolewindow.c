/*
 * Stands in for the Windows console-window calls, kernel32's GetConsoleWindow and user32's
 * ShowWindow, which Mono does not have. Off Windows a console program has no window of its own:
 * GetConsoleWindow gives none, and ShowWindow reports that nothing was shown.
 * Built as libconsolewindow.so beside the program; the program's config maps the two calls here.
 */
#include <stddef.h>

void *GetConsoleWindow(void)
{
    return NULL;
}

int ShowWindow(void *hWnd, unsigned int nCmdShow)
{
    (void)hWnd;
    (void)nCmdShow;
    return 0;
}
