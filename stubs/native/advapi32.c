/* Stand-in for advapi32.dll, the Windows security API: only the SID conversions the parts call,
   done for real. Memory handed out is the caller's (malloc). */
#include "sid.h"

int32_t ConvertStringSidToSidA(const char *text, void **sid)
{
    uint8_t buffer[SID_MAX_SIZE];
    size_t length = sid_from_text(text, buffer);

    if (length == 0) {
        *sid = NULL;
        return 0;
    }
    *sid = malloc(length);
    memcpy(*sid, buffer, length);
    return 1;
}

int32_t ConvertSidToStringSidA(const void *sid, char **text)
{
    *text = malloc(SID_TEXT_MAX);
    sid_to_text(sid, *text);
    return 1;
}
