using System;
using System.Collections.Generic;

namespace Quavilor.ValnoRia.Connection.Usb
{
    /// <summary>
    /// Values are returned by the native library: zero is success, positive values are non-failure
    /// states such as pending or already started, and negative values are errors.
    /// </summary>
    public enum CONN_ERROR
    {
        CONN_ERROR_NO_ERROR                             = 0, /**< Success */
        CONN_ERROR_NOT_READY                            = 1, /**< Function is not executed yet */
        /// <summary>
        /// Pending is not a failure; the real result comes later through the notification callback.
        /// </summary>
        CONN_ERROR_PENDING                              = 2, /**< Function is executed as asynchronous way, so a result will be sent when the result is ready. */
        CONN_ERROR_QUEUE_EMPTY                          = 3, /**< Queue is empty */
        /// <summary>
        /// Positive, so a second start returns a status that a plain "less than zero" check treats
        /// as success.
        /// </summary>
        CONN_ERROR_LIB_ALREADY_STARTED                  = 4, /**< Trying to start a library which is already started */
        /// <summary>
        /// Positive, so a device with no serial string descriptor still passes a "less than zero"
        /// error check.
        /// </summary>
        CONN_ERROR_NOT_EXIST_SERIAL_STRING_DESCRIPTOR   = 5, /**< USB device doesn't have a serial string descriptor */

        CONN_ERROR_FAILURE                              = -1, /**< Uncategorized failure. You can check the log in the case of diagnosis */
        CONN_ERROR_NO_MEMORY                            = -2, /**< Out of resource */
        CONN_ERROR_INVALID_MESSAGE_ID                   = -3, /**< Message doesn't have a valid message type */
        CONN_ERROR_INVALID_PARAMETER                    = -4, /**< NULL or invalid parameter is detected */
        CONN_ERROR_INVALID_HANDLE                       = -5, /**< Invalid handle is given */
        CONN_ERROR_INVALID_VALUE                        = -6, /**< Invalid value is detected */
        CONN_ERROR_TIMEOUT                              = -7, /**< Time is out */
        CONN_ERROR_OPERATION_FAILURE                    = -8, /**< Operation failure is detected in low-level socket handling */
        CONN_ERROR_SOCKET_DISCONNECTED                  = -9, /**< Connection is closed unexpectedly. (i.e, by simply removing WiFi) */
        CONN_ERROR_SOCKET_FAILURE                       = -10, /**< Unexpected socket error is detected. (i.e, send failure, recv failure, accept failure) */
        CONN_ERROR_NOT_EXPECTED_SITUATION               = -11, /**< Not allowed operation is detected (i.e, non-agent try to access in agent limit area) */
        CONN_ERROR_NOT_FOUND                            = -12, /**< Data is not found. (i.e, lookup Unresolved Device Info list/ Resolved Device Info list)  */
        CONN_ERROR_DEVICE_NOT_EXIST                     = -13, /**< Device was not found. (i.e, lookup by conn_getdevice_info) */
        CONN_ERROR_LIB_NOT_STARTED                      = -14, /**< CONN dependent function is called before CONN initialization */
        CONN_ERROR_PORT_ERROR                           = -15, /**< Incorrect port number */
        CONN_ERROR_SOCKET_EXCEPTION                     = -16, /**< Exception error is detected in ConnectProxySocket. */
        CONN_ERROR_NOT_SUPPORT                          = -17, /**< CONN doesn't support the selected feature. */
        CONN_ERROR_VERSION_MISMATCH                     = -18, /**< Requested device has a different version with current system*/
        CONN_ERROR_QUEUE_FULL                           = -19, /**< Queue is full */
        CONN_ERROR_PORT_CLOSED                          = -20, /**< Port is closed */

        CONN_ERROR_LISTEN_SOCKET_OPEN_FAILURE           = -21, /**< Socket open failure in bind. Maybe hidden function which only be executed in Agent. */
        CONN_ERROR_LISTEN_SOCKET_SETOPTION_FAILURE      = -22, /**< Socket set option failure in bind */
        CONN_ERROR_LISTEN_SOCKET_BIND_FAILURE           = -23, /**< Socket bind failure in bind */
        CONN_ERROR_LISTEN_SOCKET_LISTEN_FAILURE         = -24, /**< Socket listen failure in bind */
        CONN_ERROR_PORT_ALREADY_IN_USED                 = -25, /**< Port is already in use */
        CONN_ERROR_TCP_SOCKET_SETOPTION_FAILURE         = -26, /**< Failure in configuration of socket option */
        CONN_ERROR_HANDLE_OPEN_AGAIN                    = -27, /**< Trying to open a handle which is already opened */
        CONN_ERROR_INVALID_IOCTL_CMD                    = -28 /**< Invalid IOCTL command */
    };

    /// <summary>
    /// Values are the IP version numbers themselves, 4 and 6, as the native side expects.
    /// </summary>
    public enum CONN_FAMILY
    {
        CONN_FAMILY_IPv4 = 4,
        CONN_FAMILY_IPv6 = 6
    };

    /// <summary>
    /// Leads every shared structure: one byte for type, one for revision, and a 16-bit size, four
    /// bytes in all.
    /// </summary>
    public struct CONN_HEADER
    {
        public byte Type;
        public byte Revision;
        /// <summary>
        /// Being 16 bits, the size cannot describe a structure larger than 65535 bytes.
        /// </summary>
        public ushort Size;
    };

    /// <summary>
    /// Called from native code; the delegate passed in must stay referenced for as long as the
    /// library can call it, or it may be collected.
    /// </summary>
    public delegate void CONN_NOTIFICATION_CALLBACK(CONN_NOTI_CATEGORY Category, CONN_NOTI_TYPE Type, IntPtr Param);
}
