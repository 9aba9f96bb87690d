/*
 * Carries screen-mirroring connection details, with an optional IV string set through a
 * version-gated chaining setter.
 */
using System.Runtime.Serialization;
using Quavilor.ValnoRia.Version;

namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class MirroringInfoDataContract
    {
        [DataMember(Name = "cmdType")]
        public string CmdType { get; set; }

        [DataMember(Name = "hostName")]
        public string HostName { get; set; }

        [DataMember(Name = "mainPortNum")]
        public int MainPortNum { get; set; }

        [DataMember(Name = "version")]
        public int Version { get; set; }

        /// <summary>
        /// Returns this, so calls can be chained. A null or empty argument leaves the current IV in
        /// place, and on targets below notification version 14 any argument is ignored.
        /// </summary>
        public MirroringInfoDataContract SetIvString(string ivString)
        {
            if (string.IsNullOrEmpty(ivString))
            {
                return this;
            }
            if (VersionChecker.Instance.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(14))
            {
                IvString = ivString;
            }
            return this;
        }

        /// <summary>
        /// The initializer is an empty string rather than null, so the key is still written when no
        /// IV was set; only an explicit null omits it.
        /// </summary>
        [DataMember(Name = "ivString", EmitDefaultValue = false)]
        public string IvString { get; set; } = string.Empty;
    }
}
