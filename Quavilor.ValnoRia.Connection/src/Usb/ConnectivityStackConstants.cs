/*
 * Holds buffer lengths and structure revision numbers shared with the native connectivity library.
 * These are compile-time constants, so changing one requires rebuilding every assembly that uses
 * it.
 */
namespace Quavilor.ValnoRia.Connection.Usb
{
    public class ConnectivityStackConstants
    {
        public const int CALLTYPE = 1;

        public const int STACK_UNIQUE_ID_LEN = 64;
        public const int IPV4_ADDR_STR_LEN = 16;
        public const int MAX_LOCALNAME_LEN = 64;
        public const int MAX_ISERIALNUMBER_LEN = 64;
        public const int MAX_DEVICEPATH_LEN = 256;
        public const int TAG_MAX_LEN = 256;

        public const byte CONN_TYPE_DEFAULT = 1;
        public const byte CONN_DEVICE_INFO_REVISION_1 = 1;
        public const byte CONN_DEVICE_INFO_REVISION_2 = 2;
        public const byte CONN_DEVICE_INFO_REVISION_3 = 3;
        public const byte CONN_APP_ATTACHED_REVISION_1 = 1;
        /// <summary>
        /// Matches the revision value that ConnectivityInfo writes as a literal into its header.
        /// </summary>
        public const byte CONN_CONNECTION_PARAM_REVISION_1 = 1;
        public const byte CONN_NOTIFICATION_PARAM_REVISION_1 = 1;
    }
}
