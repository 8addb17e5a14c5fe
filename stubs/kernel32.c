/* Stand-in for kernel32.dll's GetConsoleWindow, for Mono on Linux with an X server in place of
   Windows' console: loaded with LD_PRELOAD, it returns the X window of the terminal that runs the
   program. xterm's WINDOWID names its outer window, whose only child is the text area that covers
   it; without WINDOWID it returns 0, the root window (the whole screen). */
#include <stdlib.h>
#include <X11/Xlib.h>

extern int _Xdebug;

void *GetConsoleWindow(void)
{
    /* Synchronous X, so that each drawing reaches the screen as GDI's does on Windows. */
    _Xdebug = 1;
    const char *id = getenv("WINDOWID");
    if (id == NULL)
        return 0;
    Window window = strtoul(id, NULL, 0), root, parent, *children = NULL;
    unsigned int count = 0;
    Display *display = XOpenDisplay(NULL);
    if (display != NULL)
    {
        if (XQueryTree(display, window, &root, &parent, &children, &count) && count > 0)
            window = children[0];
        if (children != NULL)
            XFree(children);
        XCloseDisplay(display);
    }
    return (void *)window;
}
