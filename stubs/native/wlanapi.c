/* Stand-in for wlanapi.dll, the Windows Native Wifi API, with one Wi-Fi adapter (a device) of one
   interface. Its state lives in the app data folder (PROGRAM_DATA_DIR, or .program-data in the
   home folder), so every process sees the same adapter: the stored profiles, one name a line in
   WiFiProfiles.txt; the joined network's name in WiFiConnection.txt; the radio state, "On" or
   "Off", in WiFiRadio.txt (on while there is none). A connect with a stored profile joins at once
   while the radio is on; no network is reached. Strings are UTF-16 (WCHAR), kept as UTF-8. */
#include <iconv.h>
#include <stdint.h>
#include "data_folder.h"

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_SUPPORTED 50
#define ERROR_NOT_FOUND 1168
#define ERROR_INVALID_STATE 5023
#define ERROR_NDIS_DOT11_POWER_STATE_INVALID 0x80342002u

#define STATE_CONNECTED 1
#define STATE_DISCONNECTED 4
#define OPCODE_RADIO_STATE 4
#define OPCODE_INTERFACE_STATE 6
#define OPCODE_CURRENT_CONNECTION 7
#define RADIO_ON 1
#define RADIO_OFF 2
#define NAME_LENGTH 256
#define TEXT_SIZE (NAME_LENGTH * 3)

#define PROFILES_FILE "WiFiProfiles.txt"
#define CONNECTION_FILE "WiFiConnection.txt"
#define RADIO_FILE "WiFiRadio.txt"

typedef uint16_t WCHAR;

typedef struct {
    uint32_t Data1;
    uint16_t Data2;
    uint16_t Data3;
    uint8_t Data4[8];
} GUID;

typedef struct {
    GUID InterfaceGuid;
    WCHAR strInterfaceDescription[NAME_LENGTH];
    int32_t isState;
} WLAN_INTERFACE_INFO;

typedef struct {
    uint32_t dwNumberOfItems;
    uint32_t dwIndex;
    WLAN_INTERFACE_INFO InterfaceInfo[1];
} WLAN_INTERFACE_INFO_LIST;

typedef struct {
    uint32_t dwPhyIndex;
    int32_t dot11SoftwareRadioState;
    int32_t dot11HardwareRadioState;
} WLAN_PHY_RADIO_STATE;

typedef struct {
    uint32_t dwNumberOfPhys;
    WLAN_PHY_RADIO_STATE PhyRadioState[64];
} WLAN_RADIO_STATE;

/* The leading members of the connection attributes; association and security are not kept. */
typedef struct {
    int32_t isState;
    int32_t wlanConnectionMode;
    WCHAR strProfileName[NAME_LENGTH];
} WLAN_CONNECTION_ATTRIBUTES;

typedef struct {
    int32_t wlanConnectionMode;
    const WCHAR *strProfile;
    void *pDot11Ssid;
    void *pDesiredBssidList;
    int32_t dot11BssType;
    uint32_t dwFlags;
} WLAN_CONNECTION_PARAMETERS;

static const GUID interface_guid = { 0x6f1c2a3e, 0x4b5d, 0x4c6e, { 0x8f, 0x90, 0xa1, 0xb2, 0xc3, 0xd4, 0xe5, 0xf6 } };

/* The file's first line; empty when there is no file. */
static void read_text(const char *name, char *text, size_t size)
{
    char path[4096];
    FILE *file;

    text[0] = '\0';
    data_path(path, sizeof path, name);
    file = fopen(path, "r");
    if (file == NULL)
        return;
    if (fgets(text, size, file) == NULL)
        text[0] = '\0';
    text[strcspn(text, "\r\n")] = '\0';
    fclose(file);
}

/* Replaces the file whole, so a reader never sees it half written; NULL deletes it. */
static void write_text(const char *name, const char *text)
{
    char path[4096];
    char temporary[4110];
    FILE *file;

    data_path(path, sizeof path, name);
    if (text == NULL) {
        remove(path);
        return;
    }
    snprintf(temporary, sizeof temporary, "%s.new", path);
    file = fopen(temporary, "w");
    if (file == NULL)
        return;
    fputs(text, file);
    fclose(file);
    rename(temporary, path);
}

static void convert(const char *to, const char *from, const char *in, size_t in_size, char *out, size_t out_size)
{
    iconv_t converter = iconv_open(to, from);
    char *in_next = (char *)in;
    char *out_next = out;
    size_t out_left = out_size - sizeof(WCHAR);

    memset(out, 0, out_size);
    iconv(converter, &in_next, &in_size, &out_next, &out_left);
    iconv_close(converter);
}

static void to_text(const WCHAR *value, char *text, size_t size)
{
    size_t length = 0;

    while (value[length] != 0)
        length++;
    convert("UTF-8", "UTF-16LE", (const char *)value, length * sizeof(WCHAR), text, size);
}

static void to_wide(const char *text, WCHAR *value)
{
    convert("UTF-16LE", "UTF-8", text, strlen(text), (char *)value, NAME_LENGTH * sizeof(WCHAR));
}

static int radio_on(void)
{
    char state[8];

    read_text(RADIO_FILE, state, sizeof state);
    return strcmp(state, "Off") != 0;
}

/* The stored profile names, each followed by a line break. */
static char *read_profiles(void)
{
    char path[4096];
    char line[TEXT_SIZE];
    char *profiles = calloc(1, 1);
    FILE *file;

    data_path(path, sizeof path, PROFILES_FILE);
    file = fopen(path, "r");
    if (file == NULL)
        return profiles;
    while (fgets(line, sizeof line, file) != NULL) {
        profiles = realloc(profiles, strlen(profiles) + strlen(line) + 1);
        strcat(profiles, line);
    }
    fclose(file);
    return profiles;
}

/* Where the name's line starts in the profiles, or NULL. */
static char *find_profile(char *profiles, const char *name)
{
    size_t length = strlen(name);
    char *line;

    for (line = profiles; *line != '\0'; line = strchr(line, '\n') + 1) {
        if (strncmp(line, name, length) == 0 && line[length] == '\n')
            return line;
    }
    return NULL;
}

uint32_t WlanOpenHandle(uint32_t clientVersion, void *reserved, uint32_t *negotiatedVersion, void **clientHandle)
{
    *negotiatedVersion = clientVersion;
    *clientHandle = malloc(1);
    return ERROR_SUCCESS;
}

uint32_t WlanCloseHandle(void *clientHandle, void *reserved)
{
    free(clientHandle);
    return ERROR_SUCCESS;
}

void WlanFreeMemory(void *memory)
{
    free(memory);
}

static int32_t interface_state(void)
{
    char name[TEXT_SIZE];

    read_text(CONNECTION_FILE, name, sizeof name);
    return name[0] != '\0' ? STATE_CONNECTED : STATE_DISCONNECTED;
}

uint32_t WlanEnumInterfaces(void *clientHandle, void *reserved, WLAN_INTERFACE_INFO_LIST **interfaceList)
{
    WLAN_INTERFACE_INFO_LIST *list = calloc(1, sizeof *list);

    list->dwNumberOfItems = 1;
    list->InterfaceInfo[0].InterfaceGuid = interface_guid;
    to_wide("Wi-Fi adapter", list->InterfaceInfo[0].strInterfaceDescription);
    list->InterfaceInfo[0].isState = interface_state();
    *interfaceList = list;
    return ERROR_SUCCESS;
}

/* The value type (optional) is not given. */
uint32_t WlanQueryInterface(void *clientHandle, const GUID *interfaceGuid, int32_t opCode, void *reserved, uint32_t *dataSize, void **data, int32_t *opcodeValueType)
{
    char name[TEXT_SIZE];

    if (opCode == OPCODE_RADIO_STATE) {
        WLAN_RADIO_STATE *state = calloc(1, sizeof *state);

        state->dwNumberOfPhys = 1;
        state->PhyRadioState[0].dot11SoftwareRadioState = radio_on() ? RADIO_ON : RADIO_OFF;
        state->PhyRadioState[0].dot11HardwareRadioState = RADIO_ON;
        *dataSize = sizeof *state;
        *data = state;
    } else if (opCode == OPCODE_INTERFACE_STATE) {
        int32_t *state = malloc(sizeof *state);

        *state = interface_state();
        *dataSize = sizeof *state;
        *data = state;
    } else if (opCode == OPCODE_CURRENT_CONNECTION) {
        WLAN_CONNECTION_ATTRIBUTES *attributes;

        read_text(CONNECTION_FILE, name, sizeof name);
        if (name[0] == '\0')
            return ERROR_INVALID_STATE;
        attributes = calloc(1, sizeof *attributes);
        attributes->isState = STATE_CONNECTED;
        to_wide(name, attributes->strProfileName);
        *dataSize = sizeof *attributes;
        *data = attributes;
    } else {
        return ERROR_NOT_SUPPORTED;
    }
    return ERROR_SUCCESS;
}

/* Sets the software radio state; turning the radio off leaves the joined network. */
uint32_t WlanSetInterface(void *clientHandle, const GUID *interfaceGuid, int32_t opCode, uint32_t dataSize, const void *data, void *reserved)
{
    const WLAN_PHY_RADIO_STATE *state = data;

    if (opCode != OPCODE_RADIO_STATE)
        return ERROR_NOT_SUPPORTED;
    if (state->dot11SoftwareRadioState == RADIO_OFF) {
        write_text(RADIO_FILE, "Off");
        write_text(CONNECTION_FILE, NULL);
    } else {
        write_text(RADIO_FILE, "On");
    }
    return ERROR_SUCCESS;
}

/* The profile's XML gives the name with its markup characters escaped. */
static void unescape_xml(char *text)
{
    static const char *entities[][2] = { { "&lt;", "<" }, { "&gt;", ">" }, { "&quot;", "\"" }, { "&apos;", "'" }, { "&amp;", "&" } };
    char *out = text;
    size_t i;

    while (*text != '\0') {
        for (i = 0; i < 5 && strncmp(text, entities[i][0], strlen(entities[i][0])) != 0; i++)
            ;
        if (i < 5) {
            *out++ = entities[i][1][0];
            text += strlen(entities[i][0]);
        } else {
            *out++ = *text++;
        }
    }
    *out = '\0';
}

/* Stores the profile under the name its XML gives; one of the same name is replaced. */
uint32_t WlanSetProfile(void *clientHandle, const GUID *interfaceGuid, uint32_t flags, const WCHAR *profileXml, const WCHAR *allUserProfileSecurity, int32_t overwrite, void *reserved, uint32_t *reasonCode)
{
    size_t length = 0;
    char *xml;
    char *name;
    char *end;
    char *profiles;

    while (profileXml[length] != 0)
        length++;
    xml = malloc(length * 3 + sizeof(WCHAR));
    to_text(profileXml, xml, length * 3 + sizeof(WCHAR));
    name = strstr(xml, "<name>");
    end = name != NULL ? strstr(name, "</name>") : NULL;
    if (end == NULL) {
        free(xml);
        return ERROR_INVALID_PARAMETER;
    }
    name += strlen("<name>");
    *end = '\0';
    unescape_xml(name);
    profiles = read_profiles();
    if (find_profile(profiles, name) == NULL) {
        profiles = realloc(profiles, strlen(profiles) + strlen(name) + 2);
        strcat(strcat(profiles, name), "\n");
        write_text(PROFILES_FILE, profiles);
    }
    free(profiles);
    free(xml);
    *reasonCode = 0;
    return ERROR_SUCCESS;
}

/* Joins the network of a stored profile at once. */
uint32_t WlanConnect(void *clientHandle, const GUID *interfaceGuid, const WLAN_CONNECTION_PARAMETERS *connectionParameters, void *reserved)
{
    char name[TEXT_SIZE];
    char *profiles;
    int found;

    if (!radio_on())
        return ERROR_NDIS_DOT11_POWER_STATE_INVALID;
    to_text(connectionParameters->strProfile, name, sizeof name);
    profiles = read_profiles();
    found = find_profile(profiles, name) != NULL;
    free(profiles);
    if (!found)
        return ERROR_NOT_FOUND;
    write_text(CONNECTION_FILE, name);
    return ERROR_SUCCESS;
}

/* Deleting the joined network's profile leaves that network. */
uint32_t WlanDeleteProfile(void *clientHandle, const GUID *interfaceGuid, const WCHAR *profileName, void *reserved)
{
    char name[TEXT_SIZE];
    char joined[TEXT_SIZE];
    char *profiles;
    char *line;

    to_text(profileName, name, sizeof name);
    profiles = read_profiles();
    line = find_profile(profiles, name);
    if (line == NULL) {
        free(profiles);
        return ERROR_NOT_FOUND;
    }
    memmove(line, line + strlen(name) + 1, strlen(line + strlen(name) + 1) + 1);
    write_text(PROFILES_FILE, profiles);
    free(profiles);
    read_text(CONNECTION_FILE, joined, sizeof joined);
    if (strcmp(joined, name) == 0)
        write_text(CONNECTION_FILE, NULL);
    return ERROR_SUCCESS;
}
