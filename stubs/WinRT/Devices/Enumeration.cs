// Stand-in for device enumeration (Windows.Devices.Enumeration): the devices found are the radios
// of the radio stand-in and the Wi-Fi Direct devices that the Wi-Fi Direct stand-in finds; no other
// device (Bluetooth or other) is attached or paired. A watcher finds what FindAllAsync finds, then
// completes its enumeration.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Radios;
using Windows.Devices.WiFiDirect;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        DeviceInterface,
        Device,
        AssociationEndpoint,
    }

    public enum DeviceWatcherStatus
    {
        Created,
        Started,
        EnumerationCompleted,
        Stopped,
    }

    public enum DeviceUnpairingResultStatus
    {
        Unpaired,
        AlreadyUnpaired,
    }

    public sealed class DeviceInformation
    {
        private DeviceInformation(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public IReadOnlyDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public DeviceInformationPairing Pairing { get; } = new DeviceInformationPairing();

        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(string aqsFilter)
        {
            return AsyncInfo.Run(token => Task.Run(() => new DeviceInformationCollection(Find(aqsFilter))));
        }

        /// <summary>
        /// The extra properties and the kind are ignored, so Properties stays empty, unlike
        /// Windows, which fills in the requested properties.
        /// </summary>
        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return FindAllAsync(aqsFilter);
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties)
        {
            return new DeviceWatcher(aqsFilter);
        }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher(aqsFilter);
        }

        /// <summary>
        /// The filter is compared as a whole string with the selectors, not parsed as an AQS query
        /// as Windows does; any other filter finds nothing.
        /// </summary>
        internal static List<DeviceInformation> Find(string aqsFilter)
        {
            if (aqsFilter == Radio.GetDeviceSelector())
            {
                return Radio.All.Select(radio => new DeviceInformation(radio.Id, radio.Kind.ToString())).ToList();
            }

            if (aqsFilter == WiFiDirectDevice.GetDeviceSelector(WiFiDirectDeviceSelectorType.AssociationEndpoint))
            {
                return WiFiDirectDevice.Search().Select(device => new DeviceInformation(device.Key, device.Value)).ToList();
            }

            return new List<DeviceInformation>();
        }
    }

    public sealed class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
    {
        internal DeviceInformationCollection(IList<DeviceInformation> list)
            : base(list)
        {
        }
    }

    public sealed class DeviceInformationPairing
    {
        internal DeviceInformationPairing()
        {
        }

        public bool IsPaired { get; }

        public IAsyncOperation<DeviceUnpairingResult> UnpairAsync()
        {
            return AsyncInfo.Run(token => Task.FromResult(new DeviceUnpairingResult()));
        }
    }

    public sealed class DeviceUnpairingResult
    {
        internal DeviceUnpairingResult()
        {
        }

        public DeviceUnpairingResultStatus Status => DeviceUnpairingResultStatus.AlreadyUnpaired;
    }

    public sealed class DeviceInformationUpdate
    {
        private DeviceInformationUpdate()
        {
        }

        public string Id { get; }
    }

    public sealed class DeviceWatcher
    {
        private readonly string aqsFilter;

        internal DeviceWatcher(string aqsFilter)
        {
            this.aqsFilter = aqsFilter;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;

        /// <summary>
        /// Updated and Removed are never raised by this stub.
        /// </summary>
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;

        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;

        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;

        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        public DeviceWatcherStatus Status { get; private set; }

        public void Start()
        {
            Status = DeviceWatcherStatus.Started;
            Task.Run(() =>
            {
                foreach (var device in DeviceInformation.Find(aqsFilter))
                {
                    Added?.Invoke(this, device);
                }

                Status = DeviceWatcherStatus.EnumerationCompleted;
                EnumerationCompleted?.Invoke(this, null);
            });
        }

        /// <summary>
        /// Stopped is raised at once on the caller's thread, with no Stopping state as in Windows,
        /// and an enumeration still running raises its events and EnumerationCompleted afterward.
        /// </summary>
        public void Stop()
        {
            Status = DeviceWatcherStatus.Stopped;
            Stopped?.Invoke(this, null);
        }
    }
}
