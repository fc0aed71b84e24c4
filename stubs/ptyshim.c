/*
 * Preload shim, not a stand-in for any product: lets Mono's SerialPort open a pseudo-terminal
 * (such as a socat pty). Mono sets DTR/RTS on open through the modem-line ioctls, which a pty
 * refuses; on a pty those ioctls succeed here with no lines set. Everything else is passed on.
 * Used as LD_PRELOAD=.../libptyshim.so (see the README).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && (errno == EINVAL || errno == ENOTTY)
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
