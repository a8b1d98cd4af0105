/*
 * Stand-in for two things this machine lacks, preloaded into mono (LD_PRELOAD):
 *  - Windows' kernel32 QueryDosDevice, which the MD3 programs use to list COM ports: it answers
 *    non-zero when a file of that name (such as the COM3 link that the MD3 device stand-in
 *    makes) exists in the working directory.
 *  - The modem lines of a real serial port: a pseudo-terminal refuses the TIOCMGET, TIOCMSET,
 *    TIOCMBIS and TIOCMBIC requests that mono's SerialPort.Open makes to set DTR and RTS; here
 *    they succeed with no lines set.
 * The test project builds it: gcc -shared -fPIC -o stubs/libkernel32.so stubs/kernel32.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdint.h>
#include <sys/ioctl.h>
#include <unistd.h>

uint32_t QueryDosDevice(const uint16_t *name, uint16_t *target, uint32_t max)
{
    char path[256];
    size_t i = 0;

    if (name == NULL)
        return 0;
    /* The name comes as UTF-16; COM port names are plain ASCII. */
    for (; name[i] != 0 && i < sizeof(path) - 1; i++)
        path[i] = (char)name[i];
    path[i] = 0;
    return access(path, F_OK) == 0 ? 1 : 0;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *argument;
    int result;

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);
    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, argument);
    if (result == -1 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET && argument != NULL)
            *(int *)argument = 0;
        result = 0;
    }
    return result;
}
