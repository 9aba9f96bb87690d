/*
 * Supplies the authentication protocol's numbers to the shared FlowVersion checks: the PC side is
 * fixed at 13, a connected device needs at least 9, and the device version starts at 9 until
 * SetTargetDeviceVersion changes it.
 */
using System;
using Quavilor.Foundation.Diagnostics;
using Quavilor.ValnoRia.Version;

namespace Quavilor.ValnoRia.Version
{
    public sealed class AuthenticationVersion : FlowVersion
    {
        public const double Authentication2023JanVersion_EncryptionChange = 13d;

        private double targetDeviceVersion = 9;

        private const double MinimumAuthenticationProtocolVersion = 9d;

        public static AuthenticationVersion Create() => new AuthenticationVersion();

        protected override double PCVersion => Authentication2023JanVersion_EncryptionChange;

        protected override double TargetDeviceVersion
        {
            get => targetDeviceVersion;
            set => targetDeviceVersion = value;
        }

        protected override double MinimumTargetDeviceVersion => MinimumAuthenticationProtocolVersion;
    }
}
