/*
 * Process-wide logger that prefixes messages with the calling file, member and line, and sends
 * them to an EventLogger under one lock. Start records a channel name and opens the logger. Stop
 * closes it but keeps the name, so the next WriteMessage reopens it lazily. Most public helpers
 * first pass identifying values (addresses, IDs, names, JSON fields) through StringMasker. They
 * then call Write, which adds the caller prefix, or WriteMessage for indented continuation lines.
 * Start, Stop, Write, WriteMessage and WriteBytes catch every exception and only assert in debug
 * builds; masking done before those calls runs outside any catch.
 */
using Quavilor.Strings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Quavilor.Foundation.Diagnostics
{
    /// <summary>
    /// Manager to handle log functions (Start, Stop, Write, etc..)
    /// </summary>
    /// <remark>
    /// This class must be separated as new DLL.
    /// But in the UWP,
    /// StyleCop.Analyzers.CSharp is caught exception. (It seems to not be supported in this version.)
    /// We should split this class after the StyleCop.Analyzers.CSharp was supported. 
    /// </remark>
    public sealed class LogManager
    {
        /// <summary>
        /// Shared instance handed out by Instance.
        /// </summary>
        static LogManager instance = null;

        /// <summary>
        /// Null until Start, or until WriteMessage reopens it, and set back to null by Stop; only
        /// read or replaced inside lock(logLock) blocks.
        /// </summary>
        EventLogger logger = null;
        /// <summary>
        /// Holds the last name given to Start. Stop leaves it set, and that lets WriteMessage
        /// reopen a channel under this name after a Stop.
        /// </summary>
        public string ChannelName { get; private set; }
        /// <summary>
        /// Lock object for every access to logger; the internal SetLock and SetLockToNull methods
        /// replace it.
        /// </summary>
        object logLock = new object();

        /// <summary>
        /// Private, so the only instance is the one created by Instance.
        /// </summary>
        LogManager()
        {
        }

        /// <summary>
        /// Creates the manager on the first read and returns that same object on every later read.
        /// </summary>
        public static LogManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LogManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Always records channelName, but opens a logger only if none is open. A second Start with
        /// a different name keeps the current channel, and the new name takes effect only after a
        /// Stop and the next write.
        /// </summary>
        public void Start(string channelName)
        {
            try
            {
                lock (logLock)
                {
                    ChannelName = channelName;

                    if (logger == null)
                    {
                        CreateAndStartLogger(channelName);
                    }
                }
            }
            catch (Exception)
            {
                // Caution!
                // Logger block object creation/start. No logging here.
                // No exception print for release version. Only for debug version. 
                System.Diagnostics.Debug.Assert(false);
            }
        }

        /// <summary>
        /// Both callers hold logLock and check first that logger is null, because this overwrites
        /// the field without closing an earlier logger.
        /// </summary>
        private void CreateAndStartLogger(string channelName)
        {
            logger = new EventLogger();
            logger.Start(channelName);
        }

        /// <summary>
        /// Calling Stop when no logger is open does nothing; ChannelName is not cleared.
        /// </summary>
        public void Stop()
        {
            try
            {
                lock (logLock)
                {
                    if (logger != null)
                    {
                        logger.Stop();
                        // Clearing the field lets a second Stop do nothing, and lets WriteMessage
                        // see that it must reopen the channel.
                        logger = null;
                    }
                }
            }
            catch (Exception)
            {
                // Caution!
                // Logger block object creation/start/close. No logging here.
                // No exception print for release version. Only for debug version. 
                System.Diagnostics.Debug.Assert(false);
            }
        }

        /// <summary>
        /// The compiler fills methodName, filePath and line at each call site. The private masking
        /// helpers pass their own caller's values through explicitly, so the prefix names the
        /// original caller rather than a helper in this file.
        /// </summary>
        public void Write(string log = "", [CallerMemberName] string methodName = "",
            [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // If you do not want to write log in Release version, modify here.
            try
            {
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                log = $"[{fileName}][{methodName}]({line}) " + log;
                WriteMessage(log);
            }
            catch (Exception)
            {
                // Caution!
                // No logging here.
                // No exception print for release version. Only for debug version. 
                System.Diagnostics.Debug.Assert(false);
            }
        }

        /// <summary>
        /// Exception message logging with caller information
        /// </summary>
        /// <remarks>
        /// This function is guideline for using log manager.
        /// </remarks>
        public void WriteException(Exception exception, [CallerMemberName] string methodName = "",
            [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // If you do not want to write log in Release version, modify here.
            {
                // This method has no catch of its own, so a failure while building the prefix
                // reaches the caller; WriteMessage still absorbs failures in the write itself.
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                // Concatenation uses the exception's ToString, which includes its type, message
                // and stack trace; a null exception adds nothing after "Exception ".
                string log = $"[{fileName}][{methodName}]({line}) Exception " + exception;
                WriteMessage(log);
            }
        }

        /// <summary>
        /// Writes the text exactly as given, without a caller prefix; the helpers below use it for
        /// the "  └ ..." continuation lines under a prefixed Write.
        /// </summary>
        public void WriteMessage(string log)
        {
            try
            {
                lock (logLock)
                {
                    // Example: after Start("App") and then Stop(), logger is null and ChannelName
                    // is "App", so a channel named App is reopened before writing. Before any
                    // Start, ChannelName is null, nothing is created, and the null-conditional
                    // call drops the message.
                    if (NullLoggerAndHasChannelName())
                    {
                        CreateAndStartLogger(ChannelName);
                    }

                    logger?.Write(log);
                }
            }
            catch (Exception)
            {
                // Caution!
                // No logging here.
                // No exception print for release version. Only for debug version. 
                System.Diagnostics.Debug.Assert(false);
            }
        }

        /// <remarks>
        /// To check that EventLogger does not working.
        /// Normally, this function must not call with default setting. (not print)
        /// </remarks>
        private bool NullLoggerAndHasChannelName()
        {
            // True only when no logger is open and a non-empty name is known; it is read inside
            // the caller's lock.
            bool canLogging = logger == null && !string.IsNullOrEmpty(ChannelName);
            return canLogging;
        }

        /// <remarks>
        /// To check on Debug target and DebugView on Windows.
        /// Normally, this function must not call with default setting. (not print)
        /// </remarks>
        private void WriteMessageInDebug(string log)
        {
            DateTime time = DateTime.Now;
            string timeStr = time.ToString("yyyy-MM-dd HH:mm:ss.ff");

            string writeLog = timeStr + "   " + log;
        }

        /// <summary>
        /// Logs each byte as "0x" followed by uppercase hex with no padding and a trailing ", ".
        /// Example: bytes {0x0A, 0xFF, 0x03}, startIndex 1, length 5 gives "0xFF, 0x3, ". A null
        /// array or an out-of-range startIndex throws inside the try and is absorbed.
        /// </summary>
        public void WriteBytes(byte[] bytes, int startIndex, int length)
        {
            try
            {
                string bytesLog = string.Empty;
                // The count is clamped to the bytes left after startIndex. In the example above,
                // length 5 and 3 - 1 = 2 remaining give endIndex 3. A negative count skips the
                // loop and logs an empty string.
                var endIndex = startIndex + GetBytesLogLength(length, bytes.Length - startIndex);
                for (int i = startIndex; i < endIndex; i++)
                {
                    bytesLog += "0x" + bytes[i].ToString("X") + ", ";
                }

                // No caller arguments are passed here, so the prefix names WriteBytes in this
                // file, not the code that called WriteBytes.
                Write(bytesLog);
            }
            catch (Exception)
            {
                // Caution!
                // No logging here.
                // No exception print for release version. Only for debug version. 
                System.Diagnostics.Debug.Assert(false);
            }
        }

        /// <summary>
        /// Returns the smaller of the two counts; for example (5, 2) gives 2 and (1, 4) gives 1.
        /// </summary>
        private int GetBytesLogLength(int totalLength, int maxLength)
        {
            if (maxLength < totalLength)
            {
                return maxLength;
            }

            return totalLength;
        }

        /// <summary>
        /// Masks two of every four characters starting at index 0. For example, "abcdefg" becomes
        /// "**cd**g". Strings of length 0 or 1 come back unchanged.
        /// </summary>
        public static string MaskString(string log)
        {
            var maskLog = new StringBuilder(log);
            // The bound Length - 1 keeps i + 1 inside the string. When only one character remains
            // at an index that is a multiple of 4, as with the 'g' above, it is left as is.
            for (int i = 0; i < maskLog.Length - 1; i += 4)
            {
                maskLog[i] = '*';
                maskLog[i + 1] = '*';
            }

            return maskLog.ToString();
        }

        /// <summary>
        /// With logLock null, each lock(logLock) throws ArgumentNullException. The catch blocks in
        /// Start, Stop and WriteMessage absorb it, so those calls do nothing until SetLock installs
        /// a new object.
        /// </summary>
        internal void SetLockToNull()
        {
            logLock = null;
        }

        internal void SetLock()
        {
            logLock = new object();
        }
        /// <summary>
        /// Each MaskJson call takes the previous result, so the four keys are masked one after
        /// another in the same text. MACAddress and address use MaskAndHash; deviceID and
        /// deviceName use MaskingString.
        /// </summary>
        internal string GetAddressIdNameMaskedLog(string log)
        {
            log = StringMasker.MaskJson(log, "MACAddress", StringMaskType.MaskAndHash);
            log = StringMasker.MaskJson(log, "address", StringMaskType.MaskAndHash);
            log = StringMasker.MaskJson(log, "deviceID", StringMaskType.MaskingString);
            log = StringMasker.MaskJson(log, "deviceName", StringMaskType.MaskingString);

            return log;
        }

        /// <summary>
        /// Handles both spellings of the share key, camel case and snake case, since JSON key
        /// matching goes by the exact key string.
        /// </summary>
        internal string GetShareIdMaskedLog(string log)
        {
            log = StringMasker.MaskJson(log, "shareId", StringMaskType.MaskAndHash);
            log = StringMasker.MaskJson(log, "share_id", StringMaskType.MaskAndHash);

            return log;
        }

        /// <summary>
        /// Key names are compared as written, so "flowKey" and "content" here are separate from the
        /// capitalised "FlowKey" and "Content" handled in WriteNotificationCommand.
        /// </summary>
        internal string GetNotificationInformationMaskedLog(string log)
        {
            log = StringMasker.MaskJson(log, "flowKey", StringMaskType.Anonymize);
            log = StringMasker.MaskJson(log, "content", StringMaskType.Anonymize);

            return log;
        }

        /// <summary>
        /// Produces "prefix : masked postfix". With an empty postfix the line ends in a space; for
        /// example, WriteDeviceId gives "Device ID : &lt;masked&gt; ".
        /// </summary>
        private void WriteMaskingLog(string prefix, string maskingTarget, string postfix, string methodName, string filePath, int line)
        {
            Write($"{prefix} : {StringMasker.MaskStringWithSeparators(maskingTarget)} {postfix}", methodName, filePath, line);
        }

        /// <summary>
        /// Same as WriteMaskingLog for two labelled values joined by ", ", with the postfix after
        /// the second value.
        /// </summary>
        private void WriteTwoMaskingLog(
            string prefix1, string maskingTarget1,
            string prefix2, string maskingTarget2,
            string postfix,
            string methodName, string filePath, int line)
        {
            Write($"{prefix1} : {StringMasker.MaskStringWithSeparators(maskingTarget1)}, " +
                $"{prefix2} : {StringMasker.MaskStringWithSeparators(maskingTarget2)} " +
                $"{postfix}", methodName, filePath, line);
        }

        /// <summary>
        /// Three labelled, masked values joined by ", ", followed by the postfix.
        /// </summary>
        private void WriteThreeMaskingLog(
            string prefix1, string maskingTarget1,
            string prefix2, string maskingTarget2,
            string prefix3, string maskingTarget3,
            string postfix,
            string methodName, string filePath, int line)
        {
            Write($"{prefix1} : {StringMasker.MaskStringWithSeparators(maskingTarget1)}, " +
                $"{prefix2} : {StringMasker.MaskStringWithSeparators(maskingTarget2)}, " +
                $"{prefix3} : {StringMasker.MaskStringWithSeparators(maskingTarget3)} " +
                $"{postfix}", methodName, filePath, line);
        }

        public void WriteFilePath(string prefix, string fullPath, string postfix = "",
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // Only fullPath goes through StringMasker.MaskUserNameFromFilePath; prefix and postfix
            // are written unchanged, separated by single spaces.
            Write(prefix + " " + StringMasker.MaskUserNameFromFilePath(fullPath) + " " + postfix, methodName, filePath, line);
        }

        public void WriteResponsePacket(string log,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // The shared address, ID and name masking runs first, then MaskJsonByKeys handles the
            // packet-specific keys listed on the next line.
            log = GetAddressIdNameMaskedLog(log);
            log = StringMasker.MaskJsonByKeys(log, new List<string>() { "challenge", "publicKey", "dkHMAC", "skHMAC", "sessionKey", "notiWiFiPortNum" });

            Write(log, methodName, filePath, line);
        }

        public void WriteRequestResponsePacketBase(string log,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            log = GetAddressIdNameMaskedLog(log);
            // Same order as WriteResponsePacket, with a different key list for the request and
            // response fields.
            log = StringMasker.MaskJsonByKeys(log, new List<string>() { "srvNonce", "skNonce", "dkNonce", "srvHMAC", "sessionKey" });
            
            Write(log, methodName, filePath, line);
        }

        public void WriteUdpAdvertisingMessageToEncryptedBytes(string log, [CallerMemberName] string methodName = "",
            [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            log = GetAddressIdNameMaskedLog(log);
            // Address, ID and name masking runs first, then protocolName and deviceIDToFind.
            log = StringMasker.MaskJsonByKeys(log, new List<string>() { "protocolName", "deviceIDToFind" });
            
            Write(log, methodName, filePath, line);
        }

        public void WriteUdpAdvertisingMessageCreate(string log, [CallerMemberName] string methodName = "",
            [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            log = GetAddressIdNameMaskedLog(log);
            // Besides the shared keys and protocolName, this message masks deviceIP with
            // MaskAndHash.
            log = StringMasker.MaskJson(log, "deviceIP", StringMaskType.MaskAndHash);
            log = StringMasker.MaskJsonByKeys(log, new List<string>() { "protocolName" });
            
            Write(log, methodName, filePath, line);
        }

        public void WriteDeviceId(string deviceId,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // This method and the other single-value writers down to WriteServiceName differ only
            // in the label given to WriteMaskingLog. Each one forwards its own caller information,
            // so the prefix names the code that called it.
            WriteMaskingLog("Device ID", deviceId, "", methodName, filePath, line);
        }

        public void WriteTargetIp(string targetIp,
                             [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteMaskingLog("Target IP", targetIp, "", methodName, filePath, line);
        }

        public void WriteDeviceIdAndTargetIp(
            string deviceId,
            string targetIp,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteTwoMaskingLog("Device ID", deviceId,
                              "Target IP", targetIp,
                              "",
                              methodName, filePath, line);
        }

        public void WriteDeviceIdAndRemoteAddressAndTargetIp(
            string deviceId,
            string remoteAddress,
            string targetIp,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteThreeMaskingLog("Device ID", deviceId,
                                "Remote Address", remoteAddress,
                                "Target IP", targetIp,
                                "",
                                methodName, filePath, line);
        }

        public void WriteDeviceIdAndRemoteAddressAndConnectionType(
            string deviceId,
            string remoteAddress,
            string connectionType,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            Write($"Device ID : {StringMasker.MaskStringWithSeparators(deviceId)}, " +
                  $"Remote Address : {StringMasker.MaskStringWithSeparators(remoteAddress)}, " +
                  $"Connection Type : {connectionType}",
                  methodName, filePath, line);
        }

        public void WriteAddress(string address,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteMaskingLog("Address", address, "", methodName, filePath, line);
        }

        public void WriteBluetoothAddress(string bluetoothAddress,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteMaskingLog("Bluetooth Address", bluetoothAddress, "", methodName, filePath, line);
        }

        public void WriteLocalAddress(string localAddress,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteMaskingLog("Local address", localAddress, "", methodName, filePath, line);
        }

        public void WriteTargetAddress(string targetAddress,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteMaskingLog("Target address", targetAddress, "", methodName, filePath, line);
        }

        public void WriteHostName(string hostName,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteMaskingLog("HostName", hostName, "", methodName, filePath, line);
        }

        public void WriteLocalSystemId(string deviceId,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteMaskingLog("LocalSystemId", deviceId, "", methodName, filePath, line);
        }

        public void WriteServiceName(string serviceName, string additionalLog = "",
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // additionalLog becomes the postfix and is written unmasked after the masked service
            // name.
            WriteMaskingLog("Service Name", serviceName, additionalLog, methodName, filePath, line);
        }

        public void WriteFlowJsonMessage(string json)
        {
            // The masks are applied in order: address/ID/name keys, then share IDs, then
            // notification fields, then remoteDeviceData and ivString. Each step takes the
            // previous result. The result goes through WriteMessage, so it carries no caller
            // prefix.
            json = GetAddressIdNameMaskedLog(json);
            json = GetShareIdMaskedLog(json);
            json = GetNotificationInformationMaskedLog(json);
            json = StringMasker.MaskJsonByKeys(json, new List<string>() { "remoteDeviceData", "ivString" });
            
            WriteMessage("  └ Json: " + json);
        }

        /// <summary>
        /// Sorts the notification properties into six lines: Basic, Icon, Chat, MMS, Silent and
        /// Alarm. Keys in none of the lists are not logged. Example: {"Tag": 5, "IsChat": true}
        /// writes "   └ Basic - Tag : 5" and "   └ Chat - IsChat : True". The other four lines are
        /// still written, with just their label.
        /// </summary>
        public void WriteNotificationCommand(Dictionary<string, object> properties)
        {
            string defaultLog = "   └ Basic - ";
            string iconLog = "   └ Icon - ";
            string chatLog = "   └ Chat - ";
            string mmsLog = "   └ MMS - ";
            string silentLog = "   └ Silent - ";
            string alarmLog = "   └ Alarm - ";

            foreach (KeyValuePair<string, Object> kvp in properties)
            {
                // The drop check runs before any group check, so personal and secure keys never
                // appear even if a group list also contained them.
                if (IsDefaultPersonalNotificationInformation(kvp.Key) || IsSecureNotificationInformation(kvp.Key))
                {
                    continue;
                }
                else if (IsDefaultNotificationData(kvp.Key))
                {
                    defaultLog += string.Format("{0} : {1}, ", kvp.Key, kvp.Value);
                }
                else if (IsImageData(kvp.Key))
                {
                    iconLog += string.Format("{0} : {1}, ", kvp.Key, kvp.Value);
                }
                else if (IsChatData(kvp.Key))
                {
                    chatLog += string.Format("{0} : {1}, ", kvp.Key, kvp.Value);
                }
                else if (IsSilentData(kvp.Key))
                {
                    silentLog += string.Format("{0} : {1}, ", kvp.Key, kvp.Value);
                }
                else if (IsNotificationAlarmData(kvp.Key))
                {
                    alarmLog += string.Format("{0} : {1}, ", kvp.Key, kvp.Value);
                }
                else if (IsMmsData(kvp.Key))
                {
                    mmsLog += string.Format("{0} : {1}, ", kvp.Key, kvp.Value);
                }
                else if (IsMmsJsonData(kvp.Key))
                {
                    // Hide MMS content
                    mmsLog += kvp.Key + " : " + StringMasker.MaskJson(kvp.Value.ToString(), "Text", StringMaskType.Anonymize) + ", ";
                }
            }

            // Lines are written in this fixed order, which differs from the order of the key
            // checks above.
            WriteMessage(GetStringWithoutTrailingCommaAndSpace(defaultLog));
            WriteMessage(GetStringWithoutTrailingCommaAndSpace(iconLog));
            WriteMessage(GetStringWithoutTrailingCommaAndSpace(chatLog));
            WriteMessage(GetStringWithoutTrailingCommaAndSpace(mmsLog));
            WriteMessage(GetStringWithoutTrailingCommaAndSpace(silentLog));
            WriteMessage(GetStringWithoutTrailingCommaAndSpace(alarmLog));
        }

        /// <summary>
        /// Removes one trailing ", " left by the last appended pair; for example, "Tag : 5, "
        /// becomes "Tag : 5", while a label with no entries is returned unchanged.
        /// </summary>
        private string GetStringWithoutTrailingCommaAndSpace(string input)
        {
            if (input.EndsWith(", "))
            {
                return input.Substring(0, input.Length - 2);
            }
            else
            {
                return input;
            }
        }

        private bool IsDefaultNotificationData(string memberName)
        {
            // The Basic group is the union of the two lists below: six keys in all.
            return IsDefaultNotificationInformation(memberName) || IsDefaultNotificationInformation2(memberName);
        }

        private bool IsDefaultNotificationInformation(string memberName)
        {
            return memberName == "NotiCategory" ||
                    memberName == "PackageName" ||
                    memberName == "Group" ||
                    memberName == "Tag";
        }

        private bool IsDefaultNotificationInformation2(string memberName)
        {
            return memberName == "Ticks" ||
                    memberName == "Key";
        }

        private bool IsImageData(string memberName)
        {
            // The Icon group covers the icon, small icon, profile image and other image keys
            // together.
            return IsIconData(memberName) || IsSmallIconData(memberName) ||
                    IsProfileImageData(memberName) || IsOtherImageData(memberName);
        }

        private bool IsIconData(string memberName)
        {
            return memberName == "IconPath";
        }

        private bool IsSmallIconData(string memberName)
        {
            return memberName == "SmallIconPath" ||
                    memberName == "SmallIconBGColor";
        }

        private bool IsProfileImageData(string memberName)
        {
            return memberName == "ProfileImagePath" ||
                    memberName == "ProfileImageWithIconPath";
        }

        private bool IsOtherImageData(string memberName)
        {
            return memberName == "ImagePath" ||
                    memberName == "HeroImagePath" ||
                    memberName == "WearableBGImagePath";
        }

        private bool IsChatData(string memberName)
        {
            return memberName == "IsReplyEnable" ||
                    memberName == "IsChat";
        }

        private bool IsMmsData(string memberName)
        {
            return memberName == "IsMMS" ||
                    memberName == "IsSuccessGettingMessage";
        }

        private bool IsMmsJsonData(string memberName)
        {
            return memberName == "SerializedMMSDataList";
        }
        
        private bool IsSilentData(string memberName)
        {
            return memberName == "IsGhostToast" ||
                    memberName == "IsSlientToast";
        }

        private bool IsNotificationAlarmData(string memberName)
        {
            return memberName == "NotificationAlarmSupport" ||
                    memberName == "IsAlarmOff";
        }

        /// <summary>
        /// Values under these keys are left out of the log entirely. Matching is exact and
        /// case-sensitive, so only these spellings are dropped.
        /// </summary>
        private bool IsDefaultPersonalNotificationInformation(string memberName)
        {
            return memberName == "Title" ||
                    memberName == "Content" ||
                    memberName == "PhoneNumber" ||
                    memberName == "AppDisplayName";
        }

        /// <summary>
        /// These keys are dropped as well, by the same check in WriteNotificationCommand.
        /// </summary>
        private bool IsSecureNotificationInformation(string memberName)
        {
            return memberName == "PreviousUniqueID" ||
                    memberName == "FlowKey" ||
                    memberName == "Sender" ||
                    memberName == "UniqueID";
        }

        public void WriteDeviceName(string deviceName, string additionalLog = "",
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // additionalLog is the postfix and is not masked.
            WriteMaskingLog("Device Name", deviceName, additionalLog, methodName, filePath, line);
        }

        public void WriteDeviceNameAndConnectionKind(string deviceName, string ConnectionKind,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // Only the device name is masked; ConnectionKind is written as given.
            deviceName = StringMasker.MaskStringWithSeparators(deviceName);
            var log = $"Device Name : {deviceName}, Connection Kind : {ConnectionKind}";
            Write(log, methodName, filePath, line);
        }

        public void WriteNotificationConnectionStart(string deviceName, string host,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteTwoMaskingLog("Try Connect Device", deviceName,
                              "Host", host,
                              "",
                              methodName, filePath, line);
        }

        public void WriteConnectivityWrapperOpenDevice(string devicePath, string suid = "",
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            devicePath = StringMasker.MaskStringWithSeparators(devicePath);

            // An empty or null suid is left as it is, so the line reads "Suid : , Device Path :
            // ..." with just the masked path.
            if (!string.IsNullOrEmpty(suid))
            {
                suid = StringMasker.MaskStringWithSeparators(suid);
            }

            var log = $"Suid : {suid}, Device Path : {devicePath}";
            Write(log, methodName, filePath, line);
        }

        public void WriteConnectivityWrapperDeviceRemoveCallback(string openedSuid, string removedSuid,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteTwoMaskingLog("Opened Device SUID", openedSuid,
                              "Remove Device SUID", removedSuid,
                              "",
                              methodName, filePath, line);
        }

        public void WriteUsbPathAndId(string usbPath, string usbId,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteTwoMaskingLog("USB Path", usbPath,
                              "USB ID", usbId,
                              "",
                              methodName, filePath, line);
        }

        public void WriteWiFiConnectionManagerConnect(string ssid, string bssid, string password,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteTwoMaskingLog("SSID", ssid,
                              "BSSID", bssid,
                              "",
                              methodName, filePath, line);
        }

        public void WriteWiFiConnectionManagerConnectLoop(string interfaceName, string interfaceDescription, string interfaceState,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // Only the interface name is masked; the description and state are written as given.
            interfaceName = StringMasker.MaskStringWithSeparators(interfaceName);

            var log = $"InterfaceName : {interfaceName}, InterfaceDescription : {interfaceDescription}, InterfaceState : {interfaceState}";
            Write(log, methodName, filePath, line);
        }

        public void WriteWiFiConnectionManagerDisconnect(string ssid,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            ssid = StringMasker.MaskStringWithSeparators(ssid);
            Write($"the profile of '{ssid}' is deleted", methodName, filePath, line);
        }

        public void WriteUpdateCompanionDeviceClipboardStatus(string deviceName, bool isClipboardOn,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // The device name is masked; the bool prints as True or False.
            Write($"{StringMasker.MaskStringWithSeparators(deviceName)} IsClipboardOn changed to {isClipboardOn}", methodName, filePath, line);
        }

        public void WriteNotificationDataAdder(string log,
            string uniqueId, string shareId, string flowKey,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // All three IDs are masked and written after log, separated by " | ".
            uniqueId = StringMasker.MaskStringWithSeparators(uniqueId);
            shareId = StringMasker.MaskStringWithSeparators(shareId);
            flowKey = StringMasker.MaskStringWithSeparators(flowKey);
            Write($"{log} | {uniqueId} | {shareId} | {flowKey}", methodName, filePath, line);
        }

        public void WriteAddSingleFileData(string content,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // The content is passed through MaskAndAnonymizeAllString rather than
            // MaskStringWithSeparators like the other fields here.
            content = StringMasker.MaskAndAnonymizeAllString(content);
            Write($"datas.First().Content : {content}", methodName, filePath, line);
        }

        public void WriteNotificationDataUpdatedArgs(string log,
            string uniqueId, string title, string content,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            uniqueId = StringMasker.MaskStringWithSeparators(uniqueId);
            title = StringMasker.MaskStringWithSeparators(title);
            content = StringMasker.MaskAndAnonymizeAllString(content);

            // The test runs on the masked value, so "[No Data]" appears whenever the masker
            // returns null or an empty string.
            if (String.IsNullOrEmpty(content)) { content = "[No Data]"; }

            Write($"{log} | {uniqueId} | {title} | {content}", methodName, filePath, line);
        }

        public void WriteFileDataUpdatedArgs(string log,
            string uniqueId, string shareId, string parentShareId, string fullPath,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            uniqueId = StringMasker.MaskStringWithSeparators(uniqueId);
            shareId = StringMasker.MaskStringWithSeparators(shareId);
            parentShareId = StringMasker.MaskStringWithSeparators(parentShareId);
            // Only the file name is kept before masking: "C:\docs\photo.jpg" becomes "photo.jpg",
            // and that name is then masked.
            fullPath = StringMasker.MaskStringWithSeparators(Path.GetFileName(fullPath));
            // Unlike the other fields, log and uniqueId are separated by a space, not " | ".
            Write($"{log} {uniqueId} | {shareId} | {parentShareId} | {fullPath}", methodName, filePath, line);
        }

        public void WriteConnectingToDevice(string name, string id,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            name = StringMasker.MaskStringWithSeparators(name);
            id = StringMasker.MaskStringWithSeparators(id);
            Write($"Connecting to {name}... (ID : {id})", methodName, filePath, line);
        }

        public void WriteDeviceWatcherAdded(string targetAddress, string name, string id,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // All three values are masked before being joined into one line.
            targetAddress = StringMasker.MaskStringWithSeparators(targetAddress);
            name = StringMasker.MaskStringWithSeparators(name);
            id = StringMasker.MaskStringWithSeparators(id);
            Write($"Target : {targetAddress}, Name : {name}, ID : {id}",
                       methodName, filePath, line);
        }

        public void WriteWiFiDirectConnectionResult(string localHost, string remoteHost,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteTwoMaskingLog("Local HostName", localHost,
                              "Remote HostName", remoteHost,
                              "",
                              methodName, filePath, line);
        }

        public void WriteOnWiFiConnected(string localHost,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            WriteMaskingLog("Success to Connect - IP", localHost, "", methodName, filePath, line);
        }

        public void WriteOnWiFiServerOpened(string localHost, string portNumber,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            // The port is passed through the same masking as the host.
            WriteTwoMaskingLog("Success to Connect - IP", localHost,
                              "Port", portNumber,
                              "",
                              methodName, filePath, line);
        }

        public void WriteUrlInformation(
          string language, string imageUrl, string imageFileName, string title, string description, string url,
            [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int line = 0)
        {
            language = StringMasker.MaskStringWithSeparators(language);
            imageUrl = StringMasker.MaskStringWithSeparators(imageUrl);
            imageFileName = StringMasker.MaskStringWithSeparators(imageFileName);
            title = StringMasker.MaskStringWithSeparators(title);
            description = StringMasker.MaskStringWithSeparators(description);
            url = StringMasker.MaskStringWithSeparators(url);

            // One prefixed header line is followed by six WriteMessage continuation lines; each
            // field was masked above before being written.
            Write($"URL Information", methodName, filePath, line);
            WriteMessage($"  └ Language: {language}");
            WriteMessage($"  └ ImageUrl: {imageUrl}");
            WriteMessage($"  └ ImageFileName: {imageFileName}");
            WriteMessage($"  └ Title: {title}");
            WriteMessage($"  └ Description: {description}");
            WriteMessage($"  └ Url: {url}");
        }
    }
}
