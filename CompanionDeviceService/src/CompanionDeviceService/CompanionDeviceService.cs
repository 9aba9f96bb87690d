/*
 * Implements, as a lazily created singleton, a service that opens and closes USB connections,
 * installs a USB driver, checks the firewall and unpairs Bluetooth devices, mostly by delegating
 * to ConnectivityWrapper and similar helpers. StartService subscribes to session and app data
 * events. A session lock, a console disconnect or a session ending clears the authenticated
 * device, and a lock also notifies the app through the callback. A data change naming an
 * authentication or notification port opens a TCP connection on that port, but only when the
 * connection type is USB. Driver install and firewall check copy a zip from the package into local
 * app data, extract it and start the executable inside only if its signing certificate passes the
 * checks.
 */
using CompanionDeviceTask.CompanionDeviceService;
using Quavilor.Foundation.Diagnostics;
using Quavilor.Network;
using System;
using System.ServiceProcess;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Quavilor.ValnoRia.Connection.Usb;
using Quavilor.Storage;
using Windows.ApplicationModel;
using Windows.Storage;
using Microsoft.Win32;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Settings;
using Quavilor.Security;
using Quavilor.ApplicationModel.AppService;
using Quavilor.ValnoRia.Connection.Bluetooth;

namespace CompanionDeviceService
{
    public partial class CompanionDeviceService : ICompanionDeviceService
    {
        /// <summary>
        /// Windows service name whose presence is one of the two conditions for
        /// IsUsbDriverInstalled returning true.
        /// </summary>
        private const string SSConnectivityService = "ss_conn_service2";
        /// <summary>
        /// Package SID that must hold a loopback exemption for IsUsbDriverInstalled to return true.
        /// </summary>
        private const string ValnoRiaPackageSid = "S-1-15-2-2600175893-783355150-721138849-3391371818-2667653740-3893828195-953040500";
        private const string TorvaDorZipFileName = "TorvaDor.zip";
        private const string TorvaDorExeFileName = "TorvaDor.exe";
        private const string ValnoRiaFirewallCheckerZipFileName = "ValnoRiaFirewallChecker.zip";
        private const string ValnoRiaFirewallCheckerExeFileName = "ValnoRiaFirewallChecker.exe";
        private const string DesktopAppFolderName = "DesktopApp";
        /// <summary>
        /// Certificate hash an extracted executable's signer must match before LaunchFile starts
        /// it; compared case-sensitively.
        /// </summary>
        private const string CertificateHashString = "534C610466BA5B95873523C4893024B2574DDF9B";

        private static CompanionDeviceService instance = null;
        /// <summary>
        /// The first access creates the instance and later accesses return that same object.
        /// </summary>
        public static CompanionDeviceService Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CompanionDeviceService();
                }
                return instance;
            }
        }

        /// <summary>
        /// Only attaches handlers, so each further call attaches them again and every event then
        /// runs each handler once per call.
        /// </summary>
        public void StartService()
        {
            LogManager.Instance.Write("(+)");

            SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
            ApplicationData.Current.DataChanged += Current_DataChanged;
        }

        public void OpenUsbConnection(int port)
        {
            LogManager.Instance.Write($"port : {port}");

            // Builds a TCP connect request for the port; it is passed by ref, so the wrapper may
            // write back into it.
            ConnectivityInfo info = new ConnectivityInfo(CONN_TYPE.CONN_CONNECT, CONN_PROTO.CONN_PROTO_TCP, port);
            ConnectivityWrapper.Instance.OpenConnection(ref info);
        }

        public void CloseUsbConnection(int port)
        {
            LogManager.Instance.Write($"port : {port}");

            ConnectivityWrapper.Instance.CloseConnection(port);
        }

        public bool OpenUsb(int target)
        {
            return ConnectivityWrapper.Instance.OpenUsb(target);
        }

        public void CloseUsb()
        {
            ConnectivityWrapper.Instance.CloseUsb();
        }

        public void OpenUsbDevice(string deviceInstancePath)
        {
            ConnectivityWrapper.Instance.OpenDevice(deviceInstancePath);
        }

        public string GetOpenedUsbPath()
        {
            return ConnectivityWrapper.Instance.OpenedDeviceUsbPath;
        }

        /// <summary>
        /// Returns true only when the named service is installed and the package SID is
        /// loopback-exempted; if either is missing, the result is false.
        /// </summary>
        public bool IsUsbDriverInstalled()
        {
            bool isUsbDriverInstalled = false;

            var sservice = ServiceController.GetServices();
            var ssconn = sservice.Any(x => x.ServiceName == SSConnectivityService);

            if (ssconn == true)
            {
                // The using block disposes the exemption helper even if the check throws.
                using (LoopbackExemption loopbackExemption = new LoopbackExemption())
                {
                    if (loopbackExemption.IsLoopbackExempted(ValnoRiaPackageSid) == true)
                    {
                        isUsbDriverInstalled = true;
                    }
                }
            }

            return isUsbDriverInstalled;
        }

        public void InstallUsbDriver()
        {
            LogManager.Instance.Write("(+)");

            CopyAndLaunchUsbDriver();
        }

        public void CheckFirewall()
        {
            LogManager.Instance.Write("(+)");

            CopyAndLaunchFirewallChecker();
        }

        private void CopyAndLaunchUsbDriver()
        {
            CopyAndLaunchFileFromDesktopAppFolder(TorvaDorZipFileName, TorvaDorExeFileName);
        }

        private void CopyAndLaunchFirewallChecker()
        {
            CopyAndLaunchFileFromDesktopAppFolder(ValnoRiaFirewallCheckerZipFileName, ValnoRiaFirewallCheckerExeFileName);
        }

        /// <summary>
        /// Because this is async void, callers return before the copy, extraction and launch
        /// finish; any failure along the way, including a rejected signature lookup, is only logged
        /// here.
        /// </summary>
        private async void CopyAndLaunchFileFromDesktopAppFolder(string zipFileName, string exeFileName)
        {
            try
            {
                var packageFolder = await Package.Current.InstalledLocation.GetFolderAsync(DesktopAppFolderName);
                var zipFileStorageFile = await packageFolder.GetFileAsync(zipFileName);
                // Copies the zip into local app data, replacing an earlier copy, and reassigns the
                // variable so extraction reads the copy rather than the packaged file.
                zipFileStorageFile = await zipFileStorageFile.CopyAsync(ApplicationData.Current.LocalFolder, zipFileName, NameCollisionOption.ReplaceExisting);
                Compression.ExtractFile(zipFileStorageFile.Path, ApplicationData.Current.LocalFolder.Path, true);
                LaunchFile(ApplicationData.Current.LocalFolder.Path, exeFileName, CertificateHashString);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }
        }

        internal void LaunchFile(string filePath, string fileName, string certificateHashString)
        {
            string fullFilePath = $"{filePath}\\{fileName}";
            // CreateFromSignedFile throws for an unsigned file, and when called from the zip path
            // that exception ends in the catch above.
            System.Security.Cryptography.X509Certificates.X509Certificate certificate = System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(fullFilePath);
            string hashString = certificate.GetCertHashString();
            // Both the hash match and a valid signature are needed, so a file signed with another
            // certificate is never started.
            if (hashString == certificateHashString && SignedFile.IsSignatureValid(fullFilePath))
            {
                // FileName is relative and WorkingDirectory is the extraction folder, so the
                // executable is resolved in that folder.
                Process process = new Process
                {
                    StartInfo =
                    {
                        WorkingDirectory = filePath,
                        FileName = fileName
                    }
                };
                process.Start();
            }
        }

        public bool IsFirewallAllowed(string packageName)
        {
            // The rule name is the package name followed by a display-name resource reference, and
            // the result is true only if that rule is enabled and allows all profiles.
            return Firewall.RuleIsEnabledAndAllowedAllProfile($"{packageName}?ms-resource://QUAVILORELECTRONICSCoLtd.QuavilorFlux/Resources/DisplayName");
        }

        /// <summary>
        /// Fire-and-forget: callers can't await the unpairing or observe its failure.
        /// </summary>
        public async void UnpairBleDevice(string bluetoothDeviceId)
        {
            await BluetoothConnection.UnpairBleDeviceAsync(bluetoothDeviceId);
        }

        /// <summary>
        /// Exceptions are logged and not rethrown, so a failure here doesn't reach SystemEvents.
        /// </summary>
        internal void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            try
            {
                LogManager.Instance.Write($"Reason : {e.Reason.ToString()}");

                switch (e.Reason)
                {
                    case SessionSwitchReason.SessionLock:
                        // Clears the device before notifying, so the app sees no authenticated
                        // device when the lock callback arrives.
                        AuthenticationLocalSettings.AuthenticatedDevice = null;
                        CompanionDeviceServiceCallback.CreateCallback().OnSessionLocked();
                        break;
                    case SessionSwitchReason.ConsoleDisconnect:
                        AuthenticationLocalSettings.AuthenticatedDevice = null;
                        break;
                    // Any other reason, such as an unlock, leaves the authenticated device as it
                    // is.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }
        }

        internal void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Session end is a third path that clears the authenticated device, together with lock
            // and console disconnect.
            AuthenticationLocalSettings.AuthenticatedDevice = null;
        }

        /// <summary>
        /// The event arguments are ignored, and the changed key comes from
        /// ValnoRiaSettings.DataChangedKey.
        /// </summary>
        internal void Current_DataChanged(ApplicationData sender, object args)
        {
            OpenUsbByDataChangedKey(ValnoRiaSettings.DataChangedKey);
        }

        /// <summary>
        /// For example, the key "AuthenticationPortNumber" opens a connection on the stored
        /// authentication port, and any key other than the two port names does nothing.
        /// </summary>
        internal void OpenUsbByDataChangedKey(string dataChangedKey)
        {
            if (dataChangedKey == nameof(ValnoRiaSettings.AuthenticationPortNumber))
            {
                LogManager.Instance.Write($"AuthenticationPortNumber");

                OpenUsbFromPortNumber(ValnoRiaSettings.ValnoRiaConnectionType, ValnoRiaSettings.AuthenticationPortNumber);
            }
            else if (dataChangedKey == nameof(ValnoRiaSettings.NotificationPortNumber))
            {
                LogManager.Instance.Write($"NotificationPortNumber");

                OpenUsbFromPortNumber(ValnoRiaSettings.ValnoRiaConnectionType, ValnoRiaSettings.NotificationPortNumber);
            }
        }

        internal void OpenUsbFromPortNumber(ValnoRiaConnectionType type, int portNumber)
        {
            // Non-USB connection types are ignored, so a port change doesn't open a connection
            // while Bluetooth or another type is selected.
            if (type == ValnoRiaConnectionType.Usb)
            {
                OpenUsbConnection(portNumber);
            }
        }
    }
}
