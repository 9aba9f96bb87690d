/* Stand-in for ss_conn_lib.dll, the vendor's USB connectivity stack (port forwarding between the PC
   and a phone on USB): no phone is attached, so the library starts and a stack opens, the device
   list is empty and no device ever opens; calls on device or connection handles fail. */
#include <stdint.h>
#include <stdlib.h>

#define CONN_ERROR_NO_ERROR 0
#define CONN_ERROR_INVALID_HANDLE -5
#define CONN_ERROR_DEVICE_NOT_EXIST -13

typedef struct
{
    uint8_t Type;
    uint8_t Revision;
    uint16_t Size;
} CONN_HEADER;

typedef void (*CONN_NOTIFICATION_CALLBACK)(int32_t category, int32_t type, void *param);

typedef struct
{
    CONN_HEADER Header;
    int32_t bRegister;
    int32_t Category;
    CONN_NOTIFICATION_CALLBACK NotiCallback;
} CONN_NOTIFICATION_PARAM;

typedef struct
{
    CONN_HEADER Header;
    int32_t Operation;
    int32_t IpFamily;
    int32_t Protocol;
    int32_t Port;
    int32_t DynamicPort;
    int32_t ClientPort;
} CONN_CONNECTION_PARAM;

typedef struct
{
    CONN_HEADER Header;
    char Suid[64];
    char ModelName[64];
    char iSerialNumber[64];
    uint16_t UsbVendorId;
    uint16_t UsbProductId;
    char DevicePath[256];
    int32_t State;
    int32_t Id;
    int32_t UsbDeviceSpeed;
    int32_t UsbBulkInMaxPacketSize;
    int32_t UsbBulkOutMaxPacketSize;
} CONN_DEVICE_INFO;

int32_t ConnlibStartup(void)
{
    return CONN_ERROR_NO_ERROR;
}

int32_t ConnlibCleanup(void)
{
    return CONN_ERROR_NO_ERROR;
}

int32_t ConnlibGetDeviceList(CONN_DEVICE_INFO **deviceInfo, int32_t *count)
{
    *deviceInfo = NULL;
    *count = 0;
    return CONN_ERROR_NO_ERROR;
}

int32_t ConnlibGetDeviceListFree(CONN_DEVICE_INFO *deviceInfo)
{
    return CONN_ERROR_NO_ERROR;
}

int32_t ConnlibStackOpen(void **stack)
{
    *stack = malloc(1);
    return CONN_ERROR_NO_ERROR;
}

int32_t ConnlibStackClose(void *stack)
{
    free(stack);
    return CONN_ERROR_NO_ERROR;
}

/* No device is ever attached, so the callback is never called. */
int32_t ConnlibStackRegisterNotification(void *stack, CONN_NOTIFICATION_PARAM *param)
{
    return CONN_ERROR_NO_ERROR;
}

int32_t ConnlibDeviceOpen(void *stack, const char *suid, void **device)
{
    *device = NULL;
    return CONN_ERROR_DEVICE_NOT_EXIST;
}

int32_t ConnlibDeviceClose(void *device)
{
    return CONN_ERROR_INVALID_HANDLE;
}

int32_t ConnlibConnectionOpen(void *device, CONN_CONNECTION_PARAM *param, void **connection)
{
    *connection = NULL;
    return CONN_ERROR_INVALID_HANDLE;
}

int32_t ConnlibConnectionClose(void *connection)
{
    return CONN_ERROR_INVALID_HANDLE;
}
