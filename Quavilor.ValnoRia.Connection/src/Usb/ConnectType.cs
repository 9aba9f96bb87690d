/*
 * Values shared with the USB connectivity stack: a struct for registering notifications, plus
 * enums for notification categories and types, transport protocols, connection direction and
 * device speed.
 */
namespace Quavilor.ValnoRia.Connection.Usb
{
    public struct CONN_NOTIFICATION_PARAM
    {
        public CONN_HEADER Header;
        public int bRegister;
        public CONN_NOTI_CATEGORY Category;
        public CONN_NOTIFICATION_CALLBACK NotiCallback;
    }

    public enum CONN_NOTI_CATEGORY
    {
        CONN_NOTI_CATEGORY_DEVICE = 1,
        CONN_NOTI_CATEGORY_APP = 2
    };

    public enum CONN_NOTI_TYPE
    {
        CONN_NOTI_TYPE_DEVICEADD = 1,
        CONN_NOTI_TYPE_DEVICEREMOVE = 2,
        CONN_NOTI_TYPE_APPATTACH = 3,
        CONN_NOTI_TYPE_DEVICEATTACH = 4
    };

    public enum CONN_PROTO
    {
        /// <summary>
        /// 6 and 17 are the IP protocol numbers for TCP and UDP.
        /// </summary>
        CONN_PROTO_TCP = 6,
        CONN_PROTO_UDP = 17
    };

    public enum CONN_TYPE
    {
        CONN_LISTEN = 1,
        CONN_CONNECT = 2,
        CONN_BIDIRECTION = 3
    };

    public enum CONN_USB_DEVICE_SPEED
    {
        ConnUsbUnknownSpeed = 0,
        /// <summary>
        /// Unset members count up from 0, so LowSpeed is 1 and SuperSpeed is 4.
        /// </summary>
        ConnUsbLowSpeed,
        ConnUsbFullSpeed,
        ConnUsbHighSpeed,
        ConnUsbSuperSpeed
    };
}
