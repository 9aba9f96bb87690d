/*
 * Checks the radio and Bluetooth helpers against the radios the platform reports. An off Bluetooth
 * radio still counts as available and can be turned on, and the local address helpers report zero.
 * MAC strings, 48-bit addresses and device ids all convert to the same device ids. The last test
 * records which helpers throw on a truncated id and which return zero or an empty string.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Quavilor.Devices.Bluetooth;
using Quavilor.Devices.Radios;
using Windows.Devices.Radios;
using Xunit;

namespace Tests
{
    public class DevicesTests
    {
        /// <summary>
        /// The remote address follows the dash and is read as 0x66778899AABB.
        /// </summary>
        private const string PairedDeviceId = "Bluetooth#Bluetooth00:11:22:33:44:55-66:77:88:99:aa:bb";

        [Fact]
        public async Task BluetoothRadioThatIsOffCountsAsAvailableAndTurnsOn()
        {
            var bluetooth = (await Radio.GetRadiosAsync()).First(radio => radio.Kind == RadioKind.Bluetooth);
            // The radio is switched off first so the test does not depend on its previous state.
            await bluetooth.SetStateAsync(RadioState.Off);

            Assert.True(await RadioController.IsRadioAccessAllowed());
            Assert.True(await RadioController.IsBluetoothAvailable());
            Assert.False(await RadioController.IsBluetoothOn());
            Assert.True(await RadioController.TurnOnBluetooth());
            Assert.True(await RadioController.IsBluetoothOn());
        }

        [Fact]
        public async Task WithoutABluetoothRadioTheLocalAddressIsZero()
        {
            Assert.Equal(0UL, BluetoothController.GetLocalBluetoothAddress());
            // Turning on discovery fails, and both address helpers give 0.
            Assert.False(BluetoothController.SetBTDiscovery(true));
            Assert.Equal(0UL, await BluetoothInformation.GetLocalBluetoothAddress());
        }

        [Fact]
        public void BluetoothAddressesAndIdsGiveTheSameDeviceIds()
        {
            // The MAC string and the same 48-bit number produce the same device id.
            Assert.Equal("261900FB", BluetoothInformation.GetDeviceIdFromMac("aa:bb:cc:dd:ee:ff"));
            Assert.Equal("261900FB", BluetoothInformation.GetDeviceIdFromBluetoothAddress(0xAABBCCDDEEFF));
            Assert.Equal("66:77:88:99:aa:bb", BluetoothInformation.GetBluetoothAddressWithColonFromId(PairedDeviceId));
            Assert.Equal("BEDCC660", BluetoothInformation.GetDeviceIdFromBluetoothId(PairedDeviceId));
            Assert.Equal(0x66778899AABBUL, BluetoothInformation.ExtractBluetoothAddressFromId(PairedDeviceId));
        }

        [Fact]
        public void TooShortBluetoothIdThrowsOnlyWhereTheCodeDoesNotCatch()
        {
            const string shortId = "Bluetooth#Bluetooth00:11:22:33:44:55-66:77";

            // Only the colon-address helper lets the out-of-range exception escape, while the
            // other two return 0 and an empty string.
            Assert.Throws<ArgumentOutOfRangeException>(() => BluetoothInformation.GetBluetoothAddressWithColonFromId(shortId));
            Assert.Equal(0UL, BluetoothInformation.ExtractBluetoothAddressFromId(shortId));
            Assert.Equal(string.Empty, BluetoothInformation.GetDeviceIdFromBluetoothId(shortId));
            Assert.Equal(string.Empty, BluetoothInformation.GetDeviceIdFromMac(string.Empty));
        }
    }
}
