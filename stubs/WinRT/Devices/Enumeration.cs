// Stand-in for device enumeration (Windows.Devices.Enumeration): the devices found are the radios
// of the radio stand-in; no other device (Bluetooth or other) is attached.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Radios;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        private DeviceInformation(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public static IAsyncOperation<DeviceInformationCollection> FindAllAsync(string aqsFilter)
        {
            var devices = aqsFilter == Radio.GetDeviceSelector()
                ? Radio.All.Select(radio => new DeviceInformation(radio.Id, radio.Kind.ToString())).ToList()
                : new List<DeviceInformation>();
            return AsyncInfo.Run(token => Task.FromResult(new DeviceInformationCollection(devices)));
        }
    }

    public sealed class DeviceInformationCollection : ReadOnlyCollection<DeviceInformation>
    {
        internal DeviceInformationCollection(IList<DeviceInformation> list)
            : base(list)
        {
        }
    }
}
