// Stand-in for the phone: the PCs it is paired with and the keys it shares with each, kept in a
// file of its own (JSON), so a later authentication finds them.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Quavilor.Data.Json;

namespace Phone
{
    [DataContract]
    public sealed class PairedPc
    {
        [DataMember] public string PcId { get; set; }
        [DataMember] public string PcName { get; set; }
        [DataMember] public byte[] DeviceKey { get; set; }
        [DataMember] public byte[] AuthKey { get; set; }
    }

    public sealed class PairedPcs
    {
        private readonly string file;

        public PairedPcs(string file)
        {
            this.file = file;
        }

        public List<PairedPc> Read()
        {
            lock (this)
            {
                return File.Exists(file) ? JsonDataSerializer.Deserialize<List<PairedPc>>(File.ReadAllText(file)) : new List<PairedPc>();
            }
        }

        public PairedPc Find(string pcId)
        {
            return Read().FirstOrDefault(x => x.PcId == pcId);
        }

        /// <summary>
        /// Replaces the entry of the same PC, if any.
        /// </summary>
        public void Add(PairedPc pc)
        {
            lock (this)
            {
                var pcs = Read().Where(x => x.PcId != pc.PcId).ToList();
                pcs.Add(pc);
                File.WriteAllText(file, JsonDataSerializer.Serialize(pcs));
            }
        }
    }
}
