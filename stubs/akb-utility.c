/*
 * Plain stand-in for the running keyboard utility, which is a host program and not part of this
 * project: an X window with the utility's class and title (App.Class, App.Title) that prints each
 * message PostMessage (stubs/user32.c) sends it, e.g. "message 0x8001".
 */
#include <stdio.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

int main(void)
{
    Display *d = XOpenDisplay(NULL);
    XClassHint hint = {"akb-utility", "APPLE_KEYBOARD_BRIDGE"};
    Window window;
    XEvent event;

    if (!d) {
        fprintf(stderr, "cannot open display\n");
        return 1;
    }
    window = XCreateSimpleWindow(d, DefaultRootWindow(d), 0, 0, 1, 1, 0, 0, 0);
    XSetClassHint(d, window, &hint);
    XStoreName(d, window, "Apple Keyboard Bridge");
    XSync(d, False);
    printf("waiting for messages\n");
    fflush(stdout);
    for (;;) {
        XNextEvent(d, &event);
        if (event.type == ClientMessage) {
            printf("message 0x%lx wParam %ld lParam %ld\n", (unsigned long)event.xclient.data.l[0],
                   event.xclient.data.l[1], event.xclient.data.l[2]);
            fflush(stdout);
        }
    }
}
