/*
 * Describes one shared file. Some members are serialized, and the rest are local bookkeeping used
 * while the file is handled on this side.
 */
using System.Runtime.Serialization;

using Quavilor.ValnoRia.Notification.Data;
using Quavilor.ValnoRia.Security.Cipher;
using Quavilor.ValnoRia.Version;


namespace Quavilor.ValnoRia.Notification.DataContracts
{
    [DataContract]
    public class FileDataContract
    {
        //IvString is a value to do aes-ctr encrypt
        //so it has to be same with the IV at the index 0 of aes-ctr keystream.
        [DataMember(Name = "ivString")]
        public string IvString { get; set; } = string.Empty;
        
        [DataMember(Name = "fileName")]
        public string FileName { get; set; }

        [DataMember(Name = "fileSize")]
        public long FileSize { get; set; }

        [DataMember(Name = "fileUri")]
        public string FileUri { get; set; }

        [DataMember(Name = "fileBinary")]
        public string FileBinary { get; set; }
        
        /// <summary>
        /// FilePath, RelativeFilePath and FileStatus have no DataMember attribute, so they are
        /// never sent and must be filled in locally.
        /// </summary>
        public string FilePath { get; set; }

        public string RelativeFilePath { get; set; }

        public FileShareStatus FileStatus { get; set; }

        /// <summary>
        /// Assigns a fresh IV by passing 16 to IvGenerator, but only when the target device's
        /// notification version is 14 or higher; on older targets IvString keeps whatever value it
        /// already holds, initially the empty string.
        /// </summary>
        public void GenerateIvString()
        {
            if (VersionChecker.Instance.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(14))
            {
                IvString = IvGenerator.GenerateIvString(16);
            }
        }
    }
}
