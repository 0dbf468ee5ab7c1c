/*
 * Stand-in for the two user32.dll calls the editor makes (Module1), for machines that are not
 * Windows. Built as libuser32.so beside akbcf.exe, which Mono loads for "user32.dll".
 * A window is a top-level X window: FindWindow matches its class (WM_CLASS) and title (WM_NAME),
 * and PostMessage sends it a ClientMessage carrying the message and both parameters.
 */
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

static Display *display;

static Display *open_display(void)
{
    if (!display)
        display = XOpenDisplay(NULL);
    return display;
}

intptr_t FindWindow(const char *class_name, const char *title)
{
    Display *d = open_display();
    Window root, parent, *children, found = 0;
    unsigned int count, i;

    if (!d || !XQueryTree(d, DefaultRootWindow(d), &root, &parent, &children, &count))
        return 0;
    for (i = 0; i < count && !found; i++) {
        XClassHint hint = {NULL, NULL};
        char *name = NULL;
        int class_matches, title_matches;

        XGetClassHint(d, children[i], &hint);
        XFetchName(d, children[i], &name);
        class_matches = !class_name || (hint.res_class && strcmp(hint.res_class, class_name) == 0);
        title_matches = !title || (name && strcmp(name, title) == 0);
        if (class_matches && title_matches)
            found = children[i];
        if (hint.res_name) XFree(hint.res_name);
        if (hint.res_class) XFree(hint.res_class);
        if (name) XFree(name);
    }
    if (children) XFree(children);
    return (intptr_t)found;
}

int PostMessage(intptr_t window, unsigned int message, intptr_t wparam, intptr_t lparam)
{
    Display *d = open_display();
    XEvent event;

    if (!d || !window)
        return 0;
    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = (Window)window;
    event.xclient.message_type = XInternAtom(d, "USER32_MESSAGE", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = message;
    event.xclient.data.l[1] = wparam;
    event.xclient.data.l[2] = lparam;
    if (!XSendEvent(d, (Window)window, False, NoEventMask, &event))
        return 0;
    XFlush(d);
    return 1;
}
