// Stand-in for the radios of the PC (Windows.Devices.Radios): one Bluetooth radio and one Wi-Fi
// radio, both on at start; their states are kept in memory and no hardware is switched. Access is
// always allowed.
using System.Collections.Generic;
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

        internal string Id { get; }

        public RadioKind Kind { get; }

        public RadioState State { get; private set; } = RadioState.On;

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
            State = value;
            return AsyncInfo.Run(token => Task.FromResult(RadioAccessStatus.Allowed));
        }
    }
}
