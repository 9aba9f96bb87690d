// Stand-in for the radios of the PC (Windows.Devices.Radios): one Bluetooth radio, on at start with
// its state kept in memory, and one Wi-Fi radio, the Wi-Fi adapter stand-in's (stubs/native/wlanapi.c):
// "On" or "Off" in WiFiRadio.txt in the app data folder (on while there is none), and turning it off
// leaves the joined network (WiFiConnection.txt). No hardware is switched. Access is always allowed.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Radios
{
    public enum RadioState
    {
        Unknown,
        On,
        Off,
    }

    public enum RadioKind
    {
        Other,
        WiFi,
        Bluetooth,
    }

    public enum RadioAccessStatus
    {
        Unspecified,
        Allowed,
    }

    public sealed class Radio
    {
        internal static readonly Radio[] All =
        {
            new Radio(@"Radio#Bluetooth", RadioKind.Bluetooth),
            new Radio(@"Radio#WiFi", RadioKind.WiFi),
        };

        private Radio(string id, RadioKind kind)
        {
            Id = id;
            Kind = kind;
        }

        private RadioState state = RadioState.On;

        internal string Id { get; }

        public RadioKind Kind { get; }

        private static string WiFiRadioPath => Path.Combine(Storage.AppDataFolder.Get(), "WiFiRadio.txt");

        public RadioState State
        {
            get
            {
                if (Kind != RadioKind.WiFi)
                {
                    return state;
                }

                return File.Exists(WiFiRadioPath) && File.ReadAllText(WiFiRadioPath).Trim() == "Off" ? RadioState.Off : RadioState.On;
            }
        }

        public static string GetDeviceSelector()
        {
            return @"Radio";
        }

        public static IAsyncOperation<RadioAccessStatus> RequestAccessAsync()
        {
            return AsyncInfo.Run(token => Task.FromResult(RadioAccessStatus.Allowed));
        }

        public static IAsyncOperation<Radio> FromIdAsync(string deviceId)
        {
            return AsyncInfo.Run(token => Task.FromResult(All.FirstOrDefault(radio => radio.Id == deviceId)));
        }

        public static IAsyncOperation<IReadOnlyList<Radio>> GetRadiosAsync()
        {
            return AsyncInfo.Run(token => Task.FromResult<IReadOnlyList<Radio>>(All));
        }

        public IAsyncOperation<RadioAccessStatus> SetStateAsync(RadioState value)
        {
            if (Kind != RadioKind.WiFi)
            {
                state = value;
            }
            else
            {
                File.WriteAllText(WiFiRadioPath, value == RadioState.Off ? "Off" : "On");
                if (value == RadioState.Off)
                {
                    File.Delete(Path.Combine(Storage.AppDataFolder.Get(), Networking.Connectivity.ConnectionProfile.WiFiConnectionFileName));
                }
            }

            return AsyncInfo.Run(token => Task.FromResult(RadioAccessStatus.Allowed));
        }
    }
}
