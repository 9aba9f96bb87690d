/*
 * Holds authentication bytes, a pass type, a device kind, a Bluetooth address and a version, and
 * turns them into XML and back. The byte-array constructor decodes UTF-8, deserializes a temporary
 * instance with XmlSerializer and copies its members onto itself. The reverse path runs
 * ToXmlString, then UTF-8 encodes the result in ToBytes, and AsBuffer wraps those bytes as an
 * IBuffer.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using Windows.Storage.Streams;

namespace Quavilor.ValnoRia.Settings.Authentication
{
    /// <summary>
    /// Values are explicit, so each member keeps its integer whatever the declaration order.
    /// </summary>
    [DataContract]
    public enum QuavilorPassType
    {
        [EnumMember]
        FingerPrintIris = 0,
        [EnumMember]
        FingerPrint = 1,
        [EnumMember]
        Iris = 2,
        [EnumMember]
        LegacyFingerprint = 3,
        [EnumMember]
        Confirm = 4,
        [EnumMember]
        Unknown = 5
    }

    [DataContract]
    public sealed class ConfigData
    {
        /// <summary>
        /// Carried both as DataContract JSON and as XmlSerializer XML.
        /// </summary>
        [DataMember] public byte[] AuthInfo { get; set; }
        [DataMember] public byte[] AuthKey { get; set; }
        [DataMember] public bool IsQuavilorPass { get; set; }
        [DataMember] public DeviceKind DeviceTypeV2 { get; set; }
        [DataMember] public QuavilorPassType QuavilorPassType { get; set; }

        [DataMember] public UInt64 BluetoothAddress { get; set; }
        [DataMember] public int Version { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build the temporary instance
        /// during deserialization.
        /// </summary>
        public ConfigData()
        { }

        /// <summary>
        /// Parses UTF-8 XML with DTDs prohibited. QuavilorPassType and IsQuavilorPass are
        /// copied over with the other members; an empty result leaves all members at
        /// defaults.
        /// </summary>
        public ConfigData([ReadOnlyArray()]byte[] data)
        {
            // A null array makes GetString throw ArgumentNullException before any parsing.
            String xmlString = Encoding.UTF8.GetString(data);

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(ConfigData));
            ConfigData resultData = null;
            // With Prohibit, input that contains a DOCTYPE throws instead of being processed.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit };
            
            using (TextReader reader = new StringReader(xmlString))
            using (XmlReader xmlReader = XmlReader.Create(reader, readerSettings))
            {
                // Malformed XML or a different root element makes Deserialize throw
                // InvalidOperationException rather than return null, so the constructor fails
                // instead of leaving defaults.
                resultData = xmlSerializer.Deserialize(xmlReader) as ConfigData;
            }

            if (resultData != null)
            {
                AuthInfo = resultData.AuthInfo;
                AuthKey = resultData.AuthKey;
                IsQuavilorPass = resultData.IsQuavilorPass;
                QuavilorPassType = resultData.QuavilorPassType;
                DeviceTypeV2 = resultData.DeviceTypeV2;
                BluetoothAddress = resultData.BluetoothAddress;
                this.Version = resultData.Version;
            }
        }

        /// <summary>
        /// IsQuavilorPass is not a parameter here, so instances built this way keep it false.
        /// </summary>
        public ConfigData([ReadOnlyArray()]byte[] authInfo, [ReadOnlyArray()]byte[] authKey, QuavilorPassType quavilorPassType, DeviceKind deviceType, UInt64 bluetoothAddress, int version)
        {
            AuthInfo = authInfo;
            AuthKey = authKey;
            QuavilorPassType = quavilorPassType;
            DeviceTypeV2 = deviceType;
            BluetoothAddress = bluetoothAddress;
            this.Version = version;
        }

        /// <summary>
        /// Uses XmlSerializer's default encoding, which can put a byte-order mark before the XML
        /// once the bytes are decoded into the string.
        /// </summary>
        public String ToXmlString()
        {
            String retString = String.Empty;

            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer xm = new XmlSerializer(typeof(ConfigData));
                xm.Serialize(ms, this);
                // Serialize leaves the position at the end, so without rewinding ReadToEnd would
                // return an empty string.
                ms.Position = 0;

                using (StreamReader reader = new StreamReader(ms))
                {
                    retString = reader.ReadToEnd();
                }
            }
            return retString;
        }

        public Byte[] ToBytes()
        {
            String str = this.ToXmlString();
            // The output is UTF-8, the same encoding the byte-array constructor decodes, so these
            // bytes can be passed back to it.
            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// ToBytes never returns null here, so the null check does not matter.
        /// </summary>
        public IBuffer AsBuffer()
        {
            IBuffer retBuffer = null;
            byte[] dataBytes = this.ToBytes();
            if(dataBytes != null)
            {
                // This call binds to the WindowsRuntime extension on byte[] because of the
                // receiver type, not to this method, so it does not recurse.
                retBuffer = dataBytes.AsBuffer();
            }
            return retBuffer;
        }
    }
}
