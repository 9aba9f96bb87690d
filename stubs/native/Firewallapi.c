/* Stand-in for Firewallapi.dll, the Windows firewall's network-isolation API: the app containers
   exempt from the loopback restriction are kept as a list of SIDs, one "S-1-..." line each, in
   LoopbackExemptions.txt in the app data folder (PROGRAM_DATA_DIR, or .program-data in the home
   folder), so every process sees the same list. */
#include "data_folder.h"
#include "sid.h"

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define LIST_FILE_NAME "LoopbackExemptions.txt"

typedef struct {
    void *Sid;
    uint32_t Attributes;
} SID_AND_ATTRIBUTES;

/* Hands out the exempt SIDs; the array and the SIDs are the caller's (malloc). */
uint32_t NetworkIsolationGetAppContainerConfig(uint32_t *count, SID_AND_ATTRIBUTES **sids)
{
    char path[4096];
    char line[SID_TEXT_MAX];
    uint8_t sid[SID_MAX_SIZE];
    size_t length;
    SID_AND_ATTRIBUTES *list = NULL;
    uint32_t found = 0;
    FILE *file;

    data_path(path, sizeof path, LIST_FILE_NAME);
    file = fopen(path, "r");
    if (file != NULL) {
        while (fgets(line, sizeof line, file) != NULL) {
            line[strcspn(line, "\r\n")] = '\0';
            length = sid_from_text(line, sid);
            if (length == 0)
                continue;
            list = realloc(list, (found + 1) * sizeof *list);
            list[found].Sid = malloc(length);
            memcpy(list[found].Sid, sid, length);
            list[found].Attributes = 0;
            found++;
        }
        fclose(file);
    }
    *count = found;
    *sids = list;
    return ERROR_SUCCESS;
}

/* Replaces the whole list with the given SIDs. */
uint32_t NetworkIsolationSetAppContainerConfig(uint32_t count, const SID_AND_ATTRIBUTES *sids)
{
    char path[4096];
    char text[SID_TEXT_MAX];
    uint32_t i;
    FILE *file;

    for (i = 0; i < count; i++) {
        if (sids[i].Sid == NULL)
            return ERROR_INVALID_PARAMETER;
    }
    data_path(path, sizeof path, LIST_FILE_NAME);
    file = fopen(path, "w");
    if (file == NULL)
        return ERROR_INVALID_PARAMETER;
    for (i = 0; i < count; i++) {
        sid_to_text(sids[i].Sid, text);
        fprintf(file, "%s\n", text);
    }
    fclose(file);
    return ERROR_SUCCESS;
}

void NetworkIsolationFreeAppContainers(void *appContainers)
{
    free(appContainers);
}
