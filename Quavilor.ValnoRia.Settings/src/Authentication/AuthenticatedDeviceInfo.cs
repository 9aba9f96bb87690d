/*
 * Describes one authenticated device as a serializable data contract: its id, local and remote
 * addresses, session key, device kind and the moment it was authenticated.
 * AuthenticationLocalSettings stores an instance as a JSON string and rebuilds it on every read.
 */
using System;
using System.Runtime.Serialization;
using Windows.Storage;

namespace Quavilor.ValnoRia.Settings.Authentication
{
    [DataContract]
    public enum DeviceKind
    {
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        Phone = 1,
        [EnumMember]
        Tablet = 2,
        [EnumMember]
        PC = 3,
    }

    [DataContract]
    public class AuthenticatedDeviceInfo
    {
        [DataMember] public string DeviceId { get; set; }
        [DataMember] public string LocalAddress { get; set; }
        [DataMember] public string RemoteAddress { get; set; }
        [DataMember] public byte[] SessionKey { get; set; }
        [DataMember] public DeviceKind DeviceType { get; set; }
        /// <summary>
        /// Authenticated time, this value set Now.Ticks
        /// </summary>
        [DataMember] public long AuthenticatedTicks { get; set; }

        /// <summary>
        /// AuthenticatedTicks is stamped from the local clock here, so it records when the instance
        /// was built, not when it was stored or later reloaded.
        /// </summary>
        public AuthenticatedDeviceInfo(string deviceId, string localAddress, string remoteAddress, byte[] sessionKey, DeviceKind deviceType)
        {
            DeviceId = deviceId;
            LocalAddress = localAddress;
            RemoteAddress = remoteAddress;
            SessionKey = sessionKey;
            AuthenticatedTicks = DateTime.Now.Ticks;
            DeviceType = deviceType;
        }
    }
}
