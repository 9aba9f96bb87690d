/* Stand-in for user32.dll, the Windows desktop's windows: only the functions the parts call.
   There is no desktop here, so no window is in the foreground, a window has no process and no
   title, and none can be brought to the foreground. */
#include <stddef.h>
#include <stdint.h>

void *GetForegroundWindow(void)
{
    return NULL;
}

int32_t SetForegroundWindow(void *window)
{
    return 0;
}

uint32_t GetWindowThreadProcessId(void *window, uint32_t *processId)
{
    *processId = 0;
    return 0;
}

int32_t GetWindowTextLengthW(void *window)
{
    return 0;
}

int32_t GetWindowTextW(void *window, uint16_t *text, int32_t maxCount)
{
    if (maxCount > 0)
    {
        text[0] = 0;
    }

    return 0;
}
