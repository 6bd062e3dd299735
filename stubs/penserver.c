/* Stand-in for the pen device server: a plain stand-in that lets DotNetSDK run, not a rebuild.
 * It owns a window of the class EposSDK looks for and serves the messages EposSDK posts.
 * From the first client's CONNECT on it plays a script read from standard input, one line at a time:
 *   arrive ID HWID | remove ID | timeout ID | regupdate | point BASE TERMINAL TYPE X Y Z P | sleep MS
 * Lines starting with # and blank lines are skipped. It exits at the end of its input. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <sys/select.h>
#include <sys/time.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include "messages.h"

int PostMessage(void *hwnd, int msg, void *wparam, void *lparam); /* user32.c */

#define MAX 64

static struct { long hwnd, paused, exclusive; } clients[MAX];
static struct { long id, hw_id; } devices[MAX];
static int client_count, device_count, playing;
static long mode = EPOS_MOUSE_MODE, only_client, sleep_until;

static long now_ms(void)
{
	struct timeval now;
	gettimeofday(&now, NULL);
	return now.tv_sec * 1000 + now.tv_usec / 1000;
}

/* Mono's Windows Forms reorders a burst of more than ten messages queued for one thread,
 * so each message is followed by a short pause. */
static void post(long hwnd, int msg, long wparam, long lparam)
{
	PostMessage((void *)hwnd, msg, (void *)wparam, (void *)lparam);
	usleep(1000);
}

static void post_all(int msg, long wparam, long lparam)
{
	int i;
	for (i = 0; i < client_count; i++)
		post(clients[i].hwnd, msg, wparam, lparam);
}

/* Two 16-bit words in one 32-bit int, sign-extended as a Windows LPARAM. */
static long words(long low, long high)
{
	return (int)(unsigned int)((low & 0xFFFF) | (high & 0xFFFF) << 16);
}

static int find_client(long hwnd)
{
	int i;
	for (i = 0; i < client_count; i++)
		if (clients[i].hwnd == hwnd)
			return i;
	return -1;
}

static int find_device(long id)
{
	int i;
	for (i = 0; i < device_count; i++)
		if (devices[i].id == id)
			return i;
	return -1;
}

static void serve(int msg, long client, long arg)
{
	int c = find_client(client), i;
	switch (msg) {
	case EPOSMSG_CONNECT:
		if (c < 0 && client_count < MAX) {
			memset(&clients[client_count], 0, sizeof(clients[0]));
			clients[client_count++].hwnd = client;
		}
		playing = 1;
		break;
	case EPOSMSG_DISCONNECT:
		if (c >= 0)
			clients[c] = clients[--client_count];
		if (only_client == client)
			only_client = 0;
		break;
	case EPOSMSG_DEVICECOUNT:
		post(client, GET_DEVICECOUNT_MESSAGE, device_count, 0);
		break;
	case EPOSMSG_GET_HW_ID:
		if (arg >= 0 && arg < device_count)
			post(client, EPOSMSG_GET_HW_ID, 0, devices[arg].hw_id);
		break;
	case EPOSMSG_GET_DEVICE_MODE:
		post(client, GET_DEVICE_MODE, mode, 0);
		break;
	case EPOSMSG_SET_DEVICE_MODE:
		mode = arg;
		for (i = 0; i < device_count; i++)
			post_all(mode == EPOS_PEN_MODE ? EPOSMSG_SET_PEN_MODE : EPOSMSG_SET_MOUSE_MODE, 0, devices[i].id);
		break;
	case EPOSMSG_SCAN_DEVICES:
		for (i = 0; i < device_count; i++)
			post(client, EPOSMSG_DEVICECHANGE, 3, devices[i].id);
		break;
	case EPOSMSG_PAUSE:
		if (c >= 0)
			clients[c].paused = arg;
		break;
	case EPOSMSG_SENDMEONLY:
		if (arg)
			only_client = client;
		else if (only_client == client)
			only_client = 0;
		break;
	case EPOSMSG_EXCLUSIVE_MODE:
		if (c >= 0)
			clients[c].exclusive = arg;
		break;
	}
}

static void device_gone(long id, long change)
{
	int d = find_device(id);
	if (d >= 0)
		devices[d] = devices[--device_count];
	post_all(EPOSMSG_DEVICECHANGE, change, id);
}

static void play(const char *line)
{
	long a, b, type, x, y, z, p;
	int i;
	if (sscanf(line, "arrive %ld %ld", &a, &b) == 2 && device_count < MAX) {
		devices[device_count].id = a;
		devices[device_count++].hw_id = b;
		post_all(EPOSMSG_DEVICECHANGE, 1, a);
	} else if (sscanf(line, "remove %ld", &a) == 1) {
		device_gone(a, 2);
	} else if (sscanf(line, "timeout %ld", &a) == 1) {
		device_gone(a, 4);
	} else if (strncmp(line, "regupdate", 9) == 0) {
		post_all(EPOSMSG_REG_UPDATE, 0, 0);
	} else if (sscanf(line, "point %ld %ld %ld %ld %ld %ld %ld", &a, &b, &type, &x, &y, &z, &p) == 7) {
		for (i = 0; i < client_count; i++) {
			if (clients[i].paused || (only_client && clients[i].hwnd != only_client))
				continue;
			post(clients[i].hwnd, EPOSMSG_POINT_X_Y, 0, words(x, y));
			post(clients[i].hwnd, EPOSMSG_POINT_Z_P, 0, words(z, p));
			post(clients[i].hwnd, EPOSMSG_POINT_TYPE, words(a, b), words(0, type));
		}
	} else if (sscanf(line, "sleep %ld", &a) == 1) {
		sleep_until = now_ms() + a;
	} else if (line[0] && line[0] != '#') {
		fprintf(stderr, "penserver: unknown line: %s\n", line);
	}
}

/* Milliseconds left of the script's sleep, 0 when it is not sleeping. */
static long sleep_left(void)
{
	long left = sleep_until - now_ms();
	return left > 0 ? left : 0;
}

int main(void)
{
	Display *display = XOpenDisplay(NULL);
	XClassHint hint = { "penserver", SERAPPNAME };
	char script[8192], *end;
	size_t length = 0;
	int at_end = 0;
	Window window;
	Atom post_atom;
	XEvent event;

	if (!display) {
		fprintf(stderr, "penserver: cannot open the X display\n");
		return 1;
	}
	window = XCreateSimpleWindow(display, DefaultRootWindow(display), 0, 0, 1, 1, 0, 0, 0);
	XSetClassHint(display, window, &hint);
	post_atom = XInternAtom(display, "_SWF_PostMessageAtom", False);
	XFlush(display);

	for (;;) {
		fd_set readable;
		struct timeval wait;
		long left;
		int reading, pending;

		/* Play each whole line received, until one of them is a sleep. */
		while (playing && !sleep_left() && (end = memchr(script, '\n', length))) {
			*end = 0;
			play(script);
			length -= end + 1 - script;
			memmove(script, end + 1, length);
		}
		left = sleep_left();
		if (at_end && !left)
			break;
		reading = playing && !left && !at_end;
		pending = XPending(display);
		wait.tv_sec = pending ? 0 : left / 1000;
		wait.tv_usec = pending ? 0 : left % 1000 * 1000;
		FD_ZERO(&readable);
		FD_SET(ConnectionNumber(display), &readable);
		if (reading)
			FD_SET(0, &readable);
		select(ConnectionNumber(display) + 1, &readable, NULL, NULL, pending || left ? &wait : NULL);
		if (reading && FD_ISSET(0, &readable)) {
			ssize_t n = read(0, script + length, sizeof(script) - 1 - length);
			if (n > 0) {
				length += n;
				continue;
			}
			at_end = 1;
			script[length++] = '\n';
			continue;
		}
		while (XPending(display)) {
			XNextEvent(display, &event);
			if (event.type == ClientMessage && event.xclient.message_type == post_atom)
				serve((int)event.xclient.data.l[1], event.xclient.data.l[2], event.xclient.data.l[3]);
		}
	}
	XDestroyWindow(display, window);
	XCloseDisplay(display);
	return 0;
}
