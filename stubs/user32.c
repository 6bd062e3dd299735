/* Stand-in for the two user32.dll calls that DotNetSDK makes, for Mono on X11.
 * Mono loads this as libuser32.so for DllImport("user32.dll"). A window handle is an X window id.
 * PostMessage sends the X ClientMessage "_SWF_PostMessageAtom" (hwnd, msg, wParam, lParam), which
 * Mono's Windows Forms turns into a Message for that window's WndProc. */
#include <pthread.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;
static int (*previous_handler)(Display *, XErrorEvent *);
static int failed;

static int on_error(Display *d, XErrorEvent *e)
{
	if (d != display)
		return previous_handler ? previous_handler(d, e) : 0;
	failed = 1;
	return 0;
}

/* Opens the shared connection on first use; the caller holds the lock. */
static Display *get_display(void)
{
	if (!display)
		display = XOpenDisplay(NULL);
	return display;
}

static int name_matches(Window w, const char *class_name, const char *window_name)
{
	int match = 1;
	if (class_name) {
		XClassHint hint = { NULL, NULL };
		match = XGetClassHint(display, w, &hint) && hint.res_class && strcmp(hint.res_class, class_name) == 0;
		if (hint.res_name) XFree(hint.res_name);
		if (hint.res_class) XFree(hint.res_class);
	}
	if (match && window_name) {
		char *name = NULL;
		match = XFetchName(display, w, &name) && strcmp(name, window_name) == 0;
		if (name) XFree(name);
	}
	return match;
}

int FindWindow(const char *class_name, const char *window_name)
{
	Window root, parent, *children = NULL, found = 0;
	unsigned int count = 0, i;
	pthread_mutex_lock(&lock);
	if (get_display()) {
		previous_handler = XSetErrorHandler(on_error);
		if (XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count))
			for (i = 0; i < count && !found; i++)
				if (name_matches(children[i], class_name, window_name))
					found = children[i];
		if (children) XFree(children);
		XSync(display, False);
		XSetErrorHandler(previous_handler);
	}
	pthread_mutex_unlock(&lock);
	return (int)found;
}

int PostMessage(void *hwnd, int msg, void *wparam, void *lparam)
{
	XWindowAttributes attributes;
	XEvent event;
	int result = 1;
	if (!hwnd)
		return 1;
	pthread_mutex_lock(&lock);
	if (!get_display()) {
		pthread_mutex_unlock(&lock);
		return 0;
	}
	previous_handler = XSetErrorHandler(on_error);
	failed = 0;
	if (!XGetWindowAttributes(display, (Window)hwnd, &attributes) || failed) {
		result = 0;
	} else {
		memset(&event, 0, sizeof(event));
		event.xclient.type = ClientMessage;
		event.xclient.window = (Window)hwnd;
		event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
		event.xclient.format = 32;
		event.xclient.data.l[0] = (long)hwnd;
		event.xclient.data.l[1] = msg;
		event.xclient.data.l[2] = (long)wparam;
		event.xclient.data.l[3] = (long)lparam;
		XSendEvent(display, (Window)hwnd, False, NoEventMask, &event);
		XSync(display, False);
		result = !failed;
	}
	XSetErrorHandler(previous_handler);
	pthread_mutex_unlock(&lock);
	return result;
}
