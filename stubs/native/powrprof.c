/* Stand-in for powrprof.dll, the Windows power-setting notifications: a registration succeeds
   and, as on Windows, a callback recipient is called right after registering with the setting's
   current value; the console display is always on (1), so no change is ever sent later. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define DEVICE_NOTIFY_CALLBACK 2
#define PBT_POWERSETTINGCHANGE 0x8013

typedef struct
{
    uint8_t bytes[16];
} GUID;

typedef uint32_t (*DEVICE_NOTIFY_CALLBACK_ROUTINE)(void *context, uint32_t type, void *setting);

typedef struct
{
    DEVICE_NOTIFY_CALLBACK_ROUTINE Callback;
    void *Context;
} DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS;

typedef struct
{
    GUID PowerSetting;
    uint32_t DataLength;
    uint32_t Data;
} POWERBROADCAST_SETTING;

uint32_t PowerSettingRegisterNotification(const GUID *settingGuid, uint32_t flags, const DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS *recipient, void **registrationHandle)
{
    *registrationHandle = malloc(1);
    if (flags == DEVICE_NOTIFY_CALLBACK)
    {
        POWERBROADCAST_SETTING setting;
        memcpy(&setting.PowerSetting, settingGuid, sizeof(GUID));
        setting.DataLength = sizeof(setting.Data);
        setting.Data = 1;
        recipient->Callback(recipient->Context, PBT_POWERSETTINGCHANGE, &setting);
    }

    return 0;
}

uint32_t PowerSettingUnregisterNotification(void *registrationHandle)
{
    free(registrationHandle);
    return 0;
}
