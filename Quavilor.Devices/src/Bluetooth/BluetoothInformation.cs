/*
 * Converts between Bluetooth device id strings, 64-bit addresses, colon-separated MAC text and
 * short hashed device ids. GetLocalBluetoothAddress parses the text found by
 * GetLocalPhysicalAddress, while GetDeviceIdFromBluetoothId and GetDeviceIdFromBluetoothAddress
 * both bring an address to uppercase colon form before GetDeviceIdFromMac hashes it. Most methods
 * catch every exception, log it through LogManager and return 0 or an empty string instead of
 * throwing. All members are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;
using Quavilor.Foundation.Diagnostics;


namespace Quavilor.Devices.Bluetooth
{
    /// <summary>
    /// Provides operational methods for the Bluetooth Information
    /// </summary>
    public sealed class BluetoothInformation
    {
        /// <summary>
        /// Gets the local Bluetooth address.
        /// </summary>
        /// <returns>Bluetooth address</returns>
        public static async Task<UInt64> GetLocalBluetoothAddress()
        {
            UInt64 bluetoothAddress = 0;

            try
            {
                string address = await GetLocalPhysicalAddress();
                // Colons are stripped so the 12 remaining hex digits parse as one number; a parse
                // failure is logged by the catch below and 0 is returned.
                address = address.Replace(":", "");
                bluetoothAddress = Convert.ToUInt64(address, 16);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }

            return bluetoothAddress;
        }

        /// <summary>
        /// Gets the local physical address.
        /// </summary>
        /// <returns>Physical device address</returns>
        public static async Task<string> GetLocalPhysicalAddress()
        {
            string localBluetoothAddress = string.Empty;

            try
            {
                DeviceInformationCollection localDevices = await DeviceInformation.FindAllAsync(BluetoothDevice.GetDeviceSelector());
                // Only the length of address is used: 17 characters, the size of a colon-separated
                // six-byte MAC.
                string prefix = "Bluetooth#Bluetooth";
                string address = "00:11:22:33:44:55";
                foreach (DeviceInformation localDevice in localDevices)
                {
                    string id = localDevice.Id;
                    if (id.Contains(prefix))
                    {
                        // Takes the 17 characters right after the prefix, so an id of the form
                        // "Bluetooth#BluetoothAA:BB:CC:DD:EE:FF-..." gives "AA:BB:CC:DD:EE:FF";
                        // the first matching device wins.
                        localBluetoothAddress = (id.Substring(prefix.Length, address.Length)).ToUpper();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex);
            }

            return localBluetoothAddress;
        }

        /// <summary>
        ///     Converts the given physical bluetooth address.
        /// </summary>
        public static string ConvertPhysicalAddress(UInt64 bluetoothAddress)
        {
            // X12 pads with leading zeros to exactly 12 uppercase hex digits, so 0xABC becomes
            // "000000000ABC" and then "00:00:00:00:0A:BC" after the join below.
            string bluetoothAddressString = bluetoothAddress.ToString("X12");
            bluetoothAddressString = string.Join(":", Enumerable.Range(0, 6).Select(i => bluetoothAddressString.Substring(i * 2, 2)));
            return bluetoothAddressString;
        }

        /// <summary>
        ///     Extracts the Bluetooth address from id.
        /// </summary>
        /// <returns>bluetooth address</returns>
        public static UInt64 ExtractBluetoothAddressFromId(string id)
        {
            UInt64 bluetoothAddress = 0;

            try
            {
                if (!string.IsNullOrEmpty(id))
                {
                    if (id.Contains("BTHENUM"))
                    {
                        // Uses the text between the first and second underscore; fewer than two
                        // pieces or a piece under 12 characters throws, is logged, and leaves the
                        // result at 0.
                        string[] subValues = id.Split('_');
                        // Only the last 12 characters of that piece are parsed as hex.
                        bluetoothAddress = Convert.ToUInt64(subValues[1].Substring(subValues[1].Length - 12), 16);
                    }
                    else
                    {
                        // Ids without that marker are taken to hold a colon-separated address
                        // after the fixed prefix.
                        bluetoothAddress = Convert.ToUInt64(GetBluetoothAddressWithColonFromId(id).Replace(":", ""), 16);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return bluetoothAddress;
        }

        /// <summary>
        ///     Gets the Bluetooth Address with colon from Id format"Bluetooth#Bluetooth00:11:22:33:44:55-66:77:88:99:aa:bb"
        /// </summary>
        /// <returns>Bluetooth address with colon</returns>
        public static string GetBluetoothAddressWithColonFromId(string id)
        {
            string prefix = "Bluetooth#Bluetooth00:11:22:33:44:55-";
            string address = "66:77:88:99:aa:bb";
            // Skips a 37-character prefix and takes the next 17 characters, i.e. the second
            // address in a "Bluetooth#Bluetooth<addr>-<addr>" id; a shorter id throws
            // ArgumentOutOfRangeException, which is not caught here.
            return id.Substring(prefix.Length, address.Length);
        }

        /// <summary>
        ///     Gets the device id from Bluetooth Id
        /// </summary>
        /// <returns>DeviceId</returns>
        public static string GetDeviceIdFromBluetoothId(string id)
        {
            string deviceId = string.Empty;
            try
            {
                string prefix = "Bluetooth#Bluetooth00:11:22:33:44:55-";
                string address = "66:77:88:99:aa:bb";
                string mac = (id.Substring(prefix.Length, address.Length)).ToUpper();
                deviceId = GetDeviceIdFromMac(mac);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return deviceId;
        }

        /// <summary>
        /// Gets the device identifier from bluetooth address.
        /// </summary>
        /// <param name="bluetoothAddress">The bluetooth address.</param>
        /// <returns>Device id</returns>
        public static string GetDeviceIdFromBluetoothAddress(UInt64 bluetoothAddress)
        {
            string deviceId = string.Empty;
            try
            {
                // ConvertPhysicalAddress yields the same uppercase colon form as the Id path, so
                // one address hashes to one device id whichever way it arrives.
                deviceId = GetDeviceIdFromMac(ConvertPhysicalAddress(bluetoothAddress));
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return deviceId;
        }

        /// <summary>
        ///     Gets the Device Id using SHA256 hash algorithm  from MAC address
        /// </summary>
        /// <returns>data</returns>
        public static string GetDeviceIdFromMac(string mac)
        {
            string deviceId = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(mac))
                {
                    // Uppercasing before hashing keeps "aa:bb:…" and "AA:BB:…" from giving
                    // different ids.
                    byte[] encryptdata = Encoding.UTF8.GetBytes(mac.ToUpper());
                    var encryptBuffer = encryptdata.AsBuffer();

                    var hashAlgorithm = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Sha256);
                    var hashedBuffer = hashAlgorithm.HashData(encryptBuffer);

                    // Keeps only the first 4 of the 32 SHA-256 bytes, so different MACs can share
                    // an id.
                    byte[] key = new byte[4];
                    hashedBuffer.CopyTo(0, key, 0, key.Length);

                    // BitConverter gives "1A-2B-3C-4D"; dropping the dashes leaves 8 uppercase hex
                    // characters.
                    deviceId = BitConverter.ToString(key).Replace("-", "");
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return deviceId;
        }
    }
}
