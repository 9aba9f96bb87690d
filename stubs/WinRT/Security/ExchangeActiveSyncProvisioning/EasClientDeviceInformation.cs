// Stand-in for Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation: the id
// is a GUID made from the machine name, so it stays the same on this machine, and the friendly name
// is the machine name. The system manufacturer and product name are the firmware's (SMBIOS) values
// that the system shows in /sys/class/dmi/id, empty where the machine shows none.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Windows.Security.ExchangeActiveSyncProvisioning
{
    public sealed class EasClientDeviceInformation
    {
        public Guid Id
        {
            get
            {
                using (var md5 = MD5.Create())
                {
                    return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)));
                }
            }
        }

        public string FriendlyName => Environment.MachineName;

        public string SystemManufacturer => ReadDmi("sys_vendor");

        public string SystemProductName => ReadDmi("product_name");

        private static string ReadDmi(string name)
        {
            var path = Path.Combine("/sys/class/dmi/id", name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        }
    }
}
