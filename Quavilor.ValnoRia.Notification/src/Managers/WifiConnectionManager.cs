/*
 * Connects the machine to a Wi-Fi network by writing a WLAN profile for the given SSID and
 * password and connecting through it. On Disconnect it deletes that profile when the current
 * connection uses it. Connect uses the first interface that is not NotReady, checks the state
 * again after a short wait, and deletes the profile when the link does not come up. Disconnect
 * clears IsConnected and raises needDisconnect, which Connect checks before reporting success, so
 * a Disconnect during that wait makes Connect fail. When the interface is powered down, Connect
 * tries to turn Wi-Fi on but still returns false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Quavilor.Devices.WiFi;
using Quavilor.ValnoRia.Settings;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.ValnoRia.Notification.Managers
{
    internal class WifiConnectionManager
    {
        private static WifiConnectionManager instance;

        /// <summary>
        /// Compared with the exception's HResult. The unchecked cast is needed because the value
        /// does not fit in a positive int.
        /// </summary>
        private const uint WLAN_INTERFACE_IS_POWERED_DOWN = 0x80004005;

        private bool isConnected;
        /// <summary>
        /// Passed to ConnectSynchronously as its timeout.
        /// </summary>
        private const int ConnectTimeout = 10000;
        private string profileNameSsid;
        /// <summary>
        /// Set to false at the start of Connect and to true by Disconnect; Connect reads it right
        /// after clearing it, where that early return never fires, and again before reporting success.
        /// </summary>
        private bool needDisconnect;
        /// <summary>
        /// Created on the first read and reused. The constructor is private, so this is the only
        /// instance.
        /// </summary>
        public static WifiConnectionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WifiConnectionManager();
                }
                return instance;
            }
        }

        public bool IsConnected
        {
            get { return isConnected; }
            set { isConnected = value; }
        }

        private WifiConnectionManager()
        {
            //Nothing to do
        }

        private static string StringToHex(string str)
        {
            try
            {
                return BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(str)).Replace("-", "");
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + str + ", " + e.Message);
            }
            return "";
        }

        /// <summary>
        /// Wi-Fi Direct 
        /// </summary>
        public async Task<bool> Connect(string ssid, string bssid, string password)
        {
            needDisconnect = false;
            // The password is logged only when it is empty; any other value is logged as
            // asterisks.
            LogManager.Instance.WriteWiFiConnectionManagerConnect(ssid, bssid, string.IsNullOrEmpty(password) ? password : "********");
            if (needDisconnect == true)
            {
                return false;
            }
            try
            {
                using (var client = new WlanClient())
                {
                    LogManager.Instance.Write($"WLAN Interface count : {client.Interfaces.Count()}");
                    foreach (var wlanIface in client.Interfaces)
                    {
                        LogManager.Instance.WriteWiFiConnectionManagerConnectLoop(wlanIface.InterfaceName, wlanIface.InterfaceDescription, wlanIface.InterfaceState.ToString());

                        // Interfaces in NotReady are skipped. Every branch below returns or
                        // breaks, so at most one interface is tried.
                        if (wlanIface.InterfaceState != Wlan.WlanInterfaceState.NotReady)
                        {
                            // Hex of the SSID bytes, passed unescaped since hex digits need no XML
                            // escaping. The SSID itself is escaped inside GetProfileXml.
                            var mac = GetProfileMac(ssid);

                            // Writes the profile for all users. The reason code is only logged and
                            // does not stop the attempt.
                            var wlanReasonCode = wlanIface.SetProfile(Wlan.WlanProfileFlags.AllUser, GetProfileXml(password, ssid, mac), true);

                            LogManager.Instance.Write($"wlanReasonCode : {wlanReasonCode}");

                            LogManager.Instance.WriteAddress(mac);

                            bool isConnectSuccessful = wlanIface.ConnectSynchronously(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, ssid, ConnectTimeout);
                            
                            if (isConnectSuccessful == true)
                            {
                                // ConnectSynchronously() do not verify actual connection success
                                await Task.Delay(200);

                                LogManager.Instance.Write($"ConnectSynchronously true. state : {wlanIface.InterfaceState}");

                                //Authentication fail -> state : NotReady
                                //Assoiciating / Authenticating done -> state : Connected
                                if (wlanIface.InterfaceState == Wlan.WlanInterfaceState.Connected && !needDisconnect)
                                {
                                    this.profileNameSsid = ssid;
                                    IsConnected = true;
                                    return true;
                                }
                                else
                                {
                                    // Deletes the profile named after the SSID, so a failed or
                                    // cancelled attempt does not keep the one just written under
                                    // that name.
                                    wlanIface.DeleteProfile(ssid);
                                    break;
                                }
                            }
                            else
                            {
                                //Authentication fail
                                wlanIface.DeleteProfile(ssid);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write(e.Message);
                // On a powered-down interface Wi-Fi is turned back on, but the call still returns
                // false and the caller has to connect again.
                if (e.HResult == unchecked((int)WLAN_INTERFACE_IS_POWERED_DOWN))
                {
                    LogManager.Instance.Write("The wireless local area network interface is powered down - Try to turn on Wi-Fi");
                    await TurnOnWiFiAgain();
                }
            }
            // Also reached when there are no interfaces or none is ready.
            return false;
        }

        private string GetProfileMac(string profileName)
        {
            // Turns the name's bytes into hex with no separators. For example, "ab" gives bytes
            // 0x61 0x62 and the string "6162".
            return BitConverter.ToString(GetProfileNameBytes(profileName)).Replace("-", string.Empty);
        }

        private byte[] GetProfileNameBytes(string profileName)
        {
            return IsASCII(profileName) ? System.Text.Encoding.ASCII.GetBytes(profileName) : System.Text.Encoding.UTF8.GetBytes(profileName);
        }

        private bool IsASCII(string value)
        {
            // Equal only when every character takes one UTF-8 byte. An SSID with one accented
            // letter has more bytes than characters, so it goes to UTF-8.
            return System.Text.Encoding.UTF8.GetByteCount(value) == value.Length;
        }

        private string GetProfileXml(string password, string ssid, string mac)
        {
            // A non-empty password picks the WPA2-PSK AES profile, and a null or empty one picks
            // the open profile. Both the password and SSID are escaped for XML first.
            return !string.IsNullOrEmpty(password) ? GetSecuredProfile(System.Security.SecurityElement.Escape(password), System.Security.SecurityElement.Escape(ssid), mac) : GetNonSecuredProfile(System.Security.SecurityElement.Escape(ssid), mac);
        }

        private string GetSecuredProfile(string password, string profileName, string mac)
        {
            // Values arrive already escaped for XML by GetProfileXml, so characters like less-than
            // or ampersand in an SSID or password stay plain text.
            var profileFormat = "<?xml version=\"1.0\"?>"
                + "<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">"
                + "<name>{0}</name>"
                + "<SSIDConfig>"
                + "<SSID>"
                + "<hex>{1}</hex>"
                + "<name>{0}</name>"
                + "</SSID>"
                + "<nonBroadcast>false</nonBroadcast>"
                + "</SSIDConfig>"
                + "<connectionType>ESS</connectionType>"
                + "<connectionMode>manual</connectionMode>"
                + "<MSM>"
                + "<security>"
                + "<authEncryption>"
                + "<authentication>WPA2PSK</authentication>"
                + "<encryption>AES</encryption>"
                + "<useOneX>false</useOneX>"
                + "</authEncryption>"
                + "<sharedKey>"
                + "<keyType>passPhrase</keyType>"
                + "<protected>false</protected>"
                + "<keyMaterial>{2}</keyMaterial>"
                + "</sharedKey>"
                + "</security>"
                + "</MSM>"
                + "</WLANProfile>";

            return string.Format(profileFormat, profileName, mac, password);
        }

        private string GetNonSecuredProfile(string profileName, string mac)
        {
            // Uses open authentication with no encryption, and also turns MAC randomization off
            // through the v3 schema element.
            var profileFormat = "<?xml version=\"1.0\"?>\r\n"
                + "<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">\r\n"
                + "\t<name>{0}</name>\r\n"
                + "\t<SSIDConfig>\r\n"
                + "\t\t<SSID>\r\n"
                + "\t\t\t<hex>{1}</hex>\r\n"
                + "\t\t\t<name>{0}</name>\r\n"
                + "\t\t</SSID>\r\n"
                + "\t</SSIDConfig>\r\n"
                + "\t<connectionType>ESS</connectionType>\r\n"
                + "\t<connectionMode>manual</connectionMode>\r\n"
                + "\t<MSM>\r\n"
                + "\t\t<security>\r\n"
                + "\t\t\t<authEncryption>\r\n"
                + "\t\t\t\t<authentication>open</authentication>\r\n"
                + "\t\t\t\t<encryption>none</encryption>\r\n"
                + "\t\t\t\t<useOneX>false</useOneX>\r\n"
                + "\t\t\t</authEncryption>\r\n"
                + "\t\t</security>\r\n"
                + "\t</MSM>\r\n"
                + "\t<MacRandomization xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v3\">\r\n"
                + "\t\t<enableRandomization>false</enableRandomization>\r\n"
                + "\t</MacRandomization>\r\n"
                + "</WLANProfile>\r\n";
            return string.Format(profileFormat, profileName, mac);
        }

        private async Task TurnOnWiFiAgain()
        {
            // Falls back to the radio access path only when the plain call returns false.
            if (!Quavilor.Devices.Radios.RadioController.TurnOnWiFi())
            {
                await Quavilor.Devices.Radios.RadioController.TurnOnWiFiWithRadioAccess();
            }
        }

        public async Task Disconnect(string ssid)
        {
            // Raised before the IsConnected check, so a Connect still waiting on its delay fails
            // even when this call returns early.
            needDisconnect = true;
            if (IsConnected == false)
            {
                return;
            }
            // Cleared before any WLAN work, so IsConnected reads false even when the SSID is empty
            // or the delete throws.
            IsConnected = false;
            try
            {
                if (string.IsNullOrEmpty(ssid))
                {
                    return;
                }
                LogManager.Instance.Write($"(+)");
                using (var client = new WlanClient())
                {
                    var wlanIface =
                        client.Interfaces.FirstOrDefault(x => x.InterfaceState == Wlan.WlanInterfaceState.Connected);
                    if (wlanIface == null)
                    {
                        return;
                    }
                    if (wlanIface.CurrentConnection.isState == Wlan.WlanInterfaceState.Connected)
                    {
                        // The profile is deleted only when the current connection uses the profile
                        // named after this SSID. A connection to another network is left alone.
                        if (wlanIface.CurrentConnection.profileName == ssid)
                        {
                            wlanIface.DeleteProfile(ssid);
                            LogManager.Instance.WriteWiFiConnectionManagerDisconnect(ssid);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }
        }
    }
}
