/*
 * Declares the WCF service contract through which a client drives this service (notifications,
 * Wi-Fi Direct, file sharing, clipboard, file watching and Wi-Fi control), along with a separate
 * callback interface whose methods carry events back. Most operations are one-way, so the caller
 * continues at once and gets no result or fault back. The rest are request-reply and block until
 * the service returns, including several void ones. Complex payloads such as replies, clipboard
 * data and drag events cross the boundary as strings named as JSON rather than as typed data
 * contracts.
 */
using Quavilor.ValnoRia.Notification.Data;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Windows.Foundation;

namespace ConnectionManagerService
{
    /// <summary>
    /// The Namespace value sets the XML namespace of the contract, so changing it changes the wire
    /// names that every client must match.
    /// </summary>
    [ServiceContract(Namespace = "ConnectionManagerService")]
    public interface IChildService
    {
        /// <summary>
        /// Because this is one-way, the call returns before the service has acted, so a caller that
        /// needs the resulting state must query it afterwards, for example through
        /// IsNotificationSessionStarted.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartService();     

        [OperationContract(IsOneWay = true)]
        void StopService();      

        [OperationContract(IsOneWay = true)]
        void RegisterCallback();      

        [OperationContract(IsOneWay = true)]
        void UnRegisterCallback();      

        /// <summary>
        /// The reply travels as a single string, so its shape is fixed by whatever serializes and
        /// parses it on each side, not by this contract.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Reply(string replyJson);

        [OperationContract(IsOneWay = true)]
        void ResendReply(string group, string tag, long oldTicks, long newTicks);      

        [OperationContract(IsOneWay = true)]
        void Remove(string key, string group, string tag);      

        /// <summary>
        /// notificationType is a plain int, so the contract itself puts no limit on its range.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void DeleteNotificationData(List<Guid> guids, int notificationType, List<string> keys);

        [OperationContract]
        bool IsNotificationSessionStarted();      

        /// <summary>
        /// The address comes back packed into a ulong rather than as a string or a byte array.
        /// </summary>
        [OperationContract]
        ulong GetMACAddressOfPC();      

        [OperationContract(IsOneWay = true)]
        void StartMobileHotspot(bool connect, bool forceConnect);     

        [OperationContract(IsOneWay = true)]
        void StopMobileHotspot();      

        [OperationContract(IsOneWay = true)]
        void StopNotificationSession();      

        [OperationContract(IsOneWay = true)]
        void MarkMessageThreadAsRead(string group, string tag, bool needEvent);      

        [OperationContract(IsOneWay = true)]
        void CheckMac();

        /// <summary>
        /// This is request-reply and returns a typed list, unlike the callback
        /// NotificationSessionInfosUpdated, which delivers session infos as a JSON-named string.
        /// </summary>
        [OperationContract]
        List<NotificationSessionInfo> GetNotificationSessionInfos();

        /// <summary>
        /// Each file attribute is sent as its own list rather than as one list of records.
        /// createdTicks is a string here, while ResendReply passes ticks as long.
        /// </summary>
        [OperationContract]
        string AddFileContents(Guid packageId, string createdTicks, List<string> fileNames, List<ulong> fileSizes, List<Guid> fileGuids, List<Guid> folderGuids, List<string> fileTokens, List<Guid> uniqueIds, List<string> relativeFilePaths, List<string> dropFolderPaths, bool isMine);

        [OperationContract]
        string GetConnectedDeviceName();      

        [OperationContract]
        bool LaunchFile(string filePath);      

        [OperationContract(IsOneWay = true)]
        void CheckFilesExist();     

        [OperationContract]
        bool CheckFileExist(string content);

        [OperationContract(IsOneWay = true)]
        void SaveOgData(Guid id, string title, string description, string url);      

        /// <summary>
        /// Although these return void, this method and DisconnectWiFiDirect are not one-way, so the
        /// caller waits until the service finishes and can receive a fault.
        /// </summary>
        [OperationContract]
        void ConnectWiFiDirect();      

        [OperationContract]
        void DisconnectWiFiDirect(bool isForced, int reason);      

        /// <summary>
        /// dropPoint, a Windows.Foundation Point, is the only parameter in the contract that is not
        /// a string, number, boolean, Guid or list of those.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartFileSharing(string title, string body, List<Guid> fileShareIds, List<Guid> folderShareIds, Guid packageId, List<string> filePaths, List<ulong> fileSizes, List<string> relativefilePaths, List<string> dropFolderPaths, bool isSending, Point dropPoint, List<Guid> uniqueIds, List<string> ivStrings, string tag);      

        /// <summary>
        /// Share ids arrive here as strings, while CleanUpFileTransferStatus takes them as Guids,
        /// so callers convert between the two forms.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CancelFileTransfer(List<string> shareIds, bool forceShareStopCommand);      

        [OperationContract(IsOneWay = true)]
        void CancelShareContent(string shareId);

        [OperationContract(IsOneWay = true)]
        void SendShareContent(string type, string title, string body, Guid shareId, Guid uniqueId, string tag);

        [OperationContract(IsOneWay = true)]
        void CleanUpFileTransferStatus(List<Guid> shareIds, List<int> statusList, bool isAllShareStop);

        /// <summary>
        /// This is request-reply despite returning void, so the caller blocks until the command has
        /// been handled.
        /// </summary>
        [OperationContract]
        void SendMirroringCommand(int cmd, int mainPortNum, string ivString);      

        [OperationContract]
        bool IsWiFiDirectConnected();      

        [OperationContract]
        bool IsWiFiDirectConnecting();      

        [OperationContract]
        bool IsFileSharing();      

        [OperationContract]
        void SetFileSharing(bool isFileSharing);      

        /// <summary>
        /// These path queries are request-reply, so each one costs a round trip before the caller
        /// gets its answer.
        /// </summary>
        [OperationContract]
        bool IsFolderAccessible(string path);      

        [OperationContract]
        bool IsFileExist(string path);      

        [OperationContract]
        bool IsFolderExist(string path);      

        [OperationContract]
        long GetFileSize(string path);      

        [OperationContract(IsOneWay = true)]
        void RequestFileTransferFromPhoneToPCTest(string id, string fileType, int count);     

        [OperationContract]
        int GetNetworkAdapterErrorCode(string name);      

        [OperationContract]
        int GetSharingFilesCount();      

        /// <summary>
        /// Being one-way, this reports nothing back; the resulting state is read through
        /// IsClipboardOn or GetClipboardStatus, or pushed through OnClipboardStatusChanged.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void StartClipboard(bool saveStatus);     

        [OperationContract(IsOneWay = true)]
        void StopClipboard();      

        [OperationContract]
        bool IsClipboardOn();      

        [OperationContract]
        int GetClipboardStatus();      

        [OperationContract(IsOneWay = true)]
        void SendClipboard();      

        [OperationContract(IsOneWay = true)]
        void SetClipboard(string jsonClipboardData);      

        [OperationContract(IsOneWay = true)]
        void RegisterFileWatcher(string fileName);      

        [OperationContract(IsOneWay = true)]
        void DeregisterFileWatcher(bool isAll, string fileName);

        [OperationContract(IsOneWay = true)]
        void ReturnDragStart(string jsonDragStartEventArgs);

        [OperationContract(IsOneWay = true)]
        void RemoveFile(string fullPath);

        [OperationContract(IsOneWay = true)]
        void SetDropProcessInformation();

        [OperationContract(IsOneWay = true)]
        void SetDoNotDisturbMode(bool isOn);

        [OperationContract(IsOneWay = true)]
        void SetIsRemovedNotification(string id, bool isRemoved);

        [OperationContract(IsOneWay = true)]
        void SetIsRemovedFile(string id, bool isRemoved);

        [OperationContract(IsOneWay = true)]
        void SetNotificationAlarm(string flowKey, string packageName, bool isAlarmOff, bool sendCommand);

        /// <summary>
        /// This returns a boolean comparison against the given version number rather than exposing
        /// the device's version itself.
        /// </summary>
        [OperationContract]
        bool IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(int version);

        [OperationContract]
        bool IsWiFiAvailable();

        [OperationContract]
        bool IsWiFiOn();

        [OperationContract]
        bool TurnOnWiFi();

        [OperationContract]
        bool TurnOffWiFi();

        [OperationContract]
        bool EnsureNetworkAvailable();

        [OperationContract]
        int GetReconnectStatus();

        [OperationContract(IsOneWay = true)]
        void CheckPackageFilesExist(string id);

        [OperationContract(IsOneWay = true)]
        void RequestWaitingFileShareStatus(string shareId);

        /// <summary>
        /// The free space comes back as a long, matching the long returned by GetFileSize, so
        /// callers can compare the two values directly.
        /// </summary>
        [OperationContract]
        long GetFreeSpace(string dropFolderPath);

        /// <summary>
        /// The update request arrives as a single string, so it is one-way like the other
        /// JSON-carrying setters.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UpdateFileDataToDatabase(string jsonFileUpdateRequestModel);
    }

    /// <summary>
    /// Every member returns void and takes strings named as JSON, plain ints, a mix of the two, or
    /// nothing.
    /// </summary>
    internal interface IChildServiceCallback
    {
        void NotificationSessionInfosUpdated(string jsonNotificationSessionInfos);
        void NotificationDataUpdated(string jsonSQLiteCompletedEventArgs);
        void OnWiFiDirectConnected(string jsonWiFiDirectConnectedEventArgs);
        void OnWiFiDirectDisconnected(string jsonWiFiDirectDisconnectedEventArgs);
        void OnWiFiDirectStatusChanged(string jsonWiFiDirectStatusChangedEventArgs);
        void OnFileTransferProgressChanged(string jsonArgs);
        void OnFileTransferFinished(int reason);
        void OnSessionClosed();
        void OnIncomingCallStatusChanged(string callStatus);
        void OnClipboardStatusChanged(int status);
        void OnFileSystemChanged(string fullPath);
        /// <summary>
        /// The payload name matches the argument of ReturnDragStart, through which the client sends
        /// its drag-start answer back.
        /// </summary>
        void OnDragStart(string jsonDragStartEventArgs);
        void OnDeleteEnrollmentReceived();
        /// <summary>
        /// mainPortNum has the same name as the parameter that SendMirroringCommand takes from the
        /// client.
        /// </summary>
        void OnMainServerOpened(string cmdType, string hostName, int mainPortNum, int version);
        void OnReconnectStatusChanged(string jsonReconnectStatusChangedEventArgs);
        void OnCurrentFileStatusReceived(string jsonNotificationData);
    }
}
