/* Stand-in for Bthprops.cpl, the Windows Bluetooth API: the PC has no Bluetooth radio, so no
   radio is found and every call on a radio handle fails. */
#include <stdint.h>

#define ERROR_INVALID_HANDLE 6

void *BluetoothFindFirstRadio(const void *params, void **radio)
{
    *radio = 0;
    return 0;
}

uint32_t BluetoothGetRadioInfo(void *radio, void *info)
{
    return ERROR_INVALID_HANDLE;
}

int32_t BluetoothEnableDiscovery(void *radio, int32_t enabled)
{
    return 0;
}

int32_t BluetoothFindRadioClose(void *find)
{
    return 0;
}
