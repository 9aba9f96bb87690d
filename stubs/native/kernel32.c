/* Stand-in for kernel32.dll, the Windows base API: only the functions the parts call. A handle
   is always closed. */
#include <stdint.h>

int32_t CloseHandle(void *handle)
{
    return 1;
}

/* There is no file-system redirection to turn off or back on. */
int32_t Wow64DisableWow64FsRedirection(void **oldValue)
{
    return 1;
}

int32_t Wow64RevertWow64FsRedirection(void *oldValue)
{
    return 1;
}
