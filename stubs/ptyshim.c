/* Stand-in for the modem lines of a serial cable, loaded with LD_PRELOAD.
 * A pty has no modem lines, so the ioctls that get and set them (DTR, RTS, ...) fail with ENOTTY
 * and SerialPort.Open fails. Where the real call fails that way, this shim keeps the lines of each
 * descriptor itself, so the pty behaves like a serial line with modem lines.
 * Build: gcc -shared -fPIC -o stubs/libptyshim.so stubs/ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines[4096];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int ret = real(fd, request, arg);
    if (ret != -1 || errno != ENOTTY || fd < 0 || fd >= 4096)
        return ret;
    int *bits = arg;
    switch (request)
    {
    case TIOCMGET: *bits = lines[fd]; break;
    case TIOCMSET: lines[fd] = *bits; break;
    case TIOCMBIS: lines[fd] |= *bits; break;
    case TIOCMBIC: lines[fd] &= ~*bits; break;
    default: return ret;
    }
    return 0;
}
