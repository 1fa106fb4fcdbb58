/*
 * Stand-in for user32.dll under Mono on Linux: only PostMessage, the call the PDA parts and the
 * station stand-in make. Mono's WinForms on X11 takes a ClientMessage of type
 * "_SWF_PostMessageAtom" (data: window, msg, wParam, lParam) as a posted message and hands it to
 * the WndProc of the control whose Handle is that X window.
 */
#include <string.h>
#include <X11/Xlib.h>

static int failed;

static int ignore_error(Display *display, XErrorEvent *error)
{
    (void)display;
    (void)error;
    failed = 1;
    return 0;
}

int PostMessage(int hWnd, int msg, int wParam, int lParam)
{
    static Display *display;
    static Atom atom;
    int (*previous)(Display *, XErrorEvent *);
    XEvent event;
    Status sent;

    if (display == NULL)
    {
        display = XOpenDisplay(NULL);
        if (display == NULL)
            return 0;
        atom = XInternAtom(display, "_SWF_PostMessageAtom", False);
    }

    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = (Window)(unsigned int)hWnd;
    event.xclient.message_type = atom;
    event.xclient.format = 32;
    event.xclient.data.l[0] = (long)(unsigned int)hWnd;
    event.xclient.data.l[1] = msg;
    event.xclient.data.l[2] = wParam;
    event.xclient.data.l[3] = lParam;

    /* A window that no longer exists gives an X error: ignored here, and the post reports false. */
    previous = XSetErrorHandler(ignore_error);
    failed = 0;
    sent = XSendEvent(display, event.xclient.window, False, NoEventMask, &event);
    XSync(display, False);
    XSetErrorHandler(previous);
    return sent != 0 && !failed;
}
