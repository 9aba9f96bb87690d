/*
 * Holds the byte sizes of the notification packet header and decides which command names may be
 * logged.
 */
namespace Quavilor.ValnoRia.Notification.Data
{
    public class ProtocolConstants
    {
        private static readonly string RecvDeviceNotificationEventCommandName = "RecvDeviceNotificationEventCommand";
        private static readonly string RecvRemoveNotificationCommandName = "RecvRemoveNotificationCommand";
        private static readonly string RecvSMPInfoCommandName = "RecvSMPInfoCommand";
        //######################################################################################
        // TOTAL_PACKET_LENGTH(4byte) / KEEP_ZERO_ZERO(2bytes) / JSON_LENGTH(4bytes) / JSON_BODY
        //######################################################################################
        public static readonly int TotalPacketLengthByteCount = 4;
        public static readonly int ZeroOneByteCount = 2;
        public static readonly int JsonLengthByteCount = 4;
        /// <summary>
        /// 4 + 2 + 4 = 10 bytes, so the JSON body starts at offset 10 of a packet.
        /// </summary>
        public static readonly int HeaderByteCount = TotalPacketLengthByteCount + ZeroOneByteCount + JsonLengthByteCount;

        public static readonly int MinimumDataByteCount = 2;
        public static readonly short FixedTypeValue = 1;

        /// <summary>
        /// Returns false only for the three receive command names above. Any other value, including
        /// null, compares unequal to all three and returns true.
        /// </summary>
        public static bool IsPossibleToWriteLog(string cmd)
        {
            if (cmd != RecvDeviceNotificationEventCommandName
                && cmd != RecvSMPInfoCommandName
                && cmd != RecvRemoveNotificationCommandName)
            {
                return true;
            }

            return false;
        }
    }
}
