/*
 * Stand-in for the Win32 calls of Kernel.cs under Mono: User32 PeekMessage and
 * Kernel32 QueryPerformanceCounter/QueryPerformanceFrequency. Jallador.dll.config maps
 * both DLL names to this library. Built by src/Jallador.csproj with gcc.
 */
#include <stdint.h>
#include <time.h>

static unsigned int s_peekCalls = 0;

/* Answers "a message is pending" on every second call, so that Kernel's idle loop
   runs one pass per Application.Idle and the message loop keeps going. */
int PeekMessage(void *msg, void *hWnd, unsigned int filterMin, unsigned int filterMax, unsigned int flags)
{
    return (int)(s_peekCalls++ & 1u);
}

/* The counter in nanoseconds of the monotonic clock. */
int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000;
    return 1;
}
