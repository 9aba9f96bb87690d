/*
 * Describes a change to a known device: the id it refers to, the platform's update record and the
 * connection kind. All three are fixed at construction because the setters are private.
 */
using Windows.Devices.Enumeration;

namespace Quavilor.ValnoRia.Connection
{
    public class ConnectionInformationUpdate
    {
        public string Id { get; private set; }
        public DeviceInformationUpdate DeviceInformation { get; private set; }
        public ConnectionKind ConnectionKind { get; private set; }

        public ConnectionInformationUpdate(string id, ConnectionKind connectionKind, DeviceInformationUpdate deviceInformation)
        {
            Id = id;
            ConnectionKind = connectionKind;
            DeviceInformation = deviceInformation;
        }
    }
}
