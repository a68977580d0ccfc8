/*
 * Stand-in for the modem-control lines of a real serial port, loaded with LD_PRELOAD
 * (see serial-device.sh). A pseudo-terminal has no such lines: the kernel refuses
 * TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC, and Mono's SerialPort.Open() fails on that.
 * When the kernel refuses one of them, this library answers it from lines it keeps itself,
 * wired as a serial loopback plug: RTS shows as CTS, DTR as DSR and CD.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    int *arg = va_arg(args, int *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result != -1 || (errno != ENOTTY && errno != EINVAL))
        return result;
    switch (request) {
    case TIOCMGET:
        *arg = lines;
        if (lines & TIOCM_RTS)
            *arg |= TIOCM_CTS;
        if (lines & TIOCM_DTR)
            *arg |= TIOCM_DSR | TIOCM_CD;
        return 0;
    case TIOCMSET:
        lines = *arg & (TIOCM_RTS | TIOCM_DTR);
        return 0;
    case TIOCMBIS:
        lines |= *arg & (TIOCM_RTS | TIOCM_DTR);
        return 0;
    case TIOCMBIC:
        lines &= ~*arg;
        return 0;
    }
    return result;
}
