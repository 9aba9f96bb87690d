/*
 * Relays callbacks from a child service to the current app-service channel. Each method forwards
 * its arguments unchanged, by position, under a string name through RunMethod<object> with a null
 * first argument, and discards any result. Every call reads AppCommunication.CurrentChannel again.
 * When no channel exists, the ?. operator skips the call, so the notification is dropped without
 * error or queueing. Most payloads are JSON strings that are never parsed here, and a few methods
 * carry ints or nothing.
 */
namespace ConnectionManagerService
{
    public class ChildServiceCallback : IChildServiceCallback
    {
        /// <summary>
        /// Returns a fresh instance on each call. The class holds no fields, so separate instances
        /// behave identically.
        /// </summary>
        public static ChildServiceCallback CreateCallback()
        {
            return new ChildServiceCallback();
        }

        public void NotificationSessionInfosUpdated(string jsonNotificationSessionInfos)
        {
            // The string literal is what gets sent as the method name, so renaming this C# method
            // leaves it unchanged and the two can drift apart.
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "NotificationSessionInfosUpdated", new object[] { jsonNotificationSessionInfos });
        }

        public void NotificationDataUpdated(string jsonSQLiteCompletedEventArgs)
        {
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "NotificationDataUpdated", new object[] { jsonSQLiteCompletedEventArgs });
        }

        public void OnWiFiDirectConnected(string jsonWiFiDirectConnectedEventArgs)
        {
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnWiFiDirectConnected", new object[] { jsonWiFiDirectConnectedEventArgs });
        }

        public void OnWiFiDirectDisconnected(string jsonWiFiDirectDisconnectedEventArgs)
        {
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnWiFiDirectDisconnected", new object[] { jsonWiFiDirectDisconnectedEventArgs });
        }

        public void OnWiFiDirectStatusChanged(string jsonWiFiDirectStatusChangedEventArgs)
        {
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnWiFiDirectStatusChanged", new object[] { jsonWiFiDirectStatusChangedEventArgs });
        }

        public void OnFileTransferProgressChanged(string jsonArgs)
        {
            // A null jsonArgs is still sent, as a one-element array holding null. Only a missing
            // channel stops the call.
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnFileTransferProgressChanged", new object[] { jsonArgs });
        }

        public void OnFileTransferFinished(int reason)
        {
            // The int reason is boxed and sent as is, with no mapping to named values here.
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnFileTransferFinished", new object[] { reason });
        }

        public void OnSessionClosed()
        {
            // Sends no arguments by passing null as the argument array rather than an empty array,
            // as OnDeleteEnrollmentReceived also does.
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnSessionClosed", null);
        }

        public void OnIncomingCallStatusChanged(string callStatus)
        {
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnIncomingCallStatusChanged", new object[] { callStatus });
        }

        public void OnClipboardStatusChanged(int status)
        {
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnClipboardStatusChanged", new object[] { status });
        }

        public void OnFileSystemChanged(string fullPath)
        {
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnFileSystemChanged", new object[] { fullPath });
        }

        public void OnDragStart(string jsonDragStartEventArgs)
        {
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnDragStart", new object[] { jsonDragStartEventArgs });
        }

        public void OnDeleteEnrollmentReceived()
        {
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnDeleteEnrollmentReceived", null);
        }

        public void OnMainServerOpened(string cmdType, string hostName, int mainPortNum, int version)
        {
            // The log line is written before the channel is checked, so it records that the
            // callback ran, not that it was delivered.
            Quavilor.Foundation.Diagnostics.LogManager.Instance.Write("Run main server open function");
            // The four values travel positionally as cmdType, hostName, mainPortNum, version, so
            // the receiver must read them in this order.
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnMainServerOpened", new object[] { cmdType, hostName, mainPortNum, version });
        }

        public void OnReconnectStatusChanged(string jsonReconnectStatusChangedEventArgs)
        {
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnReconnectStatusChanged", new object[] { jsonReconnectStatusChangedEventArgs });
        }

        public void OnCurrentFileStatusReceived(string jsonNotificationData)
        {
            Quavilor.ApplicationModel.AppService.AppCommunication.CurrentChannel?.RunMethod<object>(null, "OnCurrentFileStatusReceived", new object[] { jsonNotificationData });
        }
    }
}
