/* Stand-in for iphlpapi.dll, the Windows IP helper API: this machine has the loopback interface
   only, so GetAdaptersInfo lists one loopback adapter (127.0.0.1) and no Wi-Fi Direct adapter. */
#include <stdint.h>
#include <string.h>
#include <time.h>

#define ERROR_SUCCESS 0
#define ERROR_BUFFER_OVERFLOW 111
#define MIB_IF_TYPE_LOOPBACK 24

typedef struct IP_ADDR_STRING {
    struct IP_ADDR_STRING *Next;
    char IpAddress[16];
    char IpMask[16];
    uint32_t Context;
} IP_ADDR_STRING;

typedef struct IP_ADAPTER_INFO {
    struct IP_ADAPTER_INFO *Next;
    uint32_t ComboIndex;
    char AdapterName[256 + 4];
    char Description[128 + 4];
    uint32_t AddressLength;
    uint8_t Address[8];
    uint32_t Index;
    uint32_t Type;
    uint32_t DhcpEnabled;
    IP_ADDR_STRING *CurrentIpAddress;
    IP_ADDR_STRING IpAddressList;
    IP_ADDR_STRING GatewayList;
    IP_ADDR_STRING DhcpServer;
    int32_t HaveWins;
    IP_ADDR_STRING PrimaryWinsServer;
    IP_ADDR_STRING SecondaryWinsServer;
    time_t LeaseObtained;
    time_t LeaseExpires;
} IP_ADAPTER_INFO;

uint32_t GetAdaptersInfo(IP_ADAPTER_INFO *info, uint32_t *size)
{
    if (info == NULL || *size < sizeof(IP_ADAPTER_INFO)) {
        *size = sizeof(IP_ADAPTER_INFO);
        return ERROR_BUFFER_OVERFLOW;
    }
    memset(info, 0, sizeof *info);
    strcpy(info->AdapterName, "lo");
    strcpy(info->Description, "Loopback");
    info->Index = 1;
    info->Type = MIB_IF_TYPE_LOOPBACK;
    strcpy(info->IpAddressList.IpAddress, "127.0.0.1");
    strcpy(info->IpAddressList.IpMask, "255.0.0.0");
    return ERROR_SUCCESS;
}
