/*
 * Checks and switches the Bluetooth and Wi-Fi radios, and looks up network adapters by name.
 * Bluetooth work goes through the Windows Radio API: each Bluetooth method finds the radio again
 * through GetBluetoothRadioAsync and keeps no state between calls. Wi-Fi work mostly goes through
 * a WlanClient that each method creates and disposes itself, and one method uses the Radio API
 * instead. Adapter presence and health come from a WMI query on Win32_NetworkAdapter, read through
 * a shared query string and a sentinel error code. Almost every method catches its own exceptions,
 * logs them and returns false, null or a default value, so callers cannot tell a failure from a
 * negative answer.
 */
using Quavilor.Devices.Enums;
using Quavilor.Devices.WiFi;
using Quavilor.Foundation.Diagnostics;
using System;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using Windows.Networking.Proximity;

namespace Quavilor.Devices.Radios
{
    public sealed class RadioController
    {
        /// <summary>
        /// Returns true only when the user or system grants radio access. Any other access status
        /// gives false. Unlike the other methods, this one has no try/catch, so an exception from
        /// RequestAccessAsync reaches the caller.
        /// </summary>
        public static async Task<bool> IsRadioAccessAllowed()
        {
            LogManager.Instance.Write("(+)");

            var _isSucess = false;
            var accessStatus = await Windows.Devices.Radios.Radio.RequestAccessAsync();
            if (accessStatus == RadioAccessStatus.Allowed)
            {
                _isSucess = true;
            }
            return _isSucess;
        }

        /// <summary>
        /// Lists every radio device with Radio.GetDeviceSelector and picks the first one whose Id
        /// contains bluetoothString. Contains is case-sensitive, so "bluetooth" would not match an
        /// Id that holds "Bluetooth". Returns null when no Id matches or when the lookup throws.
        /// </summary>
        public static async Task<Radio> GetBluetoothRadioAsync(string bluetoothString = "Bluetooth")
        {
            try
            {
                var deviceInformationCollection = await DeviceInformation.FindAllAsync(Radio.GetDeviceSelector());
                var device = deviceInformationCollection.FirstOrDefault(x => x.Id.Contains(bluetoothString));
                if (device != null)
                {
                    var radio = await Windows.Devices.Radios.Radio.FromIdAsync(device.Id);
                    return radio;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write(e.Message);
            }
            return null;
        }

        public static async Task<bool> IsBluetoothAvailable()
        {
            try
            {
                var radio = await GetBluetoothRadioAsync();
                // A missing radio returns at once, so the "Bluetooth Unavailable" line is not
                // logged in this case.
                if (radio == null)
                    return false;

                // Off and On both count as available because the radio exists and can be switched.
                // Disabled, Unknown and any other state fall through and give false.
                if (radio.State == RadioState.Off || radio.State == RadioState.On)
                {
                    LogManager.Instance.Write(@"Bluetooth Available");
                    return true;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write(e.Message);
            }

            LogManager.Instance.Write(@"Bluetooth Unavailable");
            return false;
        }

        public static async Task<bool> IsBluetoothOn()
        {
            bool isBluetoothOn = false;
            try
            {
                var radio = await GetBluetoothRadioAsync();
                // Returning here skips the final log line, so a missing radio leaves no "= False"
                // entry.
                if (radio == null)
                    return false;

                if (radio.State == RadioState.On)
                {
                    isBluetoothOn = true;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }
            LogManager.Instance.Write("= " + isBluetoothOn.ToString());
            return isBluetoothOn;
        }

        public static async Task<bool> TurnOnBluetooth()
        {
            var isSucess = false;
            try
            {
                // The access result is ignored here. A refused request only shows up later, as a
                // non-Allowed status from SetStateAsync.
                await Windows.Devices.Radios.Radio.RequestAccessAsync();
                var radio = await GetBluetoothRadioAsync();
                if (radio != null)
                {
                    var radioAccessStatus = await radio.SetStateAsync(RadioState.On);
                    // SetStateAsync reports a RadioAccessStatus rather than the new radio state.
                    // Only Allowed counts as success.
                    if (radioAccessStatus == RadioAccessStatus.Allowed)
                    {
                        isSucess = true;
                    }
                }
                else
                {
                    // This early return skips the "Success" log, unlike the failure paths further
                    // down.
                    return false;
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write(@"Exception : " + e.Message);
            }
            LogManager.Instance.Write("Success : " + isSucess.ToString());
            return isSucess;
        }

        public static bool IsWiFiAvailable()
        {
            try
            {
                using (WlanClient client = new WlanClient())
                {
                    // Returns true on the first interface that is Connected or Disconnected.
                    // Interfaces in any other state are skipped, and an empty interface list gives
                    // false.
                    foreach (WlanClient.WlanInterface wlanInterface in client.Interfaces)
                    {
                        if (wlanInterface.InterfaceState == Wlan.WlanInterfaceState.Connected ||
                            wlanInterface.InterfaceState == Wlan.WlanInterfaceState.Disconnected)
                        {
                            LogManager.Instance.Write(string.Format(@"WiFi Available ({0})", wlanInterface.InterfaceState));
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // This handler logs the whole exception, stack included, while the other handlers
                // log only its Message.
                LogManager.Instance.Write(@"Exception : " + e);
            }

            LogManager.Instance.Write(@"WiFi Unavailable");
            return false;
        }

        public static bool IsWiFiOn()
        {
            var isOn = false;
            try
            {
                // Each call opens and disposes its own WlanClient, so calling several of these
                // Wi-Fi methods in a row opens several clients.
                using (var wlanClient = new WlanClient())
                {
                    isOn = wlanClient.IsWiFiOn();
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }
            LogManager.Instance.Write(string.Format(@"{0}", isOn));
            return isOn;
        }

        public static bool TurnOnWiFi()
        {
            var isSuccess = false;
            try
            {
                using (WlanClient wlanClient = new WlanClient())
                {
                    isSuccess = wlanClient.TurnOnWiFi();
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }
            LogManager.Instance.Write(string.Format(@"isSuccess : {0}", isSuccess));
            return isSuccess;
        }

        public static async Task<bool> TurnOnWiFiWithRadioAccess()
        {
            bool isSuccess = false;
            try
            {
                await Windows.Devices.Radios.Radio.RequestAccessAsync();
                // Takes the first radio of kind WiFi from the Radio API instead of WlanClient. If
                // the system has no Wi-Fi radio, the method gives false without trying to switch
                // anything on.
                var wiFiAdapter = (await Windows.Devices.Radios.Radio.GetRadiosAsync()).FirstOrDefault(c => c.Kind == RadioKind.WiFi);
                if (wiFiAdapter != null)
                {
                    var radioAccessStatus = await wiFiAdapter.SetStateAsync(RadioState.On);
                    if (radioAccessStatus == RadioAccessStatus.Allowed)
                    {
                        isSuccess = true;
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }
            LogManager.Instance.Write(string.Format(@"isSuccess : {0}", isSuccess));
            return isSuccess;
        }

        public static bool TurnOffWiFi()
        {
            var isSuccess = false;
            try
            {
                using (WlanClient wlanClient = new WlanClient())
                {
                    isSuccess = wlanClient.TurnOffWiFi();
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
            }
            LogManager.Instance.Write(string.Format(@"isSuccess : {0}", isSuccess));
            return isSuccess;
        }

        /// <summary>
        /// 무선 사용 가능 여부를 확인합니다.
        /// </summary>
        /// <returns> true : 무선 사용 가능 </returns>
        public static bool EnsureNetworkAvailable()
        {
            var isAvailable = false;
            try
            {
                // IsWiFiAvailable already logs "WiFi Unavailable", so this path writes that line
                // twice.
                if (!RadioController.IsWiFiAvailable())
                {
                    LogManager.Instance.Write(@"WiFi Unavailable");
                    return false;
                }

                // The conditional short-circuits, so TurnOnWiFi runs only when Wi-Fi is found off.
                // A radio that is already on is left alone.
                isAvailable = RadioController.IsWiFiOn() ? true : RadioController.TurnOnWiFi();
            }
            catch (Exception e)
            {
                LogManager.Instance.Write(@"Exception : " + e.Message);
            }
            LogManager.Instance.Write(string.Format(@"isAvailable : {0}", isAvailable));
            return isAvailable;
        }

        /// <summary>
        /// Wi-Fi Direct 사용 가능 여부를 확인합니다.
        /// </summary>
        public static bool IsWiFiDirectAvailable()
        {
            // Reads the Browse flag out of the SupportedDiscoveryTypes bit mask. Other discovery
            // flags, such as Triggered, do not affect the result.
            if ((PeerFinder.SupportedDiscoveryTypes & PeerDiscoveryTypes.Browse) != PeerDiscoveryTypes.Browse)
            {
                LogManager.Instance.Write("Peer discovery using Wi-Fi Direct is not supported.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 장치 목록에 있는지 확인합니다.
        /// 이 함수로 장치의 유무는 알 수 있으나, 사용 가능 여부는 알 수 없습니다.
        /// </summary>
        /// <param name="name">장치 이름</param>
        public static bool IsExistNetworkAdapter(string name)
        {
            // If an adapter has the matching name but a null ConfigManagerErrorCode, the lookup
            // keeps scanning and can end at the sentinel. Such an adapter then counts as not
            // existing.
            return GetNetworkAdapterConfigManagerErrorCode(name) != UnknownErrorCode;
        }

        /// <summary>
        /// 장치 활성화 여부를 확인합니다.
        /// 이 함수로 장치 활성화 여부는 알 수 있으나, ConfigManagerErrorCode가 정상 반환되어도
        /// 무선 장치의 하드웨어 스위치가 꺼져있으면 비활성화가 되므로 사용 가능 여부는 다시 확인해야 합니다.
        /// </summary>
        /// <param name="name">장치 이름</param>
        public static bool IsEnabledNetworkAdapter(string name)
        {
            // Only a code of zero counts as enabled. Every nonzero code gives false, and so does
            // the sentinel returned when no adapter matches.
            return GetNetworkAdapterConfigManagerErrorCode(name) == 0;
        }

        /// <summary>
        /// 원하는 이름의 장치가 혹시 목록에 없더라도 에러가 나서 UnknownErrorCode가 반환되지 않도록 주의해야 합니다.
        /// </summary>
        /// <param name="name">장치 이름</param>
        private static uint GetNetworkAdapterConfigManagerErrorCode(string name)
        {
            try
            {
                // Names are compared with ==, which is an exact, case-sensitive ordinal match. The
                // first match that has a non-null code is returned, and later adapters with the
                // same name are never looked at.
                var searcher = new ManagementObjectSearcher(new SelectQuery(SelectNetworkAdapterQuery));
                foreach (var instance in searcher.Get())
                {
                    if (instance[@"Name"] != null)
                    {
                        var curName = (string)instance[@"Name"];
                        if (curName == name)
                        {
                            LogManager.Instance.Write(string.Format(@"{0}{1}", @"Name : ", name));
                            if (instance[@"ConfigManagerErrorCode"] != null)
                            {
                                var code = (uint)instance[@"ConfigManagerErrorCode"];
                                LogManager.Instance.Write(string.Format(@"{0}{1}", @"ConfigManagerErrorCode : ", code));
                                return code;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Instance.Write(@"Exception : " + e.Message);
            }
            // Reached when no adapter matches or when the WMI query throws. Callers cannot tell
            // these two cases apart.
            return UnknownErrorCode;
        }
        /// <summary>
        /// ConfigManagerErrorCode를 enum으로 반환합니다.
        /// </summary>
        /// <param name="name">장치 이름</param>
        public static DeviceManagerErrorCode GetNetworkAdapterErrorCode(string name)
        {
            // There are three outcomes. The result stays None when no adapter has this name,
            // becomes NoValue when the name matches but the code is null, and otherwise holds the
            // WMI code cast to the enum.
            var ret = DeviceManagerErrorCode.None;
            try
            {
                var searcher = new ManagementObjectSearcher(new SelectQuery(SelectNetworkAdapterQuery));
                foreach (var instance in searcher.Get())
                {
                    if (instance[@"Name"] != null)
                    {
                        var curName = (string)instance[@"Name"];
                        if (curName == name)
                        {
                            LogManager.Instance.Write(string.Format(@"{0}{1}", @"Name : ", name));
                            // The loop goes on after NoValue, so a later adapter with the same
                            // name and a non-null code replaces it. Only a non-null code ends the
                            // loop through break.
                            ret = DeviceManagerErrorCode.NoValue;
                            if (instance[@"ConfigManagerErrorCode"] != null)
                            {
                                var temp = (uint)instance[@"ConfigManagerErrorCode"];
                                LogManager.Instance.Write(string.Format(@"ErrorCode : {0}", temp));
                                // Casting the uint gives an enum value even if the number matches
                                // no named member of DeviceManagerErrorCode.
                                ret = (DeviceManagerErrorCode)temp;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // If an exception occurs after a match, the method returns whatever was set before
                // it, for example NoValue.
                LogManager.Instance.Write(@"Exception : " + e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Selects every column from Win32_NetworkAdapter. Only Name and ConfigManagerErrorCode are
        /// read, and each is still null-checked in code.
        /// </summary>
        private const string SelectNetworkAdapterQuery = "SELECT * FROM Win32_NetworkAdapter WHERE Name != NULL";

        /// <summary>
        /// Equals uint.MaxValue. It marks a failed or empty lookup for IsExistNetworkAdapter and
        /// IsEnabledNetworkAdapter.
        /// </summary>
        private const uint UnknownErrorCode = 0xFFFFFFFF;
    }
}
