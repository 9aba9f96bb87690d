/* The app data folder of the native stand-ins that keep state in files: PROGRAM_DATA_DIR, or
   .program-data in the home folder, as for the managed stand-ins. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* Writes the path of the named file in the app data folder, which is made if missing. */
static inline void data_path(char *path, size_t size, const char *name)
{
    const char *folder = getenv("PROGRAM_DATA_DIR");

    if (folder != NULL && folder[0] != '\0') {
        snprintf(path, size, "%s", folder);
    } else {
        snprintf(path, size, "%s/.program-data", getenv("HOME"));
    }
    mkdir(path, 0777);
    snprintf(path + strlen(path), size - strlen(path), "/%s", name);
}
