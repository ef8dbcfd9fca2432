/*
 * Stand-in for the modem lines of a serial port, on a pseudo-terminal (LD_PRELOAD library).
 *
 * The robot stand-in sits behind a pseudo-terminal, and a pty has no modem lines: the
 * TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC requests that Mono's System.IO.Ports makes on every
 * SerialPort.Open (to set DTR and RTS) fail there with ENOTTY, and Open throws. Preloaded, this
 * library lets those four requests succeed on a pty, keeping the line bits per descriptor so that
 * TIOCMGET gives back what was set. Every other request, and every other device, goes to the real
 * ioctl.
 *
 * Build: gcc -shared -fPIC -o stubs/Robot/ptyshim.so stubs/Robot/ptyshim.c -ldl
 * Use:   LD_PRELOAD=stubs/Robot/ptyshim.so mono program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

#define MAX_FDS 4096

typedef int (*ioctl_fn)(int, unsigned long, ...);

static int line_bits[MAX_FDS];

/* Unix98 pty slaves use majors 136..143; the master side is /dev/ptmx (5, 2). */
static int is_pty(int fd)
{
	struct stat st;
	if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
		return 0;
	unsigned int maj = major(st.st_rdev);
	return (maj >= 136 && maj <= 143) || (maj == 5 && minor(st.st_rdev) == 2);
}

int ioctl(int fd, unsigned long request, ...)
{
	static ioctl_fn real_ioctl;
	va_list ap;
	void *arg;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);

	if (!real_ioctl)
		real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");

	int result = real_ioctl(fd, request, arg);
	if (result == 0 || (errno != ENOTTY && errno != EINVAL))
		return result;

	if (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC)
		return result;
	if (fd < 0 || fd >= MAX_FDS || arg == 0 || !is_pty(fd))
		return result;

	int *bits = (int *)arg;
	switch (request) {
	case TIOCMGET: *bits = line_bits[fd]; break;
	case TIOCMSET: line_bits[fd] = *bits; break;
	case TIOCMBIS: line_bits[fd] |= *bits; break;
	case TIOCMBIC: line_bits[fd] &= ~*bits; break;
	}
	errno = 0;
	return 0;
}
