// Stand-in for Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation: the id
// is a GUID made from the machine name, so it stays the same on this machine, and the friendly name
// is the machine name.
using System;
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
    }
}
