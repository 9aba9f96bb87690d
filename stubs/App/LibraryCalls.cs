// Stand-in for the UWP app: its own calls into the libraries, typed on standard input.
//   ConnectionType <Bluetooth|WiFi|Usb>  the connection method chosen in the app's settings
//   Pair [address]                       pairs with the phone at the address (Quavilor.ValnoRia.Authentication); prints the PIN
//   Confirm <yes|no>                     the user's answer to the PIN; yes registers the phone
//   Authenticate [device id]             authenticates a paired phone (the last one paired unless
//                                        given) and prints the session key
//   Preview <url>                        the link preview of a page (Quavilor.Network)
using System;
using System.IO;
using System.Linq;
using Quavilor.Network;
using Quavilor.ValnoRia.Authentication.Identity;
using Quavilor.ValnoRia.Settings;
using Quavilor.ValnoRia.Settings.Authentication;
using Windows.Storage;

namespace App
{
    internal static class LibraryCalls
    {
        private static AuthenticationManager authentication;

        static LibraryCalls()
        {
            RegistrationManager.Instance.PasskeyReceived += (sender, e) =>
            {
                if (e.ErrorCode == CompanionDeviceErrorCode.Success)
                {
                    Console.WriteLine("PIN : " + e.Passkey + " (Confirm yes|no)");
                }
                else
                {
                    Console.WriteLine("Pairing failed : " + e.ErrorCode + (e.ErrorCode == CompanionDeviceErrorCode.MaximumDeviceRegistered ? " (" + sender.MaxRegistrationAvailableDevice + ")" : string.Empty));
                }
            };
            RegistrationManager.Instance.PasskeyConfirmed += async (sender, e) =>
            {
                var errorCode = e.ErrorCode;
                if (errorCode == CompanionDeviceErrorCode.Success)
                {
                    errorCode = await sender.StartRegisteringInAppDevice();
                }

                if (errorCode == CompanionDeviceErrorCode.Success)
                {
                    errorCode = sender.FinishRegisteringInAppDevice(string.Empty);
                }

                if (errorCode == CompanionDeviceErrorCode.Success)
                {
                    sender.StopRegistration();
                    var device = AuthenticationLocalSettings.AppCompanionDevices.First(x => x.DeviceId == sender.Device.DeviceId);
                    Console.WriteLine("Paired : " + device.DeviceId + " " + device.DeviceFriendlyName + " (AuthKey protected, " + device.Configuration.AuthKey.Length + " bytes)");
                }
                else
                {
                    Console.WriteLine("Pairing failed : " + errorCode);
                }
            };
            RegistrationManager.Instance.AuthenticationCompleted += (sender, e) => Console.WriteLine("Pairing failed : " + e.ErrorCode);
        }

        /// <summary>
        /// False when the line is none of these calls.
        /// </summary>
        internal static bool Run(string[] words)
        {
            switch (words[0])
            {
                case "ConnectionType":
                    ValnoRiaSettings.ValnoRiaConnectionType = (ValnoRiaConnectionType)Enum.Parse(typeof(ValnoRiaConnectionType), words[1]);
                    break;
                case "Pair":
                    RegistrationManager.Instance.StartRegistration(string.Empty, words.Length > 1 ? words[1] : string.Empty, ValnoRiaSettings.ValnoRiaConnectionType);
                    break;
                case "Confirm":
                    RegistrationManager.Instance.SendPasskeyConfirm(words[1] == "yes").Wait();
                    break;
                case "Authenticate":
                    Authenticate(words.Length > 1 ? words[1] : AuthenticationLocalSettings.AppCompanionDevices.Last().DeviceId);
                    break;
                case "Preview":
                    Preview(words[1]);
                    break;
                default:
                    return false;
            }

            return true;
        }

        private static void Authenticate(string deviceId)
        {
            authentication = AuthenticationManager.Create(deviceId, AuthenticationKind.InApp);
            authentication.AuthenticationCompleted += (sender, e) =>
            {
                if (e.ErrorCode == CompanionDeviceErrorCode.Success)
                {
                    var device = AuthenticationLocalSettings.AuthenticatedDevice;
                    Console.WriteLine("Authenticated : " + device.DeviceId + " at " + device.RemoteAddress + ", session key " + BitConverter.ToString(device.SessionKey).Replace("-", string.Empty) + ", protocol version " + AuthenticationLocalSettings.TargetAuthenticationProtocolVersion);
                }
                else
                {
                    Console.WriteLine("Authentication failed : " + e.ErrorCode);
                }
            };
            authentication.StartAuthentication();
        }

        private static void Preview(string url)
        {
            var information = HtmlParser.LoadUrlInformation(url, Guid.NewGuid()).Result;
            if (information == null)
            {
                Console.WriteLine("Preview : none");
                return;
            }

            Console.WriteLine("Title : " + information.Title);
            Console.WriteLine("Description : " + information.Description);
            Console.WriteLine("Image : " + Path.Combine(ApplicationData.Current.LocalFolder.Path, information.ImageFileName));
        }
    }
}
