/*
 * Drives Wi-Fi, mobile hotspot and Wi-Fi Direct operations by name through Call, as the app would.
 * Each test checks the service's replies along with what the phone side receives or sends back.
 * Every test relies on the ServiceSession constructor for the channel and settings. Three of them
 * also run StartSession so the handshake is done before radio commands are issued.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ConnectionManagerService;
using Phone;
using Quavilor.ApplicationModel.AppService;
using Quavilor.Devices.Radios;
using Quavilor.Devices.WiFi;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Quavilor.ValnoRia.Notification.Configuration;
using Quavilor.ValnoRia.Notification.Connection;
using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Notification.Managers;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The radio operations of ConnectionManagerService through ChildService on the app-service
    /// channel, as the program joins it, with the phone stand-in's notification channel and radios
    /// on a free port: Wi-Fi radio and adapter, mobile hotspot, Wi-Fi Direct.
    /// </summary>
    public class RadioTests : ServiceSession
    {
        public RadioTests()
        {
            // The Radios object gets the phone, its channel and the test folder but isn't kept.
            // The tests read only its static HotspotSsid.
            new Radios(phone, phoneChannel, TestData.Folder);
        }

        [Fact]
        public void WiFiTurnsOffAndBackOnThroughTheAdapterAndTheRadio()
        {
            // Call returns object, so expected values are compared as boxed values of the same
            // type: true must be a bool and -1 an int.
            Assert.Equal(true, Call("IsWiFiAvailable"));
            Assert.Equal(true, Call("TurnOffWiFi"));
            Assert.Equal(false, Call("IsWiFiOn"));
            Assert.Equal(true, Call("EnsureNetworkAvailable"));
            Assert.Equal(true, Call("IsWiFiOn"));

            // One radio: turned on by radio access, the adapter's radio is on.
            Assert.Equal(true, Call("TurnOffWiFi"));
            Assert.True(RadioController.TurnOnWiFiWithRadioAccess().Result);
            Assert.Equal(true, Call("IsWiFiOn"));
            Assert.Equal(true, Call("TurnOnWiFi"));
            Assert.Equal(-1, Call("GetNetworkAdapterErrorCode", "Wi-Fi"));
        }

        [Fact]
        public void MobileHotspotIsEnabledOnThePhoneJoinedWithItsInfoAndDisabled()
        {
            StartSession();
            // The phone receives an ENABLE control command, and the status then has to reach
            // Connected within WaitUntil's limit.
            Call("StartMobileHotspot", true, true);
            NextPhoneCommand("RecvHotspotControlCommand", "ENABLE");
            WaitUntil(() => HotspotControlManager.Instance.HotspotStatus == HotspotStatus.Connected);
            // There must be exactly one WLAN interface, and it must be connected on the profile
            // named by the hotspot's SSID.
            Assert.Equal(Radios.HotspotSsid, new WlanClient().Interfaces.Single().CurrentConnection.profileName);

            // Past the code's check, 5 s after joining, that the connection is the hotspot's.
            Thread.Sleep(6000);
            // The session info comes back as XML text, so the status is matched as its raw number
            // between tags.
            Assert.Contains("<HotspotStatus>3<", (string)Call("GetNotificationSessionInfos"));

            Call("StopMobileHotspot");
            NextPhoneCommand("RecvHotspotControlCommand", "DISABLE");
            WaitUntil(() => HotspotControlManager.Instance.HotspotStatus == HotspotStatus.Disconnected);
            // Stopping sends DISABLE and must leave the interface itself disconnected, not only
            // the manager's status.
            Assert.Equal(Wlan.WlanInterfaceState.Disconnected, new WlanClient().Interfaces.Single().InterfaceState);
        }

        [Fact]
        public void HotspotJoinedWithWiFiOffTurnsWiFiOnAndItsLinkEndsWhenWiFiIsTurnedOff()
        {
            StartSession();
            Call("TurnOffWiFi");
            Call("StartMobileHotspot", true, true);
            NextPhoneCommand("RecvHotspotControlCommand", "ENABLE");
            WaitUntil(() => HotspotControlManager.Instance.HotspotStatus == HotspotStatus.Connected);
            // Joining the hotspot with the radio off has turned Wi-Fi on.
            Assert.Equal(true, Call("IsWiFiOn"));

            // Once the code watches the link, 5 s after joining.
            Thread.Sleep(6000);
            // Turning Wi-Fi off ends the link, and the manager has to notice this on its own.
            Call("TurnOffWiFi");
            WaitUntil(() => HotspotControlManager.Instance.HotspotStatus == HotspotStatus.Disconnected);
            Assert.Contains("<HotspotStatus>1<", (string)Call("GetNotificationSessionInfos"));
            // Wi-Fi is turned back on so the radio isn't left off for whatever runs next.
            Call("TurnOnWiFi");
        }

        [Fact]
        public void WiFiDirectConnectsToThePhoneAsGroupOwnerAndDisconnects()
        {
            StartSession();
            Call("ConnectWiFiDirect");
            NextPhoneCommand("RecvWidiStartMemberCommand");
            Assert.Equal(true, Call("IsWiFiDirectConnecting"));
            Assert.Contains("\"LocalHostName\":\"127.0.0.1\"", NextCallback("OnWiFiDirectConnected"));
            Assert.Equal(true, Call("IsWiFiDirectConnected"));
            Assert.Equal(false, Call("IsWiFiDirectConnecting"));

            // The phone side sends a status change itself as a version-14 message, and the service
            // must pass it on as a callback.
            phoneChannel.Send("{\"CMD\":\"RecvWidiStatusChangedCommand\",\"VERSION\":14,\"BODY\":{\"widiStatusInfoData\":{\"status\":\"WIDI_CONNECTED\"}}}").Wait();
            NextCallback("OnWiFiDirectStatusChanged");

            // Disconnecting sends the stop command to the phone before the disconnected callback
            // arrives.
            Call("DisconnectWiFiDirect", true, (int)WiFiDirectDisconnectReason.None);
            NextPhoneCommand("RecvWidiStopMemberCommand");
            NextCallback("OnWiFiDirectDisconnected");
            Assert.Equal(false, Call("IsWiFiDirectConnected"));
        }

        [Fact]
        public void WiFiDirectToAPhoneThatNeverAnswersTimesOut()
        {
            using (var silent = new NotificationChannel(phone, true))
            {
                // This channel's port replaces the session's, so the service connects to a channel
                // that has no Received handler attached.
                ValnoRiaSettings.NotificationPortNumber = silent.Port;
                // StartService is called directly rather than through StartSession, because no
                // handshake is looked for on this channel.
                Call("StartService");
                WaitUntil(() => (bool)Call("IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion", 14));
                Call("ConnectWiFiDirect");
                WaitUntil(() => (bool)Call("IsWiFiDirectConnecting"));

                string callback = null;
                var until = DateTime.Now.AddSeconds(25);
                // Callbacks are taken one second at a time for up to 25 seconds, and any that
                // aren't OnWiFiDirectDisconnected are dropped. The loop body is empty because the
                // condition does the work.
                while (DateTime.Now < until && !(callbacks.TryTake(out callback, 1000) && callback.StartsWith("OnWiFiDirectDisconnected")))
                {
                }

                // If the deadline passes first, callback holds null or the last other callback,
                // and this check fails.
                Assert.Contains("\"Reason\":" + (int)WiFiDirectDisconnectReason.InitializationFailed, callback);
                Assert.Equal(false, Call("IsWiFiDirectConnecting"));
            }
        }
    }
}
